// Stands in for the Soomla SDK's namespaces, which MapButtons imports but takes nothing from; a namespace can only
// be imported when it holds a type, so each holds one small internal marker.
namespace Soomla
{
	internal static class SoomlaMarker
	{
	}
}

namespace Soomla.Store
{
	internal static class SoomlaStoreMarker
	{
	}
}

namespace Soomla.Profile
{
	internal static class SoomlaProfileMarker
	{
	}
}
