/*
 * Collects analytics events and sends them as base64-encoded JSON in an HTTP GET. CreateEvent
 * makes an event and lets subclasses add common properties. SendEvent flattens the properties into
 * parallel arrays for sendMixpanelEvent, which adds device and app fields from a native Android
 * bridge class and starts SendHTTPRequest as a coroutine. One instance, set up in Start, picks the
 * AnalyticsInfo matching the current app store, initialises its token and loads persisted data.
 * Subclasses save and load state through SaveData and LoadData in an XML file under
 * persistentDataPath/BA, while purchase counters live in PlayerPrefs via IAPAnalyticsData.
 */
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Text;
using System;
using UnityEngine;

/// <summary>
/// Each property keeps its value as text plus a flag saying whether it is quoted as a JSON string
/// when sent.
/// </summary>
[System.Serializable]
public class MirerelAnalyticsEvent
{
	public string name;
	
	public Dictionary<string,MirerelAnalyticsEventProp> props = new Dictionary<string, MirerelAnalyticsEventProp>();
		
	public void addProperty(string propName, string propValue)
	{
		MirerelAnalyticsEventProp prop = new MirerelAnalyticsEventProp();
		prop.propValue = propValue;
		prop.isPropString = true;
		// Dictionary.Add throws ArgumentException on a repeated name, so each property can be
		// added once per event.
		props.Add(propName,prop);
	}	
	public void addProperty(string propName, int propValue)
	{
		MirerelAnalyticsEventProp prop = new MirerelAnalyticsEventProp();
		// Integers are stored as text but flagged non-string, so they are written into the JSON
		// unquoted.
		prop.propValue = propValue.ToString();
		prop.isPropString = false;
		props.Add(propName, prop);
	}
}

/// <summary>
/// Running purchase totals stored under three fixed PlayerPrefs keys; Load gives 0 for any key that
/// is absent. Both methods are virtual, so subclasses can store more.
/// </summary>
public class IAPAnalyticsData
{
	public int iapCount = 0;
	public int iapPremiumCurrency = 0;
	public int iapBasicCurrency = 0;
	
	public virtual void Save()
	{
		PlayerPrefs.SetInt("IAPCount", iapCount);
		PlayerPrefs.SetInt("IAPPremiumCurrency", iapPremiumCurrency);
		PlayerPrefs.SetInt("IAPBasicCurrency", iapBasicCurrency);
	}
	
	public virtual void Load()
	{
		iapCount = PlayerPrefs.GetInt("IAPCount", 0);
		iapPremiumCurrency = PlayerPrefs.GetInt("IAPPremiumCurrency", 0);
		iapBasicCurrency = PlayerPrefs.GetInt("IAPBasicCurrency", 0);
	}
}

/// <summary>
/// Groups a test token, a production token and an app name with the stores they apply to.
/// </summary>
[System.Serializable]
public class AnalyticsInfo
{
   public IAPStore[] stores;

   public string testApptoken;
   public string prodAppToken;
	
	public string appName;
}


public class MirerelAnalytics : MonoBehaviour
{
	public AnalyticsInfo[] m_analyticsInfos;
	
	public string testAppToken = "YOUR_MIXPANEL_TEST_TOKEN";
	public string prodAppToken = "YOUR_MIXPANEL_PROD_TOKEN";
	public string appName = "iSSD";
    public string m_appVersion = "0.1.2";
	
	/// <summary>
	/// Set by the first instance whose Start runs.
	/// </summary>
	protected static MirerelAnalytics instance;
	
	public bool debugMode = false;
	private bool m_debugMode;

	public string m_xmlFile = "Analytics.xml";

	/// <summary>
	/// When true, events are still logged and saved to XML but not sent.
	/// </summary>
	public bool m_disableSendEvent = false;
	
	private string m_logStr = string.Empty;
	public bool m_log = false;
	
	protected IAPAnalyticsData m_iapAnalyticsData = new IAPAnalyticsData();

	private string m_mixpanelAppToken = string.Empty;
	private string m_appName = string.Empty;
	
	/// <summary>
	/// Built from the ANALYTICS_URL environment variable, trimmed with trailing slashes removed.
	/// For example, " base/ " becomes "base/track/". The value is empty when the variable is unset
	/// or blank.
	/// </summary>
	private static string mixpanelHTTPEntry = System.Environment.GetEnvironmentVariable("ANALYTICS_URL") is string trackSetting && trackSetting.Trim().Length > 0 ? trackSetting.Trim().TrimEnd('/') + "/track/" : "";
	
	/// <summary>
	/// Same base with "/ba/" appended.
	/// </summary>
	private static string baHTTPEntry = System.Environment.GetEnvironmentVariable("ANALYTICS_URL") is string baSetting && baSetting.Trim().Length > 0 ? baSetting.Trim().TrimEnd('/') + "/ba/" : "";
	
	/// <summary>
	/// Same base with only "/" appended.
	/// </summary>
	private static string cramHTTPEntry = System.Environment.GetEnvironmentVariable("ANALYTICS_URL") is string cramSetting && cramSetting.Trim().Length > 0 ? cramSetting.Trim().TrimEnd('/') + "/" : "";
	
	private static void init(string mixpanelAppToken, string appName, bool debugMode) {
    }

    private static void notifyAppActivated() {
    }

    private void recordSessionStart(int LevelData, int premiumCurrency, int basicCurrency) {
    }

    private static IntPtr getOpenUdid() {
        return IntPtr.Zero;
    }	
	
	/// <summary>
	/// Requests a timestamp from the server and reads the body as Unix seconds. It formats the
	/// result and splices time fields into the JSON carried in requestURL, then logs the result.
	/// Errors and parse failures are only logged.
	/// </summary>
	IEnumerator getCRAMServerTime(string requestURL)
	{
		AndroidJavaClass ajc = new AndroidJavaClass("com.fennefen.androidnative.Bridge");
		string appVersion = ajc.CallStatic<string>("GetVersionName");

		string getTimeURL = cramHTTPEntry + "hoover/gettimestamp.php?";
		getTimeURL += "a=" + m_appName;
		getTimeURL += "&v=" + appVersion;
		// The same device ID fills four query parameters.
		getTimeURL += "&u=" + GetOpenUDID();
		getTimeURL += "&ou=" + GetOpenUDID();
		getTimeURL += "&vid=" + GetOpenUDID();
		getTimeURL += "&oid=" + GetOpenUDID();
		
		WWW www = new WWW (getTimeURL);
		yield return www;
		
		if(www.error != null)
		{
			Debug.Log("getCRAMServerTime error : " + www.error);
		}
		else if(!string.IsNullOrEmpty(www.text))
		{
			Debug.Log("getCRAMServerTime result : " + www.text);
			try
			{
				long timestamp = Convert.ToInt64(www.text);
 
				System.DateTime baseDateTime = new System.DateTime(1970,1,1, 0, 0, 0, 0);
				// AddSeconds counts from the Unix epoch; for example, 60 gives one minute past it.
				System.DateTime date = baseDateTime.AddSeconds(timestamp);
 
				Debug.Log("timestamp : " + timestamp + " => DateTime : " + date.ToLongDateString() + " " + date.ToLongTimeString());
				
				string time = date.ToString("yy-MM-dd hh:mm:ss.ffff");
				
				string reqTime = ",\"time\":" + time + "\"session_start\":" + time + "}}";
				
				// Every "}}" is replaced by the time fields followed by "}}", so the fields land
				// at the end of the properties object.
				requestURL = requestURL.Replace("}}", reqTime);
				
				Debug.Log("getCRAMServerTime full request : " + requestURL);
			}
			catch (System.Exception exc)
			{
				Debug.Log("getCRAMServerTime exception : " + ((exc != null)? exc.Message:"No Exc message"));
			}
		}
	}
		
	private void sendCRAMEvent()
	{		
	}
	
	private void sendEvent (string eventName, int propertiesSize, string[] propertiesNames, string[] propertiesValues, int[] propertiesString)
	{
		// Every event goes to sendMixpanelEvent.
		sendMixpanelEvent(eventName, propertiesSize, propertiesNames, propertiesValues, propertiesString);
	}

	private void sendMixpanelEvent (string eventName, 
									int propertiesSize, 
									string[] propertiesNames, 
									string[] propertiesValues, 
									int[] propertiesString)
	{
		// Device details come from static calls on a native Android bridge class.
		AndroidJavaClass ajc = new AndroidJavaClass("com.fennefen.androidnative.Bridge");
		
		string appVersion = ajc.CallStatic<string>("GetVersionName");
		string Country = ajc.CallStatic<string>("GetCarrierName");
		string OSVersion = ajc.CallStatic<string>("GetOSVersion");
		string Manufacturer = ajc.CallStatic<string>("GetDeviceManufacturer");
		string country = ajc.CallStatic<string>("GetCountry");
		string countryISO = ajc.CallStatic<string>("GetCountryISO");

		Debug.Log ("COUNTRY ISO: " + countryISO);

		// Non-production builds report PlayerProfile.CURRENT_VERSION instead of the native version
		// name.
		if (GameManager.Instance != null && !GameManager.Instance.isProdBuild)
		{
			appVersion = PlayerProfile.CURRENT_VERSION;
		}
			
		// The payload has the shape {"event":name,"properties":{...}}. Fixed fields come first and
		// the caller's properties after them, then both braces are closed.
		string eventJSONStr = "{\"event\":\"" + eventName + "\"";
		
		System.Globalization.RegionInfo currentRegion = System.Globalization.RegionInfo.CurrentRegion;
		System.Globalization.CultureInfo currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
		System.Globalization.CultureInfo currentUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
		
		eventJSONStr += ",\"properties\":{";
		eventJSONStr += "\"distinct_id\":\"" + GetOpenUDID() + "\"";
		eventJSONStr += ",\"token\":\"" + m_mixpanelAppToken + "\"";
		eventJSONStr += ",\"mp_device_model" + "\":\"" + SystemInfo.deviceModel + "\"";
		eventJSONStr += ",\"mp_lib\":\"android\"";
		eventJSONStr += ",\"Country" + "\":\"" + country + "\"";
		eventJSONStr += ",\"Operating System\":\"Android OS\"";
		eventJSONStr += ",\"Os Version\":\"" + OSVersion + "\"";
		eventJSONStr += ",\"Screen Height\":\"" + Screen.height + "\"";
		eventJSONStr += ",\"Screen Width\":\"" + Screen.width + "\"";
		eventJSONStr += ",\"IsCheater\":\"" + ((GameManager.Instance.IsDeviceJailbroken()) ? "YES" : "NO")+ "\"";
		eventJSONStr += ",\"Carrier\":\"" + Country + "\"";
		eventJSONStr += ",\"Wifi\":\"";
		
		// Only local-area reachability gives "true"; carrier data and no connection both give
		// "false".
		switch (Application.internetReachability)
		{
		    case NetworkReachability.ReachableViaLocalAreaNetwork:
		       eventJSONStr += "true";
		        break;
			default :		
		        eventJSONStr += "false";
		        break;
		}
		
		eventJSONStr += "\"";		
		eventJSONStr += ",\"App Release" + "\":\"" + appVersion + "\"";
		eventJSONStr += ",\"App Version" + "\":\"" + appVersion + "\"";
		eventJSONStr += ",\"Version" + "\":\"" + appVersion + "\"";
		eventJSONStr += ",\"DeviceType" + "\":\"" + SystemInfo.deviceModel + "\"";
		eventJSONStr += ",\"Model" + "\":\"" + SystemInfo.deviceModel + "\"";
		eventJSONStr += ",\"Manufacturer" + "\":\"" + Manufacturer + "\"";
		
		// A flag of 1 quotes the value, so a string gives "name":"value" while eventInt 5 gives
		// "eventInt":5. All three arrays need at least propertiesSize entries.
		for (int i = 0; i < propertiesSize; i++)
		{
			if (propertiesString[i] == 1)
			{
				eventJSONStr += ",\"" + propertiesNames[i] + "\":\"" + propertiesValues[i] + "\"";
			}
			else
			{
				eventJSONStr += ",\"" + propertiesNames[i] + "\":" + propertiesValues[i];  
			}
		}
		
		eventJSONStr += "}}";
		
		// The JSON is encoded as UTF-8 and then base64, and sent as the data query parameter.
		byte[] eventJSONBytes = System.Text.Encoding.UTF8.GetBytes(eventJSONStr);
		
		string encodedJSONStr = System.Convert.ToBase64String(eventJSONBytes);
		
		Debug.Log("MirerelAnalytics::sendMixpanelEvent:" + eventName + "\n" + eventJSONStr + "\nbase64:\n" + encodedJSONStr);
	
		string url = mixpanelHTTPEntry + "?data=" + encodedJSONStr;
		
		StartCoroutine(SendHTTPRequest(url, new Action(sendEventSuccess), new Action<string>(sendEventFail)));
	}
	
	private void sendHooverEvent (string eventName, 
									int propertiesSize, 
									string[] propertiesNames, 
									string[] propertiesValues, 
									int[] propertiesString)
	{
		// Builds a second payload from app, device and profile fields and hands the URL to
		// getCRAMServerTime.
		AndroidJavaClass ajc = new AndroidJavaClass("com.fennefen.androidnative.Bridge");
		
		string appVersion = ajc.CallStatic<string>("GetVersionName");
		
		string eventJSONStr = "{\"event\":\"" + eventName + "\"";		
		
		eventJSONStr += ",\"properties\":{";	
		
		eventJSONStr += "\"app\":\"" + m_appName + "\"";
		eventJSONStr += ",\"app_ver\"" + appVersion + "\"";
		eventJSONStr += ",\"device\":\"" + SystemInfo.deviceModel + "\"";
		eventJSONStr += ",\"language\":" + Application.systemLanguage.GetTypeCode() + "\"";
		eventJSONStr += ",\"level\":" + PlayerProfile.progress + "\"";
		eventJSONStr += ",\"locale_country_cd\":" + System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName + "\"";
		eventJSONStr += ",\"npc\":0\"";
		eventJSONStr += ",\"openUdid\":" + SystemInfo.deviceUniqueIdentifier + "\"";
		eventJSONStr += ",\"pc\":" + PlayerProfile.premiumCurrency + "\"";
		eventJSONStr += ",\"sid\":" + SystemInfo.deviceUniqueIdentifier + "\"";
		eventJSONStr += ",\"vendor_id\":" + SystemInfo.graphicsDeviceVendorID + "\"";
		eventJSONStr += "}}";
	
		string url = baHTTPEntry + "?h=" + eventJSONStr;
		
		Debug.Log("sendHooverEvent url:\n" + url);
		
		StartCoroutine(getCRAMServerTime(url));
	}
	
	
	
	
	
	/// <summary>
	/// Success and failure callbacks for SendHTTPRequest; both only log.
	/// </summary>
	private void sendEventSuccess()
	{
		Debug.Log("MirerelAnalytics::sendEventSuccess");
	}
	
	private void sendEventFail(string error)
	{
		Debug.Log("MirerelAnalytics::sendEventFail: " + error);
	}
	
	private static void recordInAppPurchase(int productId,
											int premiumCurrencyPurchased,
											int basicCurrencyPurchased,
											int level, 
											int premiumCurrency,
											int basicCurrency,
											double iapPrice,
											string iapCurrency,
											byte[] transactionReceipt,
											int receiptLength,
											int transactionTime,
											string location) {
	}
	
	public static MirerelAnalytics Instance
	{
		get
		{
			// Null until some MirerelAnalytics component has run Start.
			return instance;
		}
	}

	/// <summary>
	/// Yields until the request finishes. A non-null error goes to failureCB; otherwise successCB
	/// runs. Both callbacks are optional.
	/// </summary>
	private IEnumerator SendHTTPRequest(string url, Action successCB = null, Action<string> failureCB = null)
	{
		Debug.Log("MirerelAnalytics::SendHTTPRequest " + url); 
		
		WWW www = new WWW (url);
		yield return www;
		
		if(www.error != null)
		{
			Debug.Log("MirerelAnalytics::SendHTTPRequest error : " + www.error);
			
			if (failureCB != null)
			{
				failureCB(www.error);
			}
		}
		else
		{
			Debug.Log("MirerelAnalytics::SendHTTPRequest result : " + www.text);
			
			if (successCB != null)
			{
				successCB();
			}
		}
	}

	// Use this for initialization
	void Start () {
		
		// The first instance persists across scene loads, and any later one destroys its
		// GameObject.
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(this);
			
			IAPStore currStore = GameManager.Instance.GetAppStore();		
			AnalyticsInfo usedAnalyticsInfo = null;
			
			// Every entry is scanned, so if a store appears in several entries the last one wins.
			foreach (AnalyticsInfo info in m_analyticsInfos)
			{
				foreach (IAPStore store in info.stores)
				{
					if (store == currStore)
						usedAnalyticsInfo = info;
				}
			}
			
			if(usedAnalyticsInfo == null)
			{
				Debug.LogWarning("MirerelAnalytics::Start NO AnalyticsInfo for " + currStore.ToString());
				// Without a match, Init, the session coroutine and the IAP data load are all
				// skipped, although instance stays assigned.
				return;
			}
			else
			{
				Debug.LogWarning("MirerelAnalytics::Start AnalyticsInfo found for " + currStore.ToString());
			}
			
			//Init MirerelAnalytics
			if(GameManager.Instance != null)
			{
				// Production builds use prodAppToken; test builds, or a missing GameManager, use
				// testApptoken.
				if(GameManager.Instance.isProdBuild)
				{
					Init(usedAnalyticsInfo.prodAppToken, usedAnalyticsInfo.appName, debugMode);
				}	
				else
				{
					Init(usedAnalyticsInfo.testApptoken, usedAnalyticsInfo.appName, debugMode);
				}
			}
			else
			{
				Init(usedAnalyticsInfo.testApptoken, usedAnalyticsInfo.appName, debugMode);
			}			

			if (m_fiksu == null)
				m_fiksu = GetComponentInChildren<Fiksu>();

			// The first Session event is sent after one second, with firstLaunch true.
			StartCoroutine(SendGameStartEvent());
			
			if(m_iapAnalyticsData != null)
			{
				m_iapAnalyticsData.Load();
			}
		} 
		else
		{
			Destroy(gameObject);
		}							
	}

	IEnumerator SendGameStartEvent()
	{
		yield return new WaitForSeconds(1.0f);
		NotifyAppActivated(true);
	}



	/// <summary>
	/// Stores the token and name, then loads persisted data. If loading fails, subclasses create
	/// default data, which is written out at once.
	/// </summary>
	public void Init(string mixpanelAppToken, string appName, bool debugMode = false)
	{
		m_mixpanelAppToken = mixpanelAppToken;
		m_appName = appName;
		m_debugMode = debugMode;

		if( !FromXML() )
		{
			CreateEmptyData();
			ToXML();
		}
	}
	
	public Fiksu m_fiksu;
	
	private void CheckConnection(bool connectionOK)
	{
		if (!connectionOK)
			return;
	}	

	//Notify that the App was activated
	public void NotifyAppActivated(bool firstLaunch = false)
	{
		// Skipped while GameManager reports a purchase in progress, which also covers the resume
		// call from OnApplicationPause.
		if(GameManager.Instance != null && GameManager.Instance.isPerformingPurchase)
			return;
		
		int LevelData = PlayerProfile.progress;
		int premiumCurrency = PlayerProfile.premiumCurrency;
		int basicCurrency = 0;
		
		recordSessionStart(LevelData, premiumCurrency, basicCurrency);

		notifyAppActivated();
	
		MirerelAnalyticsEvent baEvent = CreateEvent("Session");
		// Session events pass save false, so they do not rewrite the XML file.
		SendEvent(baEvent, false);

		if (m_fiksu != null)
		{
			// The registration upload happens only on the first-launch call, and only when m_fiksu
			// was found.
			if (firstLaunch)
				Fiksu.UploadRegistrationEvent(string.Empty);
		}		
	}
	
	public string GetOpenUDID()
	{
		string udid = string.Empty;
		
		// This device ID becomes distinct_id in every event.
		udid = SystemInfo.deviceUniqueIdentifier;
		
		return udid;
	}
	
	/// <summary>
	/// Called by CreateEvent on each new event before it is returned.
	/// </summary>
	public virtual void AddCommonProperties(ref MirerelAnalyticsEvent baEvent)
	{
		//Declared in descendant class
	}
	
	public MirerelAnalyticsEvent CreateEvent(string eventName)
	{
		Debug.Log("MirerelAnalytics::CreateEvent " + eventName);
		
		MirerelAnalyticsEvent baEvent = new MirerelAnalyticsEvent();
		baEvent.name = eventName;
		//Add Common properties
		AddCommonProperties(ref baEvent);
		
		return baEvent;
	}
	
	/// <summary>
	/// Copies properties into parallel arrays in dictionary enumeration order, with 1 marking a
	/// string value. It sends them unless sending is disabled, then writes the XML unless save is
	/// false.
	/// </summary>
	public void SendEvent(MirerelAnalyticsEvent baEvent, bool save = true)
	{		
		string log = baEvent.name;
		
		string[] names = new string[baEvent.props.Count];
		string[] values = new string[baEvent.props.Count];
		int[] isString = new int[baEvent.props.Count];
		
		int i = 0;
		foreach(KeyValuePair<string, MirerelAnalyticsEventProp> kvp in baEvent.props)
		{
			names[i] = kvp.Key;
			values[i] = kvp.Value.propValue;
			isString[i] = (kvp.Value.isPropString)? 1:0;
			log += "\n" + kvp.Key + ":" + kvp.Value.propValue + " / isString : " + kvp.Value.isPropString;
			i++;
		}
		
		Debug.Log("SendEvent " + log);
		
		if (!m_disableSendEvent)
		{
			sendEvent(baEvent.name, baEvent.props.Count, names, values, isString);
		}		
		
		if (save)
		{
			ToXML();
		}
	}

	/// <summary>
	/// A null event changes nothing. Otherwise the counters are updated and saved even when sending
	/// is disabled.
	/// </summary>
	public virtual void RecordInAppPurchase(PurchaseEvent pEvent)
	{
		if (pEvent == null)
			return;

		m_iapAnalyticsData.iapBasicCurrency += pEvent.basicCurrencyPurchased;
		m_iapAnalyticsData.iapPremiumCurrency += pEvent.premiumCurrencyPurchased;
		m_iapAnalyticsData.iapCount++;
		
		m_iapAnalyticsData.Save();
		
		Debug.Log("MirerelAnalytics::RecordInAppPurchase");
		
		if(!m_disableSendEvent)
		{
			recordInAppPurchase(pEvent.productId,
			                    pEvent.premiumCurrencyPurchased,
			                    pEvent.basicCurrencyPurchased,
			                    pEvent.level,
			                    pEvent.premiumCurrency,
			                    pEvent.basicCurrency,
			                    pEvent.iapPrice,
			                    pEvent.iapCurrency,
			                    pEvent.transactionReceiptBytes,
			                    pEvent.receiptBytesLength,
			                    pEvent.transactionTime,
			                    pEvent.location);
			
			MirerelAnalyticsEvent baEvent = CreateEvent("IAP");
			// Only the bundle ID is attached. The default save of true rewrites the XML.
			baEvent.addProperty("ID", pEvent.bundleId);
			SendEvent(baEvent);
			
			
			if (m_fiksu != null)
			{
				Fiksu.UploadPurchaseEvent(string.Empty, pEvent.iapPrice, pEvent.iapCurrency);
			}					
		}
	}
	
	void OnApplicationPause(bool paused) {
		// Every resume counts as a new activation and sends another Session event.
		if (!paused)
		{
			NotifyAppActivated();
		}
	}
	
	/// <summary>
	/// Writes a MirerelAnalytics root element holding the subclass's SaveData output to
	/// persistentDataPath/BA/m_xmlFile, creating the folder if needed. Write errors are logged and
	/// swallowed.
	/// </summary>
	void ToXML()
	{
		Debug.Log("MirerelAnalytics::ToXML");

		if (m_xmlFile == string.Empty)
		{
			Log( "SocialManager ToXML XMLFile empty :" + m_xmlFile );
			return;
		}

		if (!Directory.Exists (Application.persistentDataPath + "/BA/" ))
		{
			Directory.CreateDirectory( Application.persistentDataPath + "/BA/" );
		}
		

		string str = string.Empty;

		try {
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.NewLineOnAttributes = true;
			settings.CloseOutput = true;

			using( XmlWriter writer = XmlWriter.Create(Application.persistentDataPath + "/BA/" + m_xmlFile, settings) )
			{
				writer.WriteStartDocument();
				writer.WriteStartElement("MirerelAnalytics");
				
				// str holds only the root tags, for the message passed to Log.
				str += "<MirerelAnalytics>\n";
				

				SaveData ( writer );
				
				writer.WriteEndElement();
				writer.WriteEndDocument();

				str += "</MirerelAnalytics>\n";
			}
		}
		catch (System.Exception exc)
		{
			if ((exc != null) && (exc.Message != null))
				Debug.Log("MirerelAnalytics::ToXML error " + exc.Message);
		}

		Log( "MirerelAnalytics ToXML " + Application.persistentDataPath + "/BA/" + m_xmlFile + "\n" + str );

	}

	//Overridable
	public virtual string SaveData ( XmlWriter writer )
	{
		return string.Empty;
	}
	
	/// <summary>
	/// Returns false when the file name is empty, the folder or file is missing, or parsing throws.
	/// Otherwise every child of the root goes to LoadData.
	/// </summary>
	bool FromXML()
	{
		if( m_xmlFile == string.Empty )
			return false;

		if (!Directory.Exists (Application.persistentDataPath + "/BA/" ))
			return false;
		
		if (!File.Exists (Application.persistentDataPath + "/BA/" + m_xmlFile)) 
			return false;
		
		XmlNodeList nodes = null;
		try {
			XmlReader reader = XmlReader.Create ( Application.persistentDataPath + "/BA/" + m_xmlFile );
			XmlDocument doc = new XmlDocument ( );
			doc.Load( reader );
			nodes = doc.SelectNodes ( "/MirerelAnalytics/*" );
		}
		catch (System.Exception exc)
		{
			if ((exc != null) && (exc.Message != null))
				Debug.Log("MirerelAnalytics::FromXML error " + exc.Message);
			
			nodes = null;
		}

		// After a parse error LoadData receives null. A subclass can also set nodes to null
		// through ref, which marks the load as failed so Init recreates defaults.
		LoadData(ref nodes);

		if (nodes == null)
			return false;
		return true;
	}
	
	public virtual void LoadData(ref XmlNodeList nodeList)
	{
		//Nothing
	}		

	public virtual void CreateEmptyData()
	{
		//Nothing
	}

	void Log(string text)
	{
		// Text is appended to the in-memory log and printed only when m_log is set.
		if (m_log)
		{
			m_logStr = m_logStr + text + "\n";
			Debug.Log(text);
		}
	}
}
