using UnityEngine;
using Xunit;

// The outside services as the game reaches them: the Facebook sign-in, the store, the native dialogs, the
// interstitial ads and the rewarded videos.
public class ServicesSdkTests
{
	// Receives a native dialog's answer, as a game script named in the dialog does.
	class Asker : MonoBehaviour
	{
		public string answer = "";

		public void Yes()
		{
			answer += "yes";
		}

		public void No()
		{
			answer += "no";
		}
	}

	static void Seconds(float s)
	{
		FrameDriver.RunSeconds(s);
	}

	// The persistent managers as the first scene holds them: the game, the social manager with its Facebook
	// item, and the store.
	static void Managers()
	{
		new GameObject("GameManager", typeof(GameManager));
		GameObject social = new GameObject("SocialManager", typeof(SocialManager));
		new GameObject("Facebook", typeof(SocialFacebook)).transform.parent = social.transform;
		new GameObject("IAPManager", typeof(IAPManager));
	}

	// The map screen's script on a fresh launch, with what its Awake reads (the music and its button). It is
	// disabled so that only Awake runs: Start and Update drive the map's panels, which these paths skip.
	static MapButtons Map()
	{
		PlayerProfile.hasBeenLoaded = false;
		// this run has had its one unsupported-device detour to LandingScene (MapButtons.CheckBadDevices)
		typeof(MapButtons).GetField("isBadDevice", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, true);
		Scenes.Camera();
		MapButtons map = new GameObject("Map", typeof(AudioSource), typeof(MapButtons)).GetComponent<MapButtons>();
		map.enabled = false;
		map.music = map.audio;
		map.pause_Music = Scenes.Quad("Music").renderer;
		Scenes.Quad("MusicOn").transform.parent = map.pause_Music.transform;
		return map;
	}

	[Fact]
	public void SocialManagerSignsInThroughFacebookAndSignsOut()
	{
		Scenes.Load(Managers);
		SocialManager social = SocialManager.Instance;
		social.Connect(SocialType.FACEBOOK);
		Seconds(0.1f);
		Assert.True(social.IsConnected(SocialType.FACEBOOK));
		Assert.Equal("100000000000001", social.GetUserID(SocialType.FACEBOOK));
		Assert.Equal("Alex Sample", social.GetUserData(SocialType.FACEBOOK).PlayerName);
		social.Disconnect(SocialType.FACEBOOK);
		Assert.False(social.IsConnected(SocialType.FACEBOOK));
		Assert.Equal("", social.GetUserID(SocialType.FACEBOOK));
		Assert.Equal("", social.GetUserData(SocialType.FACEBOOK).PlayerName);
	}

	[Fact]
	public void ShopPurchaseFailsUnpaidAndAddsTheBundleWhenPaid()
	{
		MapButtons map = null;
		Scenes.Load(() =>
		{
			Managers();
			map = Map();
			map.default_PremiumCurrencyText = new GameObject("Coins", typeof(TextMesh)).GetComponent<TextMesh>();
			map.currency_Title = new GameObject("ShopTitle", typeof(BitmapText)).GetComponent<BitmapText>();
		});
		int coins = PlayerProfile.premiumCurrency;
		// the shop's button handler: PerformIAP("Bundle") → GameManager.PurchaseBundle → the store → the result
		map.gameObject.SendMessage("PerformIAP", "Bundle");
		Seconds(0.1f);
		Assert.Equal("Purchase failed / Could not connect to the store. Please try again later. [OK]", AndroidBridge.OpenDialog);
		Assert.Equal(coins, PlayerProfile.premiumCurrency);
		IAPManager.paidInTests = true;
		try
		{
			map.gameObject.SendMessage("PerformIAP", "Bundle");
			Seconds(0.1f);
		}
		finally
		{
			IAPManager.paidInTests = false;
		}
		Assert.StartsWith("Purchase complete! / ", AndroidBridge.OpenDialog);
		Assert.Equal(coins + 50, PlayerProfile.premiumCurrency);
	}

	[Fact]
	public void YesNoPopupAnsweredYesCallsTheYesCallback()
	{
		Asker asker = null;
		Scenes.Load(() =>
		{
			Managers();
			asker = new GameObject("Asker", typeof(Asker)).GetComponent<Asker>();
		});
		GameManager.Instance.ShowYesNoPopup("Question", "Go on?", "Yes", "No", asker.Yes, asker.No);
		Assert.Equal("Question / Go on? [Yes] [No]", AndroidBridge.OpenDialog);
		Assert.True(FrameDriver.Answer("Yes"));
		Assert.Equal("yes", asker.answer);
	}

	[Fact]
	public void ChartboostInterstitialGivesTheGuiBackWhenItCloses()
	{
		Scenes.Load(() => new GameObject("Chartboost", typeof(ChartboostAdManager)));
		Seconds(0.1f);
		ChartboostAdManager.Instance.ShowInterstitial();
		Assert.False(GUI.enabled);
		Seconds(0.1f);
		Assert.True(ChartboostAdManager.Instance.IsImpressionVisible());
		Assert.False(GUI.enabled);
		Seconds(1.1f);
		Assert.False(ChartboostAdManager.Instance.IsImpressionVisible());
		Assert.True(GUI.enabled);
		// asked for while the SDK is down: it starts again and shows the ad once cached
		Chartboost.CBBinding.destroy();
		ChartboostAdManager.Instance.ShowInterstitial();
		Seconds(0.2f);
		Assert.True(ChartboostAdManager.Instance.IsImpressionVisible());
		Seconds(1.5f);
		Assert.False(ChartboostAdManager.Instance.IsImpressionVisible());
		Assert.True(GUI.enabled);
	}

	[Fact]
	public void RewardedVideoResultReachesTheMap()
	{
		MapButtons map = null;
		Scenes.Load(() =>
		{
			map = Map();
			map.watchVideos = new GameObject("WatchVideos");
			map.darkenBackground = Scenes.Quad("Darken", typeof(VertexColorFade)).GetComponent<VertexColorFade>();
			map.searching1 = new GameObject("Searching1", typeof(BouncePopAnimationLossy));
			map.searching1_a = Spot("SpotA");
			map.searching1_b = Spot("SpotB");
			map.searching1_c = Spot("SpotC");
			map.searching1_title = new GameObject("SearchTitle", typeof(BitmapText)).GetComponent<BitmapText>();
			map.searching1_desc = new GameObject("SearchText", typeof(TextMesh)).GetComponent<TextMesh>();
		});
		int watched = PlayerProfile.nVideosTotal;
		map.PlayV4VCAd(map.adcolonyZoneID, false, false);
		Seconds(1.1f);
		Assert.Equal(watched + 1, PlayerProfile.nVideosTotal);
		Assert.Equal(MapButtons.GameState.Searching1, map.GetState());
	}

	// A spot button of the search panel: a quad under the element that places it.
	static Renderer Spot(string name)
	{
		GameObject spot = Scenes.Quad(name);
		spot.transform.parent = new GameObject(name + "Place", typeof(UIElement)).transform;
		return spot.renderer;
	}
}
