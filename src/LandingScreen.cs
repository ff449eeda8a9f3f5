using UnityEngine;
#if UNITY_IPHONE
using U3DXT.iOS.Native;
using U3DXT.iOS.Native.UIKit;
#endif

public class LandingScreen : MonoBehaviour {
	bool isLoading = false;
	bool delayRequired = false;
	ScreenOrientation newOrientation;
	int thresh = 1950;
	
	void CalibrateScreen () {
		PlayerProfile.dpi = Screen.dpi;
		PlayerProfile.screenDim = (Mathf.Max(Screen.width, Screen.height)*1f)/Screen.dpi;
		switch(Application.platform){
		case RuntimePlatform.Android:
			PlayerProfile.dpi = Screen.dpi;
			PlayerProfile.screenDim = (Mathf.Max(Screen.width, Screen.height)*1f)/Screen.dpi;
			
			if(PlayerProfile.screenDim>6){
				PlayerProfile.ol = true;
				PlayerProfile.or = true;
				PlayerProfile.ou = false;
				PlayerProfile.od = false;
				Screen.autorotateToLandscapeLeft = true;
				Screen.autorotateToLandscapeRight = true;
				Screen.autorotateToPortrait = false;
				Screen.autorotateToPortraitUpsideDown = false;
				if(Screen.orientation != ScreenOrientation.LandscapeLeft && Screen.orientation != ScreenOrientation.LandscapeRight){
					newOrientation = ScreenOrientation.LandscapeLeft;
					delayRequired = true;
				} else {
					if(Mathf.Max(Screen.width, Screen.height)>=thresh){
						HalfRes(false);
					}
				}
			} else {
				PlayerProfile.ol = false;
				PlayerProfile.or = false;
				PlayerProfile.ou = true;
				PlayerProfile.od = true;
				Screen.autorotateToLandscapeLeft = false;
				Screen.autorotateToLandscapeRight = false;
				Screen.autorotateToPortrait = true;
				Screen.autorotateToPortraitUpsideDown = true;
				if(Screen.orientation != ScreenOrientation.Portrait && Screen.orientation != ScreenOrientation.PortraitUpsideDown){
					newOrientation = ScreenOrientation.Portrait;
					delayRequired = true;
				} else {
					if(Mathf.Max(Screen.width, Screen.height)>=thresh){
						HalfRes(false);
					}
				}
			}
			break;
		default:
			if(Mathf.Max(Screen.width, Screen.height)>=1600){
				delayRequired = true;
				Screen.SetResolution(Screen.width/2, Screen.height/2, true);
			}
			break;
		}
	}
	
	void Awake() {
		CalibrateScreen();
		if(!delayRequired){
			Application.LoadLevelAdditive("map");
		}
	}
	
	void HalfRes(bool orientationChange){
		int w = Screen.width;
		int h = Screen.height;
		
		if(orientationChange){
			Screen.SetResolution(h/2, w/2, true);
		} else {
			Screen.SetResolution(w/2, h/2, true);
		}
	}
	
	void LateUpdate() {
		if(!isLoading){
			if(delayRequired){
				if(Application.platform==RuntimePlatform.Android){
					int oldw = Screen.width;
					int oldh = Screen.height;
					if(Mathf.Max(Screen.width, Screen.height)>=thresh){
						HalfRes(true);
					}
					GameManager.SetOrientation(newOrientation);
				}
				isLoading = true;
				Application.LoadLevelAdditive("map");
			}
		}
	}
}
