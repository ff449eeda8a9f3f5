/*
 * Static helpers over the first N entries of int arrays: sum, mean, sample standard deviation,
 * minimum, maximum, and lookups that pick the smallest moves value with ties broken by score. Min
 * and MinIndex skip entries that are zero or negative.
 */
using UnityEngine;

public class MathHelper {
	public MathHelper () {
	}

	public static float Mean ( int[] arr, int N ) {
		// Sum returns float, so this is float division; N of 0 gives 0/0, which is NaN.
		return Sum(arr, N) / N;
	}

	public static float Sum ( int[] arr, int N) {
		float sum = 0;
		for(int i=0; i<N; i++){
			sum +=arr[i];
		}
		return sum;
	}

	/// <summary>
	/// Sample standard deviation with an N-1 divisor, 0 when N is 1 or less. For {2, 4}: mean 3,
	/// squared deviations sum to 2, divided by 1, root ≈ 1.414.
	/// </summary>
	public static float Std ( int[] arr, int N ) {
		float sum = 0;
		if(N > 1){
			float mean = Mean(arr, N);
			for(int i=0; i<N; i++){
				sum +=Mathf.Pow(arr[i]-mean, 2f);
			}
			sum = Mathf.Pow( ( (1f/(1f*N-1f)) * sum), 0.5f);
		}
		return sum;
	}

	public static int Min(int[] arr, int N){
		int _min = arr[0];
		for(int i=1; i<N; i++){
			// A non-positive current minimum is always replaced by the next positive entry: {0, 5,
			// 3} yields 3. If no entry is positive, arr[0] is returned as it stands.
			if((arr[i] < _min || _min <= 0) && arr[i] > 0){
				_min = arr[i];
			}
		}
		return _min;
	}

	public static int MinIndex(int[] arr, int N){
		int _min = arr[0];
		int _pos = 0;
		for(int i=1; i<N; i++){
			if((arr[i] < _min || _min <= 0) && arr[i] > 0){
				_min = arr[i];
				_pos = i;
			}
		}
		return _pos;
	}

	public static int MinMovesMaxScore(int[] moves, int[] score, int N){
		int _min = moves[0];
		int _score = score[0];
		for(int i=1; i<N; i++){
			if(moves[i] < _min){
				_min = moves[i];
				_score = score[i];
			}else if (moves[i] == _min){
				// Uses >=, so on equal moves and equal scores the later index wins. For moves {3,
				// 2, 2} and scores {9, 5, 7} the Index version returns 2.
				if(score[i] >= _score){
					_min = moves[i];
					_score = score[i];
				}
			}
		}
		return _min;
	}


	public static int MinMovesMaxScoreIndex(int[] moves, int[] score, int N){
		int _min = moves[0];
		int _score = score[0];
		int _pos = 0;
		for(int i=1; i<N; i++){
			if(moves[i] < _min){
				_min = moves[i];
				_score = score[i];
				_pos = i;
			}else if (moves[i] == _min){
				if(score[i] >= _score){
					_min = moves[i];
					_score = score[i];
					_pos = i;
				}
			}
		}
		return _pos;
	}


	public static int Max(int[] arr, int N){
		int _max = arr[0];
		for(int i=1; i<N; i++){
			if(arr[i] > _max){
				_max = arr[i];
			}
		}
		return _max;
	}
	
}
