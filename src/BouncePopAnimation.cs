/*
 * Scales a mesh's vertices about their mean position with a damped cosine to make a bounce on
 * appearing, and can also run a shrinking variant that ends by hiding the renderer. Start caches
 * the original vertices and their centroid, and StartAnimation and AnimateHide (directly or
 * through Invoke) reset startTime and re-enable the component. Update turns itself off once the
 * pop has settled.
 */
using UnityEngine;

public class BouncePopAnimation : MonoBehaviour {
	public float amplitude = 0.5f;
	public float frequency = 7.0f;
	public float duration = 0.3f;	
	public float hideDuration = 1.0f;
	
	private Vector3 meanPos = Vector3.zero;
	
	public float startTime;
	
	public bool animateOnAwake;
	public bool hideUntilDelay;
	public float delay;
	
	public float hideDelay;
	
	private Vector3[] vertices;
	private Vector3[] newVertices;
	
	private bool isHidden;
	private bool animateHide;
	// Use this for initialization
	void Start () {
		vertices = gameObject.GetComponent<MeshFilter>().mesh.vertices;
		newVertices = gameObject.GetComponent<MeshFilter>().mesh.vertices;
		gameObject.GetComponent<MeshFilter>().mesh.MarkDynamic();
		
		foreach(Vector3 v in vertices)
		{
			meanPos += v;
		}
		// The centroid is the plain average of the vertex positions, and the scaling in Update
		// happens about this point.
		meanPos /= 1.0f*vertices.Length;
		
		if(animateOnAwake)
		{
			StartAnimation();
		}
		
		if(hideUntilDelay)
		{
			renderer.enabled = false;
			isHidden = true;
		}
	}
	
	public void StartAnimation()
	{
		startTime = Time.time + delay;
		enabled = true;
		
		if(hideUntilDelay)
		{
			renderer.enabled = false;
			isHidden = true;
		}
		else
		{
			renderer.enabled = true;
			gameObject.SetActive(true);
		}
		
		animateHide = false;
	}
	
	public void AnimateHide()
	{
		startTime = Time.time + hideDelay;
		enabled = true;
		animateHide = true;
		isHidden = false;
		renderer.enabled = true;
	}
	
	// Update is called once per frame
	void Update () {
		float relTime = (Time.time - startTime)/duration;
		
		if(relTime>0)
		{
			if(hideUntilDelay)
			{
				if(isHidden && !animateHide)
				{
					if(!renderer.enabled){
						renderer.enabled = true;
					}
					isHidden = false;
				}
			}
			
			// With amplitude 0.5 the factor is 0.5 at relTime 0 and then swings around 1, with the
			// swing shrinking by e^-relTime.
			float factor = 1.0f - amplitude*Mathf.Cos(relTime*frequency)*Mathf.Exp(-relTime);
			
			if(animateHide)
			{
				if(!isHidden && relTime>(2*hideDuration))
				{
					isHidden = true;
					renderer.enabled = false;
				}
			}
			
			if(animateHide)
			{
				// During a hide, a ramp of 1.5 - relTime, clamped to 0..1, shrinks the mesh to
				// nothing by relTime 1.5; the renderer switches off once relTime exceeds
				// 2*hideDuration.
				factor *= Mathf.Clamp01(1.5f - (relTime*1.0f));
			}
			else
			{
				// After 3 durations the pop snaps to full size and disables itself so Update
				// stops.
				if(relTime > 3.0f)
				{
					factor = 1.0f;
					enabled = false;
				}
			}
			
			for(int i=0; i<vertices.Length; i++)
			{
				newVertices[i] = (((vertices[i])-meanPos)*factor) + meanPos;
			}
			
			gameObject.GetComponent<MeshFilter>().mesh.vertices = newVertices;
		}
	}
	
	public void InvokeHide(float invokeTime)
	{
		Invoke("AnimateHide", invokeTime);
	}
	
	public void InvokePlay(float invokeTime)
	{
		Invoke("StartAnimation", invokeTime);
	}
}
