// Stands in for the Chartboost Unity plugin's CBBinding: the calls into the ad service (CBManager.cs), whose
// answers come as CBManager's events on a later frame. A null location is Chartboost's "Default".
namespace Chartboost
{
	public static class CBBinding
	{
		static string At(string location)
		{
			return string.IsNullOrEmpty(location) ? "Default" : location;
		}

		public static void init(string appId, string appSignature)
		{
			CBManager service = CBManager.Service(true);
			if (!service.started)
				UnityEngine.Debug.Log("Chartboost: started for app " + appId);
			service.started = true;
		}

		public static bool checkInitialized()
		{
			CBManager service = CBManager.Service(false);
			return service != null && service.started;
		}

		public static void destroy()
		{
			CBManager service = CBManager.Service(false);
			if (service != null)
				service.Stop();
		}

		public static void pause(bool paused)
		{
			CBManager service = CBManager.Service(false);
			if (service != null)
				service.paused = paused;
		}

		public static bool isImpressionVisible()
		{
			CBManager service = CBManager.Service(false);
			return service != null && service.visible != null;
		}

		// The back key closes the ad on screen; true when there was one.
		public static bool onBackPressed()
		{
			if (!isImpressionVisible())
				return false;
			CBManager.Service(false).Close();
			return true;
		}

		public static void cacheInterstitial(string location)
		{
			CBManager.Service(true).Cache(At(location));
		}

		public static bool hasCachedInterstitial(string location)
		{
			CBManager service = CBManager.Service(false);
			return service != null && service.IsCached(At(location));
		}

		public static void showInterstitial(string location)
		{
			CBManager.Service(true).Show(At(location));
		}

		public static void cacheMoreApps()
		{
			CBManager.Service(true).Cache(CBManager.MoreAppsLocation);
		}

		public static bool hasCachedMoreApps()
		{
			CBManager service = CBManager.Service(false);
			return service != null && service.IsCached(CBManager.MoreAppsLocation);
		}

		public static void showMoreApps()
		{
			CBManager.Service(true).Show(CBManager.MoreAppsLocation);
		}
	}
}
