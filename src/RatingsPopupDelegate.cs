/*
 * Handles the two buttons of an iOS ratings alert through PlayerProfile and PlayerPrefs. Button 0
 * ("Later") moves ratingsNextLevel one step through a fixed cycle, adds 4 and saves it. Button 1
 * opens the App Store reviews page, moves the same cycle without the 4, then sets and saves
 * ratingsHasRated. Cancel only writes a log line.
 */
using UnityEngine;
using U3DXT.iOS.Native;
using U3DXT.iOS.Native.UIKit;

public class RatingsPopupDelegate : UIAlertViewDelegate
{
	/// <summary>
	/// Inserted as the id query parameter of the review URL opened by button 1.
	/// </summary>
	private string appID = "YOUR_APP_STORE_ID";

	public RatingsPopupDelegate(): base()
	{
	
	}

    public override void Cancel(UIAlertView alertView)
    {
        Debug.Log("Clicked on Cancel Button");
    }
 
    public override void DidDismissWithButtonIndex(UIAlertView alertView, int buttonIndex)
    {
        switch ((int)buttonIndex)
        {
        case 0:        
            // Later
			switch(PlayerProfile.ratingsNextLevel) {
				case 9:
					PlayerProfile.ratingsNextLevel = 32;
					break;
				case 32:
					PlayerProfile.ratingsNextLevel = 53;
					break;
				case 53:
					PlayerProfile.ratingsNextLevel = 9;
					break;
			}
			// Example: 9 becomes 32 in the switch, then 36 here, and 36 is what gets saved.
			PlayerProfile.ratingsNextLevel += 4;
			// Save
			PlayerPrefs.SetInt("ratingsNextLevel",PlayerProfile.ratingsNextLevel);
			Debug.Log ("Clicked on Later. Next level: " + PlayerProfile.ratingsNextLevel);
            break;
        // Only ratingsHasRated is written to PlayerPrefs in this branch.
        case 1:  
            // Rate
			Application.OpenURL("itms-apps://itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?id=" + appID + "&onlyLatestVersion=true&pageNumber=0&sortOrdering=1&type=Purple+Software");
			// Increment the next level as well, just in case.
			switch(PlayerProfile.ratingsNextLevel) {
				case 9:
					PlayerProfile.ratingsNextLevel = 32;
					break;
				case 32:
					PlayerProfile.ratingsNextLevel = 53;
					break;
				case 53:
					PlayerProfile.ratingsNextLevel = 9;
					break;
			}
			// We don't want it again
			PlayerProfile.ratingsHasRated = 1;
			// Save
			PlayerPrefs.SetInt("ratingsHasRated",PlayerProfile.ratingsHasRated);
			Debug.Log ("Clicked on Yes.");
            break;
        }
    }
}
