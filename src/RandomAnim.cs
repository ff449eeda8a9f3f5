/*
 * Alternates an AnimationManager between a looping base animation and occasional random ones.
 * After a random delay, and only at a loop boundary, a random clip plays once, then the base clip
 * resumes. The cycle holds while paused globally, while the map is being dragged, or, when
 * onlyOnCurrentMap is set, while another map is shown.
 */
using UnityEngine;

public class RandomAnim : MonoBehaviour 
{
	public AnimationManager m_animationManager = null;
	public float m_currentDeltaTime = 0f;
	public float m_timer = 0f;	
	public float m_minDeltaTime = 10f;
	public float m_maxDeltaTime = 10f;

	public Object m_baseAnimation = null;
	public TextAsset m_baseTextAsset = null;
	
	public Object[] m_randomAnimations = null;
	public TextAsset[] m_randomTextAssets = null;
	
	public bool m_randomPlaying = false;
	
	public bool onlyOnCurrentMap = false;
	
	public float baseScale = -1f;
	
	
	void OnEnable()
	{
		RefreshDeltaTime();
		
		if(m_animationManager != null)
		{
			m_animationManager.Stop();
			m_animationManager.Play();
		}
	}
	
	
	// Use this for initialization
	void Start () 
	{
		if(m_animationManager == null)
		{
			m_animationManager = gameObject.transform.GetComponent<AnimationManager>();
		}
		
		// Without a manager or any random clips the component removes itself, so Update never runs
		// without them.
		if(m_animationManager == null || m_randomAnimations == null || m_randomAnimations.Length == 0)
		{
			Destroy(this);
			return;
		}
		
		baseScale = -1f;
		
		RefreshDeltaTime();
	}
	
	void RefreshDeltaTime()
	{
		m_timer = 0f;
		// The delay is uniform between min and max; e.g. min 5, max 15 and Random.value 0.25 give
		// 7.5 seconds.
		m_currentDeltaTime = m_minDeltaTime+Random.value*(m_maxDeltaTime-m_minDeltaTime);
	}
	
	public void Reset()
	{
		baseScale = -1f;
		
		if(m_animationManager != null)
		{
			PlayBaseAnimation();
			
			m_animationManager.Stop();
			m_animationManager.Play();
		}
	}
	
	void PlayBaseAnimation()
	{	
		m_animationManager.currentFrame = 0;
		
		if(m_baseTextAsset!=null)
			m_animationManager.SwitchAnimation(ref m_baseTextAsset);
		else
			m_animationManager.SwitchAnimation(m_baseAnimation.name);
			
		m_randomPlaying = false;
		
		RefreshDeltaTime();
	}
	
	void PlayRandomAnimation()
	{
		Debug.Log("Play Random Animation");
			
		int randomId = Random.Range(0, m_randomAnimations.Length);
		
		m_animationManager.currentFrame = 0;
		
		// A text asset at the same index takes precedence; otherwise the clip is chosen by the
		// Object's name.
		if(m_randomTextAssets.Length > randomId)
			m_animationManager.SwitchAnimation(ref m_randomTextAssets[randomId]);
		else
			m_animationManager.SwitchAnimation(m_randomAnimations[randomId].name);
		
		
		m_randomPlaying = true;
		
		RefreshDeltaTime();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(m_animationManager==null)
			return;
		
		if(AnimationManager.globalPause)
			return;		
		
		if(onlyOnCurrentMap)
			if(MapManager.Instance != null)
				if(MapManager.Instance.m_currentMap != MapManager.Instance.m_snoopyMap)
					return;
		
		try
		{
			// A negative baseScale marks the scale as not yet captured; it is stored only once the
			// manager reports something other than 1.
			if(baseScale < 0f)
			{
				float scale = m_animationManager.GetScale();
				
				if(scale != 1f)
					baseScale = scale;
			}
			
			if(MapManager.Instance != null)
				if(MapManager.Instance.m_dragging)
					return;
		
			// While a random clip plays the timer does not advance; its loop end switches back to
			// base, which restarts the delay.
			if(m_randomPlaying == true)
			{
				if(m_animationManager.hasLooped)
				{
					PlayBaseAnimation();
				}
				
				return;
			}
			
			
			m_timer += Time.deltaTime;
			
			if(m_timer > m_currentDeltaTime)
				if(m_animationManager.hasLooped)
					PlayRandomAnimation();
		}
		catch(System.Exception e)
		{
			Debug.Log("RandomAnim::Update exception " + e.Message);
		}		
	}
	
	void ResetScale()
	{
		if(baseScale > 0f)
		{
			m_animationManager.SetScale(baseScale, false);
		
		}
		
	}
	
	
}
