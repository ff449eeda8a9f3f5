/*
 * Sets up the Chartboost SDK for the app store the game runs on, then shows cached interstitial
 * and More Apps ads. OnEnable keeps one persistent instance and subscribes the handlers to the
 * SDK's static events. It then picks the app ID and signature from m_cbInfos by store, initialises
 * the SDK and starts caching an interstitial. ShowInterstitial saves GUI.enabled and turns the
 * interface off, and the dismiss, close and click handlers put the saved value back. If the SDK is
 * not initialised when a show is requested, the show waits until the cache event arrives.
 */
using UnityEngine;

[System.Serializable]
public class ChartboostInfo {
public IAPStore[]   stores;
public string       appName;
public string       appID    = "YOUR_CHARTBOOST_APP_ID";
public string       appSignature  	= "YOUR_CHARTBOOST_APP_SIGNATURE";
}


public class ChartboostAdManager : MonoBehaviour
{
	public ChartboostInfo[] 	m_cbInfos ;
	/// <summary>
	/// Set when a show had to wait for re-initialisation; DidCacheInterstitialEvent then shows the
	/// ad, and ShowInterstitial clears the flag again.
	/// </summary>
	bool willShowInterstitial;
	/// <summary>
	/// These placeholders stay in use when no m_cbInfos entry lists the current store.
	/// </summary>
	public string m_appId               = "YOUR_CHARTBOOST_APP_ID";
	public string m_appSignature  		= "YOUR_CHARTBOOST_APP_SIGNATURE";
	/// <summary>
	/// GUI.enabled as it was at the last ShowInterstitial call made with no show pending; true until the first one.
	/// </summary>
	bool m_oldGUIEnabled				= true;
	
	static ChartboostAdManager instance = null;
	public static ChartboostAdManager Instance {
		get { return instance; }
		set { instance = value; }
	}
#region Interstitial Delegate Methods

	void DidFailToLoadInterstitialEvent(string location, Chartboost.CBManager.CBImpressionError error)
	{
		GUI.enabled = m_oldGUIEnabled;
		willShowInterstitial = false;
		Debug.Log(string.Format("ChartboostAdManager::didFailToLoadInterstitialEvent: {0} at location {1}", error, location));
	}


	void DidDismissInterstitialEvent(string location)
	{
		GUI.enabled = m_oldGUIEnabled;
		Debug.Log("ChartboostAdManager::didDismissInterstitialEvent: " + location);
	}
	
	void DidCloseInterstitialEvent(string location)
	{
		GUI.enabled = m_oldGUIEnabled;
		Debug.Log("ChartboostAdManager::didCloseInterstitialEvent: " + location);
	}


	void DidClickInterstitialEvent(string location)
	{
		GUI.enabled = m_oldGUIEnabled;
		Debug.Log("ChartboostAdManager::didClickInterstitialEvent: " + location);
	}


	void DidCacheInterstitialEvent(string location)
	{
		Debug.Log("ChartboostAdManager::didCacheInterstitialEvent: " + location);

		if (willShowInterstitial)
		{
			// The second call finds willShowInterstitial set, so it skips the re-init branch and
			// shows the ad.
			ShowInterstitial(location);
		}
	}


	void DidShowInterstitialEvent(string location)
	{
		Debug.Log("ChartboostAdManager::didShowInterstitialEvent: " + location);
	}

#endregion

#region More Apps Delegate Methods

	// More Apps interstitial has failed to load
	void DidFailToLoadMoreAppsEvent(Chartboost.CBManager.CBImpressionError error)
	{
		Debug.Log(string.Format("ChartboostAdManager::didFailToLoadMoreAppsEvent: {0}", error));
	}


	void DidDismissMoreAppsEvent()
	{
		// ShowMoreApps saves nothing, so this restores whatever the last ShowInterstitial saved.
		GUI.enabled = m_oldGUIEnabled;
		Debug.Log("ChartboostAdManager::didDismissMoreAppsEvent");
	}


	void DidCloseMoreAppsEvent()
	{
		GUI.enabled = m_oldGUIEnabled;
		Debug.Log("ChartboostAdManager::didCloseMoreAppsEvent");
	}


	void DidClickMoreAppsEvent()
	{
		Debug.Log("ChartboostAdManager::didClickMoreAppsEvent");
	}


	void DidCacheMoreAppsEvent()
	{
		Debug.Log("ChartboostAdManager::didCacheMoreAppsEvent");
	}


	void DidShowMoreAppsEvent()
	{
		Debug.Log("ChartboostAdManager::didShowMoreAppsEvent");
	}
#endregion

	void OnEnable()
	{
		// A later copy destroys its own game object and returns before subscribing, so each
		// handler is attached only once.
		if (Instance == null) {
		    Instance = this;     
		    DontDestroyOnLoad(gameObject);
		    DontDestroyOnLoad(this);
		} else {
		    Destroy(gameObject);
		    return;
		}
		// Listen to all impression-related events
		Chartboost.CBManager.didFailToLoadInterstitialEvent += DidFailToLoadInterstitialEvent;
		Chartboost.CBManager.didDismissInterstitialEvent += DidDismissInterstitialEvent;
		Chartboost.CBManager.didCloseInterstitialEvent += DidCloseInterstitialEvent;
		Chartboost.CBManager.didClickInterstitialEvent += DidClickInterstitialEvent;
		Chartboost.CBManager.didCacheInterstitialEvent += DidCacheInterstitialEvent;
		Chartboost.CBManager.didShowInterstitialEvent += DidShowInterstitialEvent;

		Chartboost.CBManager.didFailToLoadMoreAppsEvent += DidFailToLoadMoreAppsEvent;
		Chartboost.CBManager.didDismissMoreAppsEvent += DidDismissMoreAppsEvent;
		Chartboost.CBManager.didCloseMoreAppsEvent += DidCloseMoreAppsEvent;
		Chartboost.CBManager.didClickMoreAppsEvent += DidClickMoreAppsEvent;
		Chartboost.CBManager.didCacheMoreAppsEvent += DidCacheMoreAppsEvent;
		Chartboost.CBManager.didShowMoreAppsEvent += DidShowMoreAppsEvent;
		
		
		// get the app ID for the current IAP store
		IAPStore iaStore =IAPStore.IOS;
		// Without a GameManager the store falls back to Google Play, so the iOS initial value is
		// always overwritten.
		if (GameManager.Instance != null)
		{
			iaStore = GameManager.Instance.GetAppStore();
		}
		else {
			iaStore =IAPStore.GOOGLE_PLAY;
		}
		Debug.Log("ChartboostAdManager iaStore:"+iaStore.ToString());
	
		ChartboostInfo theInfo = null;
		// There is no break, so when several entries list the store, the last one wins.
		foreach (ChartboostInfo info in m_cbInfos) {
			foreach(IAPStore store in info.stores) {
				if (store == iaStore) {
					theInfo = info;
				}
			}
		}
		
		if (theInfo == null) {
			Debug.LogWarning("ChartboostAdManager::Init NO APP for "+iaStore.ToString());
		}
		else {
			m_appId = theInfo.appID;
			m_appSignature = theInfo.appSignature;
		}
		
		Chartboost.CBBinding.init(m_appId, m_appSignature);
		
		// Starts caching at the default location right away so a later ShowInterstitial has an ad
		// ready.
		CacheInterstitial();
	}
	/// <summary>
	/// For the persistent instance only, unsubscribes every handler and shuts the SDK down;
	/// removing a handler that was never added has no effect.
	/// </summary>
	void OnDisable()
	{
		if (Instance != this)
			return;
		// Remove event handlers
		Chartboost.CBManager.didFailToLoadInterstitialEvent -= DidFailToLoadInterstitialEvent;
		Chartboost.CBManager.didDismissInterstitialEvent -= DidDismissInterstitialEvent;
		Chartboost.CBManager.didCloseInterstitialEvent -= DidCloseInterstitialEvent;
		Chartboost.CBManager.didClickInterstitialEvent -= DidClickInterstitialEvent;
		Chartboost.CBManager.didCacheInterstitialEvent -= DidCacheInterstitialEvent;
		Chartboost.CBManager.didShowInterstitialEvent -= DidShowInterstitialEvent;

		Chartboost.CBManager.didFailToLoadMoreAppsEvent -= DidFailToLoadMoreAppsEvent;
		Chartboost.CBManager.didDismissMoreAppsEvent -= DidDismissMoreAppsEvent;
		Chartboost.CBManager.didCloseMoreAppsEvent -= DidCloseMoreAppsEvent;
		Chartboost.CBManager.didClickMoreAppsEvent -= DidClickMoreAppsEvent;
		Chartboost.CBManager.didCacheMoreAppsEvent -= DidCacheMoreAppsEvent;
		Chartboost.CBManager.didShowMoreAppsEvent -= DidShowMoreAppsEvent;

		Chartboost.CBBinding.destroy();
    }

	void OnApplicationPause(bool paused) {
		Chartboost.CBBinding.pause(paused);
	}

    public void Update() {
        // On Escape, while an ad is on screen, passes the back press to the SDK.
        if(Input.GetKeyUp(KeyCode.Escape)) {
			if(Chartboost.CBBinding.isImpressionVisible() && Chartboost.CBBinding.onBackPressed()) {
				return;
			}
		}
    }

    public bool IsImpressionVisible()
    {
        return Chartboost.CBBinding.isImpressionVisible();
    }

    public void CacheInterstitial(string location = null)
    {
        Chartboost.CBBinding.cacheInterstitial(location);
    }

	public bool HasCachedInterstitial(string location = null)
	{
		return Chartboost.CBBinding.hasCachedInterstitial(location);
	}

    public void ShowInterstitial(string location = null)
    {
		if (!willShowInterstitial)
			m_oldGUIEnabled = GUI.enabled;
		Debug.Log("ChartboostAdManager::ShowInterstitial");
		GUI.enabled = false;

		// Re-initialises only once per pending show: with willShowInterstitial already set, the
		// call goes straight to showInterstitial even if the SDK still reports that it is not
		// initialised.
		if (!Chartboost.CBBinding.checkInitialized() && !willShowInterstitial)
		{
			Debug.Log("ChartboostAdManager::ShowInterstitial re-init");
			Chartboost.CBBinding.init(m_appId, m_appSignature);
			CacheInterstitial();
			// The interface stays disabled until the cached ad is shown and then closed, dismissed
			// or clicked.
			willShowInterstitial = true;
			return;
		}

        Chartboost.CBBinding.showInterstitial(location);
		willShowInterstitial = false;
    }

	public void CacheMoreApps()
    {
		Chartboost.CBBinding.cacheMoreApps();
    }

	public bool HasCachedMoreApps()
	{
		return Chartboost.CBBinding.hasCachedMoreApps();
	}

    public void ShowMoreApps()
    {
		Chartboost.CBBinding.showMoreApps();
    }
}
