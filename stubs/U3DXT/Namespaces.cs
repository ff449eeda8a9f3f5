// Stands in for the U3DXT namespaces that the game's files import but take nothing from; a namespace can only be
// imported when it holds a type, so each holds one small internal marker.
namespace U3DXT
{
	internal static class U3DXTMarker
	{
	}
}

namespace U3DXT.Collections
{
	internal static class U3DXTCollectionsMarker
	{
	}
}

namespace U3DXT.IAP
{
	internal static class U3DXTIAPMarker
	{
	}
}

namespace U3DXT.UnityEx
{
	internal static class U3DXTUnityExMarker
	{
	}
}

namespace U3DXT.Native
{
	internal static class U3DXTNativeMarker
	{
	}
}

namespace U3DXT.Native.GooglePlus
{
	internal static class U3DXTGooglePlusMarker
	{
	}
}

namespace U3DXT.Native.PostOffice
{
	internal static class U3DXTNativePostOfficeMarker
	{
	}
}

namespace U3DXT.Android.Native
{
	internal static class U3DXTAndroidNativeMarker
	{
	}
}

namespace U3DXT.Facebook
{
	internal static class U3DXTFacebookMarker
	{
	}
}

namespace U3DXT.iOS.Native
{
	internal static class U3DXTiOSNativeMarker
	{
	}
}

namespace U3DXT.iOS.Native.GameKit
{
	internal static class U3DXTGameKitMarker
	{
	}
}

namespace U3DXT.iOS.Native.PostOffice
{
	internal static class U3DXTiOSPostOfficeMarker
	{
	}
}

namespace U3DXT.iOS.Native.SocialNetworking
{
	internal static class U3DXTSocialNetworkingMarker
	{
	}
}

namespace U3DXT.iOS.Native.Twitter
{
	internal static class U3DXTTwitterMarker
	{
	}
}
