/*
 * Draws two full-width IMGUI buttons for driving analytics by hand. One logs the device ID, the
 * other sends an event named eventName carrying eventString and eventInt.
 */
using System.Collections.Generic;
using UnityEngine;

public class BAGUI : MonoBehaviour
{
	public int eventInt = 0;
	public string mixpanelAppToken = string.Empty;
	public string appName = string.Empty;
	public string eventName = string.Empty;
	public string eventString = string.Empty;
	public List<MirerelAnalyticsEvent> analyticsEvent = new List<MirerelAnalyticsEvent>();
	
	void OnGUI()
	{		
		Rect guiRect = new Rect(10,10,Screen.width-20,50);
		if (GUI.Button(guiRect, "GetOpenUDID"))
		{
			Debug.Log(MirerelAnalytics.Instance.GetOpenUDID());
		}
		
		// The second button sits 60 px lower, leaving 10 px between the 50 px buttons.
		guiRect.y = guiRect.y + 60;
		if (GUI.Button(guiRect, "SendEvent " + eventName))
		{
			//Create Event
			MirerelAnalyticsEvent baEvent = MirerelAnalytics.Instance.CreateEvent(eventName);
			
			//Add properties
			baEvent.addProperty("eventString", eventString);
			// Property names go through Dictionary.Add, so each name can be added only once per
			// event.
			baEvent.addProperty("eventInt", eventInt);
			
			//Send event
			MirerelAnalytics.Instance.SendEvent(baEvent);
			
		}
	}
}
