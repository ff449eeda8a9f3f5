// Stands in for U3DXT's UIKit binding (iOS alert views). Only the iOS build showed these; on Android the game's
// dialogs go through the Android bridge, so nothing here is shown: an alert view is a plain object and its
// delegate's methods do nothing unless a subclass overrides them.
namespace U3DXT.iOS.Native.UIKit
{
	public class UIAlertView
	{
	}

	public class UIAlertViewDelegate
	{
		public UIAlertViewDelegate()
		{
		}

		public virtual void Cancel(UIAlertView alertView)
		{
		}

		public virtual void DidDismissWithButtonIndex(UIAlertView alertView, int buttonIndex)
		{
		}
	}
}
