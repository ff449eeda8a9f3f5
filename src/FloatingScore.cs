/*
 * The "+score" that rises from cleared candies (Match3.CreateFloatingScore adds it beside a UIText).
 * WaitForCascade: the text waits delay seconds (the candy's death delay) in color. Rise: it moves up by
 * distanceAsNumberOfObjectWidth widths of its text while its colour goes towards restColor and, in the
 * second half, fades out. Then it destroys its object.
 */
using UnityEngine;

public class FloatingScore : MonoBehaviour {
	public enum MainState {
		WaitForCascade,
		Rise,
		Done,
	}
	
	public int score;
	public Color color = Color.white;
	public Color restColor = Color.white;
	public float delay;
	public MainState state;
	public float distanceAsNumberOfObjectWidth = 1.0f;
	
	private float riseTime = 1.0f;
	private float createdAt;
	private float riseStart;
	private Vector3 startPos;
	private float distance;
	private UIText uiText;
	
	void Awake () {
		createdAt = Time.time;
	}
	
	void Update () {
		switch(state)
		{
		case MainState.WaitForCascade:
			if(Time.time >= createdAt + delay)
			{
				uiText = GetComponent<UIText>();
				Renderer textRenderer = GetComponentInChildren<Renderer>();
				float width = textRenderer != null ? textRenderer.bounds.size.x : 0.0f;
				
				distance = distanceAsNumberOfObjectWidth*width;
				startPos = transform.position;
				riseStart = Time.time;
				state = MainState.Rise;
			}
			break;
		case MainState.Rise:
			float t = Mathf.Clamp01((Time.time - riseStart)/riseTime);
			float k = Mathf.Sin(t*Mathf.PI*0.5f);
			
			transform.position = startPos + Vector3.up*distance*k;
			
			if(uiText != null)
			{
				Color c = Color.Lerp(color, restColor, t);
				c.a *= Mathf.Clamp01(2.0f - 2.0f*t);
				uiText.color = c;
				uiText.UpdateString();
			}
			
			if(t >= 1.0f)
			{
				state = MainState.Done;
				Destroy(gameObject);
			}
			break;
		}
	}
}
