// Stands in for the I2 Localization namespace, which Match3 imports but takes nothing from (the game's own
// Localization class does the work); a namespace can only be imported when it holds a type, so it holds a marker.
namespace I2.Loc
{
	internal static class I2LocMarker
	{
	}
}
