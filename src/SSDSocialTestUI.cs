/*
 * Draws an on-screen test panel with Unity's immediate-mode GUI. Its buttons run the game's
 * Facebook features: disconnecting, saving and loading on the server, help requests, and
 * rebuilding or loading the face atlas. The panel appears only while Facebook is connected. It is
 * rebuilt on every GUI event, and one rectangle is moved down and across to lay out each row. The
 * fake-request methods build maps of friend Ids from the first friends in the list and pass them
 * straight to GameManager's success handlers, so the rest of the game runs without a server reply.
 * canRestore links the server-load callbacks to the Restore button.
 */
using System.Collections.Generic;
using UnityEngine;

public class SSDSocialTestUI : MonoBehaviour
{
	public string toEncrypt = "test";
	public string toDecrypt = string.Empty;
	public SocialPublishData m_requestData;
	public SocialPublishData m_publishData;

	void OnGUI()
	{
		// Each row of buttons is 50 pixels tall, and the y position grows by 60 after each row.
		Rect buttonRect = new Rect(10f,10f, Screen.width-100, 50f);

		if (SocialManager.Instance.IsConnected(SocialType.FACEBOOK))
		{
			// Every action also checks that GameManager.Instance exists, so a click does nothing
			// without it.
			if (GUI.Button(buttonRect, "Disconnect") && GameManager.Instance != null)
			{
				GameManager.Instance.SocialDisconnect(SocialType.FACEBOOK);
			}
			buttonRect.y += buttonRect.height + 10f;

			if (GUI.Button(buttonRect, "Save Data") && GameManager.Instance != null)
			{
				GameManager.Instance.SaveGameOnServer(true);
			}
			buttonRect.y += buttonRect.height + 10f;

			if (GUI.Button(buttonRect, "Load Data") && GameManager.Instance != null)
			{
				// The Restore button is hidden until LoadGameOnServerSuccess reports a new load; a
				// failed load leaves it hidden.
				canRestore = false;
				GameManager.Instance.LoadGameFromServer(SocialType.FACEBOOK, LoadGameOnServerSuccess, LoadGameOnServerFail, false);
			}

			if (canRestore)
			{
				buttonRect.y += buttonRect.height + 10f;
				if (GUI.Button(buttonRect, "Restore with Retrieved Data") && GameManager.Instance != null)
				{
					GameManager.Instance.RestoreGame();
					canRestore = false;
				}
			}
			buttonRect.y += buttonRect.height + 10f;

			buttonRect.x = 10f;
			// Rows of three buttons split the full width into thirds by integer division, and x
			// moves one third for each button.
			buttonRect.width = (Screen.width - 100) / 3;
			if (GUI.Button(buttonRect, "Send Request TO Friends") && GameManager.Instance != null)
			{
				GameManager.Instance.ShowHelpRequest(SocialType.FACEBOOK);
			}

			buttonRect.x += (Screen.width - 100) / 3;
			if (GUI.Button(buttonRect, "Get Validated Requests BY Friends") && GameManager.Instance != null)
			{
				GameManager.Instance.GetValidatedHelpRequests();
			}

			buttonRect.x += (Screen.width - 100) / 3;
			if (GUI.Button(buttonRect, "Delete Validated Requests") && GameManager.Instance != null)
			{
				GameManager.Instance.DeleteValidatedHelpRequests();
			}
			buttonRect.y += buttonRect.height + 10f;

			buttonRect.x = 10f;
			buttonRect.width = (Screen.width - 100) / 2;
			if (GUI.Button(buttonRect, "Get Request FROM Friends") && GameManager.Instance != null)
			{
				GameManager.Instance.GetHelpRequests();
			}

			buttonRect.x += (Screen.width - 100) / 2;
			if (GUI.Button(buttonRect, "Help Friends/Validate THEIR Requests") && GameManager.Instance != null)
			{
				GameManager.Instance.ValidateHelpRequests();
			}
			buttonRect.y += buttonRect.height + 10f;

			buttonRect.x = 10f;
			buttonRect.width = (Screen.width - 100) / 3;
			if (GUI.Button(buttonRect, "Fake 1 Validated Request") && GameManager.Instance != null)
			{
				FakeValidatedRequests(1);
			}

			buttonRect.x += (Screen.width - 100) / 3;
			if (GUI.Button(buttonRect, "Fake 2 Validated Request") && GameManager.Instance != null)
			{
				FakeValidatedRequests(2);
			}

			buttonRect.x += (Screen.width - 100) / 3;
			if (GUI.Button(buttonRect, "Fake 3 Validated Request") && GameManager.Instance != null)
			{
				FakeValidatedRequests(3);
			}
			buttonRect.y += buttonRect.height + 10f;

			buttonRect.x = 10f;
			buttonRect.width = (Screen.width - 100) / 3;
			if (GUI.Button(buttonRect, "Fake 1 Help Request") && GameManager.Instance != null)
			{
				FakeHelpRequests(1);
			}

			buttonRect.x += (Screen.width - 100) / 3;
			if (GUI.Button(buttonRect, "Fake 2 Help Request") && GameManager.Instance != null)
			{
				FakeHelpRequests(2);
			}

			buttonRect.x += (Screen.width - 100) / 3;
			if (GUI.Button(buttonRect, "Fake 3 Help Request") && GameManager.Instance != null)
			{
				FakeHelpRequests(3);
			}
			buttonRect.x -= (Screen.width - 100) / 3;
			buttonRect.y += buttonRect.height + 10f;

			buttonRect.width = Screen.width - 100;
			// Atlas actions need MapManager and its mapButtons to be present. The FaceAtlas
			// component is taken from the SocialManager's GameObject.
			if (GUI.Button(buttonRect, "Rebuild Atlas") && MapManager.Instance != null && MapManager.Instance.mapButtons != null)
			{
				Debug.Log("############ Rebuild Atlas");
				SocialManager.Instance.GetComponent<FaceAtlas>().RebuildAtlas();
			}
			buttonRect.y += buttonRect.height + 10f;

			buttonRect.width = Screen.width - 100;
			if (GUI.Button(buttonRect, "Load Atlas") && MapManager.Instance != null && MapManager.Instance.mapButtons != null)
			{
				Debug.Log("############ Load Atlas");
				// LoadAtlas is a coroutine, so it is started on this component and runs over
				// several frames.
				StartCoroutine(SocialManager.Instance.GetComponent<FaceAtlas>().LoadAtlas());
			}
			buttonRect.y += buttonRect.height + 10f;
		}
	}

	/// <summary>
	/// Maps the first num friends to the player's current progress and passes that map to
	/// GameManager as if the server had returned validated requests. With fewer friends than num,
	/// fewer entries are sent.
	/// </summary>
	public void FakeValidatedRequests(int num)
	{
		Debug.Log("Creating fake help from friends");
		Dictionary<string, SocialUserData> friends = SocialManager.Instance.GetFriends(SocialType.FACEBOOK);
		if (friends == null)
		{
			Debug.Log("Error! No friends found!");
			return;
		}

		Dictionary<string, string> IDs = new Dictionary<string, string>();
		int i = 0;
		foreach (KeyValuePair<string, SocialUserData> user in friends)
		{
			if (i >= num) break;

			// Uses the dictionary key here, not the user's Id field.
			IDs.Add(user.Key, PlayerProfile.progress.ToString());
			i++;
		}

		GameManager.Instance.GetValidatedHelpSuccess(IDs);
	}

	/// <summary>
	/// Same as FakeValidatedRequests, but it feeds GameManager's incoming help-request handler.
	/// Whatever the branch, each of the first num friends maps to the string "45".
	/// </summary>
	public void FakeHelpRequests(int num)
	{
		Dictionary<string, SocialUserData> friends = SocialManager.Instance.GetFriends(SocialType.FACEBOOK);
		if(friends == null)
		{
			return;
		}

		Dictionary<string, string> IDs = new Dictionary<string, string>();
		int i = 0;
		foreach (KeyValuePair<string, SocialUserData> user in friends)
		{
			if (i >= num) break;

			switch(i)
			{
			case 0:
				IDs.Add(user.Key, string.Empty + 45);
				break;
			case 1:
				IDs.Add(user.Key, string.Empty + 45);
				break;
			case 2:
				IDs.Add(user.Key, string.Empty + 45);
				break;
			default:
				IDs.Add(user.Key, string.Empty + 45);
				break;
			}
				
			i++;
		}

		GameManager.Instance.GetHelpRequestsSuccess(IDs);
	}

	/// <summary>
	/// Set by a successful server load and cleared when a new load starts or when Restore is
	/// clicked.
	/// </summary>
	bool canRestore = false;

	/// <summary>
	/// Called by GameManager after LoadGameFromServer succeeds; it logs the reply and turns on the
	/// Restore button.
	/// </summary>
	void LoadGameOnServerSuccess(string version, int level, int premiumCurrency)
	{
		Debug.Log("LoadGameOnServerSuccess version:" + version + " level:" + level + " premCur:" + premiumCurrency);
		canRestore = true;
	}

	void LoadGameOnServerFail(string error)
	{
		Debug.Log("LoadGameOnServerFail error:\n" + error);
	}
}
