// Stands in for the AdColony Unity plugin (rewarded video, "V4VC"). A configured zone always has a video; a shown
// video is printed, plays for a second and then reports OnVideoFinished and OnV4VCResult (the zone's reward of one
// "credit"). The plugin's static calls run on a hidden instance on a kept object, which calls back on later frames.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AdColony : MonoBehaviour
{
	public delegate void VideoFinishedDelegate(bool ad_shown);

	public delegate void V4VCResultDelegate(bool success, string name, int amount);

	public static VideoFinishedDelegate OnVideoFinished;
	public static V4VCResultDelegate OnV4VCResult;

	const float videoSeconds = 1f;
	const string rewardName = "credit";
	const int rewardAmount = 1;

	static AdColony service;

	string appId;
	string[] zones = new string[0];
	string playingZone;
	bool resultPopup;
	float endAt;

	// The running service (it dies with the scene on a reset); with create, started when there is none.
	static AdColony Service(bool create)
	{
		if (service != null && service.gameObject == null)
			service = null;
		if (service == null && create)
		{
			var go = new GameObject("AdColony");
			DontDestroyOnLoad(go);
			service = go.AddComponent<AdColony>();
		}
		return service;
	}

	public static void Configure(string app_version, string app_id, params string[] zone_ids)
	{
		AdColony s = Service(true);
		string[] newZones = zone_ids ?? new string[0];
		if (s.appId == app_id && s.zones.SequenceEqual(newZones))
			return;
		s.appId = app_id;
		s.zones = newZones;
		Debug.Log("AdColony: configured " + app_id + " (" + app_version + ") for zones " + string.Join(", ", newZones));
	}

	// A video is ready in every configured zone while none is playing.
	public static bool IsV4VCAvailable(string zone_id)
	{
		AdColony s = Service(false);
		return s != null && s.appId != null && s.zones.Contains(zone_id) && s.playingZone == null;
	}

	// The offer popup before the video is taken as accepted.
	public static void OfferV4VC(bool popup_result, string zone_id)
	{
		if (IsV4VCAvailable(zone_id))
			Debug.Log("AdColony: offer of a video for " + rewardAmount + " " + rewardName + " accepted");
		ShowV4VC(popup_result, zone_id);
	}

	public static bool ShowV4VC(bool popup_result, string zone_id)
	{
		if (!IsV4VCAvailable(zone_id))
			return false;
		service.playingZone = zone_id;
		service.resultPopup = popup_result;
		service.endAt = Time.time + videoSeconds;
		Debug.Log("AdColony: playing a rewarded video in zone " + zone_id);
		return true;
	}

	// The video ends a second after it started, so on a later frame.
	void Update()
	{
		if (playingZone == null || Time.time < endAt)
			return;
		string zone = playingZone;
		playingZone = null;
		Debug.Log("AdColony: video in zone " + zone + " finished" + (resultPopup ? "; popup: you earned " + rewardAmount + " " + rewardName : ""));
		try
		{
			if (OnVideoFinished != null)
				OnVideoFinished(true);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
		try
		{
			if (OnV4VCResult != null)
				OnV4VCResult(true, rewardName, rewardAmount);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}
}
