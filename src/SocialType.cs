/*
 * Selectable social services, with NONE and ALL on either side of the individual networks.
 */
using U3DXT.Native;
using U3DXT.iOS.Native;
using U3DXT.Android.Native;
using U3DXT.Facebook;
using U3DXT.iOS.Native.GameKit;
using U3DXT.Native.GooglePlus;
using U3DXT.iOS.Native.PostOffice;
using U3DXT.iOS.Native.Twitter;
using U3DXT.Native.PostOffice;

[System.Serializable]
public enum SocialType
{
	NONE,
	FACEBOOK,
	TWITTER,
	GAMECENTER,
	GOOGLEPLUS,
	ALL
}
