/*
 * A debug MonoBehaviour that draws a column of test buttons with IMGUI and logs each social,
 * purchase and instantiation callback it receives. OnGUI draws nothing until the GameManager,
 * SocialManager and IAPManager singletons all exist and report IsInit, and it disables controls
 * while a Chartboost impression is visible. The buttons query rotation lock, open an alert or a
 * yes/no popup through GameManager with this class's callback methods, or dismiss the last popup,
 * which the Escape key also does. The file also holds small serializable data classes and UIKit
 * alert delegates that turn a dismissed native alert into a one-shot Action call.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using U3DXT.iOS.Native.UIKit;
using Chartboost;

public class FakeUI : MonoBehaviour
{
	public GUIStyle m_guiSkin;
	public GameObject[] 	m_instanciatePrefabs;
	public bool				m_smooth;
	public bool				m_coroutine;
	public bool				m_loadFromXML;
	public SocialPublishData		m_publishData;
	public IAPAndroid 		m_iapAndroid;
	public ScreenScale[] 	screenScales;
	Vector2 friendsScrollPos = Vector2.zero;
	Vector2 logScrollPos = Vector2.zero;
	public float m_lineHeight = 20f;
	public float m_margin = 5f;
	public int m_numberOfItems = 100;
	public void ConnectSuccess()
	{
		SocialManager.Instance.Log("FakeUI ConnectSuccessCB");
	}
	public void ConnectFail(string text)
	{
		SocialManager.Instance.Log("FakeUI ConnectFailCB " + text);
	}
	public void PublishSuccess(bool cancelled)
	{
		SocialManager.Instance.Log("FakeUI PublishSuccessCB" + (cancelled ? " User cancelled" : String.Empty));
	}
	public void PublishFail(string text)
	{
		SocialManager.Instance.Log("FakeUI PublishFailCB " + text);
	}
	public void RequestSuccess(bool cancelled)
	{
		SocialManager.Instance.Log("FakeUI PublishSuccessCB" + (cancelled ? " User cancelled" : String.Empty));
	}
	public void RequestFail(string text)
	{
		SocialManager.Instance.Log("FakeUI PublishFailCB " + text);
	}
	public void GetFriendsSuccess(bool cancelled)
	{
		SocialManager.Instance.Log("FakeUI GetFriendsSuccessCB" + (cancelled ? " User cancelled" : String.Empty));
	}
	public void GetFriendsFail(string text)
	{
		SocialManager.Instance.Log("FakeUI GetFriendsFailCB " + text);
	}
	void PurchaseConsumableSuccess()
    {
        IAPManager.Instance.Log("FakeUI PurchaseConsumableSuccess");
    }
    void PurchaseConsumableFail(string error)
    {
        IAPManager.Instance.Log("FakeUI PurchaseConsumableError "+error);
    }
    void PurchaseNonConsumableSuccess()
    {
        IAPManager.Instance.Log("FakeUI PurchaseNonConsumableSuccess");
	}
    void PurchaseNonConsumableFail(string error)
    {
        IAPManager.Instance.Log("FakeUI PurchaseNonConsumableError "+error);
    }
    void PurchaseBundleCB(int currency)
    {
        Debug.Log("Purchased "+currency+" BB");
    }
	/// <summary>
	/// Logs how many objects arrived, then deactivates each one so it stays hidden after creation.
	/// </summary>
	void InstanciateItemSuccess(List<GameObject> objects)
	{
		GameManager.Instance.Log("FakeUI InstanciateItemSuccess " + (objects != null ? objects.Count.ToString() : "objects null"));
		foreach(GameObject go in objects)
		{
			go.SetActive(false);
		}
	}
	void InstanciateItemFail(string error)
	{
		GameManager.Instance.Log("FakeUI InstanciateItemFail " + error);
	}
	/// <summary>
	/// Replaces whatever array was set in the inspector with the ScreenScale components found in
	/// the scene at startup.
	/// </summary>
	void Start()
	{
		screenScales = FindObjectsOfType<ScreenScale>();
	}
	void ShowActivityIndicator() {
		StartCoroutine(iShowActivityIndicator());
	}
	void HideActivityIndicator() {
		StopCoroutine("iShowActivityIndicator");
		Handheld.StopActivityIndicator();
	}
	/// <summary>
	/// Sets the Android large style before starting the platform indicator. The zero-second wait
	/// only ends the coroutine on a later frame, so the indicator keeps running until
	/// HideActivityIndicator calls StopActivityIndicator.
	/// </summary>
	IEnumerator iShowActivityIndicator() {
		Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Large);
		Handheld.StartActivityIndicator();
		yield return new WaitForSeconds(0);
	}
	void OnGUI()
	{
		// While an impression is showing, the buttons below are still drawn but ignore clicks.
		if (CBBinding.isImpressionVisible())
			GUI.enabled = false;
		// Each guard returns before any button is drawn and logs on every OnGUI call until its
		// manager is ready, so the checks run in this order each time.
		if (GameManager.Instance == null)
		{
			Debug.Log("GameManager.Instance == null");
			return;
		}
		if (GameManager.Instance.IsInit() == false)
		{
			Debug.Log("GameManager.Instance.m_isInit == false");
			return;
		}
		
		if (SocialManager.Instance == null)
		{
			Debug.Log("SocialManager.Instance == null");
			return;
		}
		if (SocialManager.Instance.IsInit() == false)
		{
			Debug.Log("SocialManager.Instance.m_isInit == false");
			return;
		}
		if (IAPManager.Instance == null)
		{
			Debug.Log("IAPManager.Instance == null");
			return;
		}
		if (IAPManager.Instance.IsInit() == false)
		{
			Debug.Log("IAPManager.Instance.m_isInit == false");
			return;
		}
		// Each row spans the screen width minus a margin on both sides and is moved down by line
		// height plus margin. With the defaults of 5 and 20, rows sit at y = 5, 30, 55 and 80.
		Rect rect = new Rect(m_margin, m_margin, Screen.width - (2f * m_margin), m_lineHeight);
		if (GUI.Button(rect, "IsrotationLocked?"))
		{
			if (GameManager.Instance != null)
				Debug.Log("Rotation Locked? "+GameManager.IsRotationLocked());
		}
		rect.y+= m_lineHeight + m_margin;
        if (GUI.Button(rect, "Show ShowAlertView"))
        {
			// Passes AlertViewOKCallback so the log line appears when the alert is dismissed
			// through that callback.
			GameManager.Instance.ShowAlertView("title","message", AlertViewOKCallback);
        }
        rect.y+= m_lineHeight + m_margin;
        if (GUI.Button(rect, "Show YNPopup"))
        {
			if (GameManager.Instance != null)
				GameManager.Instance.ShowYesNoPopup("title","message", YesNoPopupOKCallback, YesNoPopupCancelCallback);
        }
		rect.y+= m_lineHeight + m_margin;
        if (GUI.Button(rect, "Dismiss last Popup"))
        {
			if (GameManager.Instance != null)
				GameManager.Instance.DismissLastPopup();
        }
		// This final advance leaves rect positioned for one more row.
		rect.y+= m_lineHeight + m_margin;
	}
	void Update()
	{
		// Escape is also what the Android back key reports, so it closes the most recent popup.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Debug.Log("FakeUI::DismissLastPopup");
			GameManager.Instance.DismissLastPopup();
		}
	}
	public void AlertViewOKCallback()
	{
		Debug.Log("FakeUI::AlertViewOKCallback");
	}
	public void YesNoPopupOKCallback()
	{
		Debug.Log("FakeUI::YesNoPopupOKCallback");
	}
	public void YesNoPopupCancelCallback()
	{
		Debug.Log("FakeUI::YesNoPopupCancelCallback");
	}
	public void TestMessageCallback(string msg)
	{
		Debug.Log("FakeUI::TestMessageCallback msg:" + msg);
	}
}

[Serializable]
public class LevelResult {
	public int level = 0;
	public int score = 0;
	public int stars = 0;
}

[Serializable]
public class FriendPlayerData {
	public string name;
	public string id;
	public Texture2D avatar = null;
	public bool isLastLevel = false;
	public int level = 0;
	public int stars = 0;
	public int score = 0;
	public LevelResult result = new LevelResult();
	/// <summary>
	/// Writes id and name escaped for XML, avatar as the texture name or empty, and level, stars
	/// and score as numbers. Elements are newline-separated with no root element and no newline
	/// after score; isLastLevel and result are not written.
	/// </summary>
	public string ToXML() {
		var xml = string.Empty;
		xml += "<id>" + System.Security.SecurityElement.Escape(id) + "</id>\n";
		xml += "<name>" + System.Security.SecurityElement.Escape(name) + "</name>\n";
		xml += "<avatar>" + (avatar != null ? avatar.name : string.Empty) + "</avatar>\n";
		xml += "<level>" + level.ToString() + "</level>\n";
		xml += "<stars>" + stars.ToString() + "</stars>\n";
		xml += "<score>" + score.ToString() + "</score>";
		return xml;
	}
}

[Serializable]
public class HelpRequestData {
	public string friendId;
	public int friendLevel;
}

public class GenericActivityIndicator {
	public void Show(string message) {}

	public void Hide() {}
}

/// <summary>
/// Runs OKCallback on dismissal with any button index, then clears it so a second dismissal does
/// not call it again.
/// </summary>
public class AlertViewDelegate : UIAlertViewDelegate
{
	public Action OKCallback;
	public AlertViewDelegate(Action okCallback)
	{
		this.OKCallback = okCallback;
	}
	public override void DidDismissWithButtonIndex(UIAlertView alertView, int buttonIndex)
	{
		Debug.Log("Clicked on button");
		if (OKCallback != null)
		{
			OKCallback();
			OKCallback = null;
		}
	}
}

/// <summary>
/// Button index 0 maps to cancel and index 1 to OK; other indices are only logged. Each callback is
/// cleared after it runs, so a system Cancel followed by a dismissal with index 0 calls
/// CancelCallback only once.
/// </summary>
public class YesNoPopupDelegate : UIAlertViewDelegate
{
	public Action OKCallback;
	public Action CancelCallback;
	public YesNoPopupDelegate(Action okCallback, Action cancelCallback)
	{
		this.OKCallback = okCallback;
		this.CancelCallback = cancelCallback;
	}
	public override void Cancel(UIAlertView alertView)
	{
		Debug.Log("Clicked on Cancel Button");
		if (CancelCallback != null)
		{
			CancelCallback();
			CancelCallback = null;
		}
	}
	public override void DidDismissWithButtonIndex(UIAlertView alertView, int buttonIndex)
	{
		switch(buttonIndex)
		{
		case 0:
			Debug.Log("Clicked on Cancel");
			if (CancelCallback != null)
			{
				CancelCallback();
				CancelCallback = null;
			}
			break;
		case 1: 
			Debug.Log("Clicked on OK");
			if (OKCallback != null)
			{
				OKCallback();
				OKCallback = null;
			}
			break;
		default:
			Debug.Log("Clicked on ... ?");
			break;
		}
	}
}
