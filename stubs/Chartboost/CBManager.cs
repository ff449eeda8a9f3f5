// Stands in for the Chartboost Unity plugin's CBManager: the events the plugin raises, and (hidden, on a kept object)
// the ad service itself. Nothing is fetched: an interstitial or More Apps page is "cached" at once and "shown"
// by printing it; the viewer closes it after a second or with the back key. Every event comes on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Chartboost
{
	public class CBManager : MonoBehaviour
	{
		public enum CBImpressionError
		{
			Internal = 0,
			ImpressionAlreadyVisible = 8
		}

		public static event Action<string, CBImpressionError> didFailToLoadInterstitialEvent;
		public static event Action<string> didDismissInterstitialEvent;
		public static event Action<string> didCloseInterstitialEvent;
		public static event Action<string> didClickInterstitialEvent;
		public static event Action<string> didCacheInterstitialEvent;
		public static event Action<string> didShowInterstitialEvent;
		public static event Action<CBImpressionError> didFailToLoadMoreAppsEvent;
		public static event Action didDismissMoreAppsEvent;
		public static event Action didCloseMoreAppsEvent;
		public static event Action didClickMoreAppsEvent;
		public static event Action didCacheMoreAppsEvent;
		public static event Action didShowMoreAppsEvent;

		// How long a shown ad stays on screen before the viewer closes it.
		const float viewSeconds = 1f;
		const string moreApps = "(More Apps)";

		static CBManager service;

		internal bool started;
		internal bool paused;
		readonly HashSet<string> cached = new HashSet<string>();
		// the location on screen (moreApps for the More Apps page), or null
		internal string visible;
		float closeAt;
		readonly NextFrameCallbacks pending = new NextFrameCallbacks();

		// The running service; with create, started when there is none (the service dies with the scene on a reset).
		internal static CBManager Service(bool create)
		{
			if (service != null && service.gameObject == null)
				service = null;
			if (service == null && create)
			{
				var go = new GameObject("ChartBoostManager");
				DontDestroyOnLoad(go);
				service = go.AddComponent<CBManager>();
			}
			return service;
		}

		void Later(Action action)
		{
			pending.Add(action);
		}

		internal void Stop()
		{
			started = false;
			cached.Clear();
			visible = null;
			pending.Clear();
		}

		internal bool IsCached(string location)
		{
			return cached.Contains(location);
		}

		internal void Cache(string location)
		{
			Later(() =>
			{
				if (!started)
				{
					if (location == moreApps)
						Raise(didFailToLoadMoreAppsEvent, CBImpressionError.Internal);
					else
						Raise(didFailToLoadInterstitialEvent, location, CBImpressionError.Internal);
					return;
				}
				cached.Add(location);
				Debug.Log("Chartboost: cached " + Describe(location));
				if (location == moreApps)
					Raise(didCacheMoreAppsEvent);
				else
					Raise(didCacheInterstitialEvent, location);
			});
		}

		internal void Show(string location)
		{
			Later(() =>
			{
				if (!started || visible != null)
				{
					CBImpressionError error = started ? CBImpressionError.ImpressionAlreadyVisible : CBImpressionError.Internal;
					if (location == moreApps)
						Raise(didFailToLoadMoreAppsEvent, error);
					else
						Raise(didFailToLoadInterstitialEvent, location, error);
					return;
				}
				cached.Remove(location);
				visible = location;
				closeAt = Time.time + viewSeconds;
				Debug.Log("Chartboost: showing " + Describe(location));
				if (location == moreApps)
					Raise(didShowMoreAppsEvent);
				else
					Raise(didShowInterstitialEvent, location);
			});
		}

		// The viewer closes what is on screen: closed, then dismissed, on a later frame.
		internal void Close()
		{
			string location = visible;
			if (location == null)
				return;
			visible = null;
			Later(() =>
			{
				Debug.Log("Chartboost: closed " + Describe(location));
				if (location == moreApps)
				{
					Raise(didCloseMoreAppsEvent);
					Raise(didDismissMoreAppsEvent);
				}
				else
				{
					Raise(didCloseInterstitialEvent, location);
					Raise(didDismissInterstitialEvent, location);
				}
			});
		}

		internal static string MoreAppsLocation
		{
			get { return moreApps; }
		}

		static string Describe(string location)
		{
			return location == moreApps ? "the More Apps page" : "an interstitial at " + location;
		}

		void Update()
		{
			if (visible != null && !paused && Time.time >= closeAt)
				Close();
			pending.RunDue();
		}

		static void Raise(Action e)
		{
			if (e != null)
				e();
		}

		static void Raise<T>(Action<T> e, T arg)
		{
			if (e != null)
				e(arg);
		}

		static void Raise(Action<string, CBImpressionError> e, string location, CBImpressionError error)
		{
			if (e != null)
				e(location, error);
		}
	}
}
