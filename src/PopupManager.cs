using System;
using UnityEngine;

public class PopupManager
{
	public static void ShowAlertView ( string title, string message, string okText, System.Action okCallback = null) {
		AndroidJavaClass ajc = new AndroidJavaClass("com.fennefen.androidnative.Bridge");
		object[] parameters;
        parameters = new object[5];
        parameters[0] = title; //The title of the alert view
        parameters[1] = message; //The message of the alert view
        parameters[2] = okText; //The text for the single action
		if(okCallback == null)
		{
			parameters[3] = string.Empty; //The game object which should receive the callback when the action is selected
        	parameters[4] = string.Empty; //The method on the specified object that will be called when the action is selected
		}
		else
		{
			parameters[3] = (okCallback.Target as MonoBehaviour).gameObject.name; //The game object which should receive the callback when the action is selected
        	parameters[4] = okCallback.Method.Name; //The method on the specified object that will be called when the action is selected
		}

		AndroidJavaClass jc1 = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = jc1.GetStatic<AndroidJavaObject>("currentActivity");
        currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
        ajc.CallStatic("ShowAlertView", parameters);
        }));
	}
	
	public static void ShowYesNoPopup ( string title, string message, string okText, string cancelText, System.Action okCallback = null, System.Action cancelCallback = null) {
		AndroidJavaClass ajc = new AndroidJavaClass("com.fennefen.androidnative.Bridge");
		object[] parameters;
        parameters = new object[7];
        parameters[0] = title; //The title of the alert view
        parameters[1] = message; //The message of the alert view
        parameters[2] = okText; //The text for the positive action
        parameters[3] = cancelText; //The text for the negative action
		if(okCallback == null)
		{
			parameters[4] = string.Empty; //The game object which should receive the callback when the action is selected
        	parameters[5] = string.Empty; //The method on the specified object that will be called when the action is selected
			parameters[6] = string.Empty;
		}
		else
		{
			parameters[4] = (okCallback.Target as MonoBehaviour).gameObject.name; //The game object which should receive the callback when the action is selected
        	parameters[5] = okCallback.Method.Name; //The method on the specified object that will be called when the action is selected
			if(cancelCallback == null)
				parameters[6] = string.Empty;
			else
				parameters[6] = cancelCallback.Method.Name;
		}
		
		AndroidJavaClass jc1 = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = jc1.GetStatic<AndroidJavaObject>("currentActivity");
        currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
        ajc.CallStatic("ShowYesNoPopup", parameters);
        }));
	}
	
	public static void DismissLastPopup () {
		AndroidJavaClass ajc = new AndroidJavaClass("com.fennefen.androidnative.Bridge");
  		ajc.CallStatic("DismissLastPopup");
	}
	
	public static void SendNotification(string title, string message, DateTime time)
	{
		string icon = "icon24";
		if(Screen.dpi > 200)
			icon = "icon36";
		if(Screen.dpi > 300)
			icon = "icon48";
		if(Screen.dpi > 450)
			icon = "icon72";
		if(Screen.dpi > 600)
		icon = "icon96";
		
		long delay = (long)(time.Subtract(DateTime.Now).TotalMilliseconds);

  		AndroidJavaClass ajc = new AndroidJavaClass("com.fennefen.androidnative.Bridge");
  		ajc.CallStatic("SendNotification", title, message, delay, icon);
	}
	
	public static void ShowToast ( string message) {
		AndroidJavaClass ajc = new AndroidJavaClass("com.fennefen.androidnative.Bridge");
		object[] parameters;
        parameters = new object[1];
        parameters[0] = message; 

		AndroidJavaClass jc1 = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = jc1.GetStatic<AndroidJavaObject>("currentActivity");
        currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
        ajc.CallStatic("ShowToast", parameters);
        }));
	}

	public static void TestSendMessage(string objName, string methodName, string paramText)
	{
  		AndroidJavaClass ajc = new AndroidJavaClass("com.fennefen.androidnative.Bridge");
  		ajc.CallStatic("TestUnityMessage", objName, methodName, paramText);
	}
	
	public static bool IsRotationLocked()
	{
  		AndroidJavaClass ajc = new AndroidJavaClass("com.fennefen.androidnative.Bridge");
  		bool boolTest = ajc.CallStatic<bool>("IsRotationLocked");
		return boolTest;
	}
	
	public static void SendMessageToHandler()
	{
  		AndroidJavaClass ajc = new AndroidJavaClass("com.fennefen.androidnative.Bridge");
  		ajc.CallStatic("SendMessageToHandler");
	}
}
