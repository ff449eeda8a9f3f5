using UnityEngine;
using System;
using U3DXT.iOS.Native;
using U3DXT.iOS.Native.UIKit;
// A Delegate class used to receive callbacks from UIAlertView.
// The iPhone SDK uses the Objective-C Delegate pattern,
// designed to be used with Interface Builder (a.k.a. Nibs).
// This class is generic and can be applied to many cases,
// you will usually have to adapt its behaviour to your needs.
public class LegalAlertDelegate : UIAlertViewDelegate
{
	public override void Cancel(UIAlertView alertView)
	{
		Debug.Log("Clicked on Cancel Button");
	}
	
	// This will be called when either buttons are clicked.
	public override void DidDismissWithButtonIndex(UIAlertView alertView, int buttonIndex)
	{
		switch (buttonIndex)
		{
		case 0:
			break;
		case 1:
			break;
		}
	}
}
