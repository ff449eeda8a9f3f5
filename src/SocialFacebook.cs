/*
 * Connects the shared SocialItem flow to the Facebook SDK. Each request method issues an
 * asynchronous FB call, and its callback parses the reply (mostly JSON via MiniJSON). The callback
 * reports through the base class's success or fail helpers, which invoke the callbacks stored by
 * the base class's public entry points. Initialize must run first, since FB.Init hands control to
 * the base OnInitComplete. Profile, avatar and friends replies stamp the refresh time and persist
 * through SocialManager.ToXML. A friends reply that adds new app-using friends starts the
 * GetFriendsPictures coroutine, which downloads their pictures one at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook;
using System;

public class SocialFacebook : SocialItem
{
	/// <summary>
	/// Comma-separated permission list, passed unchanged to FB.Login by Connect.
	/// </summary>
	public string m_loginOptions = "email,picture,publish_actions";
	
    /// <summary>
    /// Instantiates a new SocialFacebook object.
    /// </summary>
    public SocialFacebook()
    {
		
    }
	
	#region Initialize
    /// <summary>
    /// Initialize the provider, loads user data from 
    /// cache if its still valid.  Otherwise goes and
    /// refreshes from Facebook.
    /// </summary>
	public override void Initialize(System.Action<SocialType> success)
	{
		// Stores the success callback in the base class before FB.Init, so OnInitComplete can hand
		// it to Connect once the SDK is ready and a session already exists.
		base.Initialize(success);
		
		Debug.Log("SocialFacebook Init");
		FB.Init(OnInitComplete, OnHideUnity);
	}
 	
    private void OnHideUnity(bool isGameShown)
	{
		SocialManager.Instance.Log("Is game showing? " + isGameShown);
	}
	#endregion
	
	#region Connect / Disconnect
	/// <summary>
    /// Connect with facebook.
    /// </summary>
    public override void Connect()
    {
		// Cleared first, so the flag stays false until ConnectSuccess sets it true or ConnectFail
		// leaves it false.
		m_connected = false;
		
		SocialManager.Instance.Log("SocialFacebook Connect");
		// With an existing session no login dialog opens: ConnectSuccess runs at once and requests
		// the profile and avatar.
		if(IsConnected())
		{
			Debug.Log("SocialFacebook already connected ID "+FB.UserId);
			
			// Already logged in, to get credentials and pictures
			ConnectSuccess();
		}
		else
		{
			FB.Login(m_loginOptions, this.LoginCallback);
		}
    }
	
	/// <summary>
	/// Depends only on the SDK session, unlike the base version, which also requires m_connected
	/// and loaded user data.
	/// </summary>
	public override bool IsConnected()
	{
		if(FB.IsLoggedIn)
			return true;
		
		return false;
	}
	
	/// <summary>
	/// Runs the callback at once without checking anything.
	/// </summary>
	public virtual void CheckConnected(Action callback = null)
	{
		if(callback != null)
		{
			callback();
		}
	}

	/// <summary>
    /// Returns the facebook user id.
    /// </summary>
    /// <returns>The user's id.</returns>        
    public override string GetUserID()
    {
        // Prefers the stored id and falls back to the SDK's id when no user data exists or its id
        // is empty.
        if (m_userData!=null && m_userData.Id != string.Empty)
        {
			return m_userData.Id;
        }
		return FB.UserId;
    }
	
	private void LoginCallback(FBResult result)
	{
		// An SDK error and a dialog closed without logging in both end in ConnectFail, with
		// different messages.
		if (result.Error != null)
		{
			ConnectFail("Error Response:\n" + result.Error);
			return;
		}

		if(FB.IsLoggedIn == false)
		{
			ConnectFail("Login cancelled by Player");
			return;
		}

		SocialManager.Instance.Log("SocialFacebook ID "+FB.UserId);
		// Records the id now; GetCredentialsCallback may overwrite it later from the /me reply.
		m_userData.Id = FB.UserId;
		
		SocialManager.Instance.Log(result.Text);
		
		ConnectSuccess();
	}
	
	public override void GetCredentials()
	{
		SocialManager.Instance.Log("SocialFacebook Credentials");
		FB.API("/me?type=large",Facebook.HttpMethod.GET, this.GetCredentialsCallback);
	}
	
	private void GetCredentialsCallback(FBResult result)
	{
		SocialManager.Instance.Log("SocialFacebook GetCredentialsCallback");
		SocialManager.Instance.Log(result.Text);
		// On error nothing is changed and no refresh time is stamped, so the stored profile stays
		// as it was.
		if(result.Error != null)
		{
		}
		else
		{
			Dictionary<string, object> data = Facebook.MiniJSON.Json.Deserialize(result.Text) as Dictionary<string, object>;
			object val;
			// Only keys present in the reply overwrite fields; absent keys leave the earlier
			// values in place.
			if(data.TryGetValue("id", out val))
			{
				m_userData.Id = (string)val;
			}
			if(data.TryGetValue("name", out val))
			{
				m_userData.PlayerName = (string)val;
			}
			if(data.TryGetValue("first_name", out val))
			{
				m_userData.FirstName = (string)val;
			}
			if(data.TryGetValue("last_name", out val))
			{
				m_userData.LastName = (string)val;
			}
			if(data.TryGetValue("username", out val))
			{
				m_userData.UserName = (string)val;
			}
			if(data.TryGetValue("email", out val))
			{
				m_userData.Email = (string)val;
			}
			if(data.TryGetValue("link", out val))
			{
				m_userData.Link = (string)val;
			}

			// OnInitComplete compares this time against DataRefreshTimer when data was loaded from
			// XML, to decide whether to fetch again.
			SetLastRefresh(System.DateTime.Now);
			SocialManager.Instance.ToXML();
		}
	}
	
	public override void GetAvatar()
	{
		SocialManager.Instance.Log("SocialFacebook GetAvatar");

		var paramsDict = new Dictionary<string, string>();
		// Asks for a 75 by 75 image; the SDK delivers it as result.Texture.
		paramsDict.Add("width", "75");
		paramsDict.Add("height", "75");
	    
	    FB.API("me/picture", Facebook.HttpMethod.GET, this.GetAvatarCallback, paramsDict);
	}
	
	private void GetAvatarCallback(FBResult result)
	{
		SocialManager.Instance.Log("SocialFacebook GetAvatarCallback");
		// A missing texture is handled like an error, so the previous picture and refresh time
		// remain.
		if (result.Error != null || result.Texture == null)
		{
			SocialManager.Instance.Log("SocialFacebook GetAvatarCallback Error Response:\n" + result.Error);
			return;
		}
		SocialManager.Instance.Log("SocialFacebook GetAvatarCallback name : "+result.Texture.name+" format : "+result.Texture.format);
		m_userData.Picture = result.Texture;
		// Clamp keeps edge pixels from wrapping around when the picture is sampled at its borders.
		m_userData.Picture.wrapMode = TextureWrapMode.Clamp;
		SetLastRefresh(System.DateTime.Now);
		SocialManager.Instance.ToXML();
	}

	#endregion

	#region Publish On Wall
	/// <summary>
  	/// See Facebooks documentation for details.
   	/// https://developers.facebook.com/docs/reference/dialogs/feed/
   	/// </summary>
	public override void PublishOnWall(SocialPublishData data)
	{
		// Maps the SocialPublishData fields onto the feed dialog; the action name and link are
		// empty and no extra properties are sent.
		FB.Feed(
	            link: data.m_link,
	            linkName: data.m_linkName,
	            linkCaption: data.m_linkCaption,
	            linkDescription: data.m_linkDescription,
	            picture: data.m_imgURL,
	            actionName: string.Empty,
	            actionLink: string.Empty,
	            reference: data.m_reference,
	            properties: null,
	            callback: this.PublishOnWallCallback);
	}

    /// <summary>
    /// Callback this method when complete.
    /// </summary>
	private void PublishOnWallCallback(FBResult result)
	{
		SocialManager.Instance.Log("SocialFacebook PublishOnWallCallback");
		SocialManager.Instance.Log(result.Text);
		if (result.Error != null)
        {
            PublishFail("SocialFacebook PublishOnWallCallback Error Response:\n" + result.Error);
            return;
        }
		Dictionary<string, object> resultDict = Facebook.MiniJSON.Json.Deserialize(result.Text) as Dictionary<string, object>;
		bool cancelled = false;
		object oCancelled;
		// A reply without a cancelled key counts as a completed post. A user cancel still goes to
		// PublishSuccess with true rather than to PublishFail.
		if(resultDict.TryGetValue("cancelled", out oCancelled))
		{
			cancelled = (bool)oCancelled;
		}
		
		PublishSuccess(cancelled);
	}
	#endregion
	
	#region Send Request
	public override void SendRequest(SocialPublishData data)
	{
		SocialManager.Instance.Log("SocialFacebook SendRequest FB.AppRequest(message:"+data.m_linkDescription+", title:"+data.m_linkCaption+", data:"+data.m_linkName);
		// Reuses SocialPublishData: the description becomes the message, the caption the title,
		// and the link name the data payload.
		FB.AppRequest(
            			message: data.m_linkDescription,
            			filters: string.Empty, // "app_users" or "app_non_users" or empty
            			excludeIds: null,
            			maxRecipients: null,
            			data: data.m_linkName, // this feild also allows you send misc. data to the server.
            			title: data.m_linkCaption, // Title of your choice
            			callback: this.RequestCallback);
	}
	
	private void RequestCallback(FBResult result)
	{
		SocialManager.Instance.Log("SocialFacebook RequestCallback");
		SocialManager.Instance.Log(result.Text);
		if (result.Error != null)
		{
			RequestFail("SocialFacebook RequestCallback Error Response:\n" + result.Error);
			return;
		}
		
		// Error for result.Text
		// {"cancelled":true}{"error_code":"4201","error_message":"User canceled the Dialog flow"}
		
		Dictionary<string, object> resultDict = Facebook.MiniJSON.Json.Deserialize(result.Text) as Dictionary<string, object>;
		List<string> recipients = null;
		object oCancelled;
		
		bool cancelled = false;
		// Unlike publishing, a cancelled:true reply here goes to RequestFail and stops.
		if(resultDict.TryGetValue("cancelled", out oCancelled))
		{
			cancelled = (bool)oCancelled;
			if(cancelled){
				RequestFail("SocialFacebook RequestCallback No connexion");
				return;
			}
		}
		if(cancelled == false)
		{
			object oError_code;
			int error_code = 0;
			// An error_code of "4201" is converted to 4201 and treated as a cancel, ending in
			// RequestSuccess(true, null).
			if(resultDict.TryGetValue("error_code", out oError_code))
			{
				error_code = Convert.ToInt32((string)oError_code);
				if(error_code == 4201)
					cancelled = true;
			}
			
			object oTo;
			// Recipients are collected only when not cancelled and a to list is present; otherwise
			// they stay null.
			if( cancelled==false && resultDict.TryGetValue("to", out oTo))
			{
				recipients = new List<string>();
				List<object> listTo = (List<object>)oTo;
				foreach(object oItem in listTo)
				{
					string fbId = (string)oItem;
					recipients.Add(fbId);
				}
			}
		}
		
		RequestSuccess(cancelled, recipients);
	}
	#endregion
	
	#region GetFriends
	public override void GetFriendsRequest()
	{
		SocialManager.Instance.Log("SocialFacebook GetFriendsRequest");
		
		var paramsDict = new Dictionary<string, string>();
		// The installed field is requested so the callback can keep only friends who use the app.
		paramsDict.Add("fields", "id, name, first_name, last_name, picture, installed");
	    
	    FB.API("/me/friends?type=large", Facebook.HttpMethod.GET, this.GetFriendsRequestCallback, paramsDict);
	}
	
	private void GetFriendsRequestCallback(FBResult result)
	{
		Debug.Log("SocialFacebook GetFriendsRequestCallback");
		Debug.Log(result.Text);
		if(result.Error != null)
		{
			GetFriendsRequestFail("SocialFacebook GetFriendsRequestCallback Error Response:\n" + result.Error);
			return;
		}
		
		// Set when at least one kept friend's id was not in FriendsData before this reply.
		bool hasNew = false;
		
		foreach(KeyValuePair<string, SocialUserData> kvp in FriendsData)
		{
			Debug.Log("EXISTING FRIEND ID "+kvp.Key);
		}
		Dictionary<string, object> data = Facebook.MiniJSON.Json.Deserialize(result.Text) as Dictionary<string, object>;
		object oData;
		
		if(data.TryGetValue("data", out oData))
		{
			List<object> listData = (List<object>)oData;
			foreach(object friendData in listData)
			{
				// A fresh object for each entry, so fields missing from the reply keep
				// SocialUserData's defaults.
				SocialUserData friend = new SocialUserData();
				bool isInstalled = false;
				
				Dictionary<string, object> dictFriendData = (Dictionary<string, object>)friendData;
				object oId;
				if(dictFriendData.TryGetValue("id", out oId))
				{
					friend.Id = (string)oId;
				}
				object oName;
				if(dictFriendData.TryGetValue("name", out oName))
				{
					friend.PlayerName = (string)oName;
				}
				object oFirstName;
				if(dictFriendData.TryGetValue("first_name", out oFirstName))
				{
					friend.FirstName = (string)oFirstName;
				}
				object oLastName;
				if(dictFriendData.TryGetValue("last_name", out oLastName))
				{
					friend.LastName = (string)oLastName;
				}
				object oPicture;
				// The picture URL sits two levels down, under picture.data.url.
				if(dictFriendData.TryGetValue("picture", out oPicture))
				{
					Dictionary<string, object> dictPicture = (Dictionary<string, object>)oPicture;
					object oPictureData;
					if(dictPicture.TryGetValue("data", out oPictureData))
					{
						Dictionary<string, object> dictPictureData = (Dictionary<string, object>)oPictureData;
						object oPictureUrl;
						if(dictPictureData.TryGetValue("url", out oPictureUrl))
						{
							friend.PictureURL = (string)oPictureUrl;
						}
					}
				}
				object oInstalled;
				if(dictFriendData.TryGetValue("installed", out oInstalled))
				{
					isInstalled = (bool)oInstalled;
				}
				Debug.Log("friend "+FriendsData.Count+" : "+friend.GetInfoString()+" Installed ? "+isInstalled);
				// Keeps an entry only when installed is true and the id is not the empty string;
				// other entries never reach FriendsData.
				if(friend.Id != string.Empty && (isInstalled)) // Filter app-user
				{
					
					// IsNew is set on the incoming object before AddFriend stores it or merges it
					// via Update. GetFriendsPictures downloads only friends flagged new.
					if(FriendsData.ContainsKey(friend.Id)==false)
					{
						Debug.Log("NEW FRIEND ID "+friend.Id);
						hasNew = true;
						friend.IsNew = true;
					}
					else
					{
						friend.IsNew = false;
					}
					
					AddFriend(friend);
				}
			}
			
			// The refresh time is stamped and the data saved even when no friend was kept.
			SetLastRefresh(System.DateTime.Now);
			SocialManager.Instance.ToXML();
			if(hasNew)
			{
				Debug.Log("SocialFacebook HAS NEW FRIENDS");
				// Pictures download in a coroutine, so GetFriendsRequestSuccess below runs before
				// they finish; the dlComplete callback marks their end.
				StartCoroutine(GetFriendsPictures(true));
			}
			GetFriendsRequestSuccess(false);
		}
		else
		{
			// A reply without a data key still reports success and changes nothing.
			GetFriendsRequestSuccess(false);
		}
	}

	/// <summary>
    /// Should  be implemented by subclasses.  Each subclass
    /// will implement this function to retrieve the users 
    /// friends from their respective rest service.
    /// </summary>
	public override IEnumerator GetFriendsPictures(bool fromRequest = false)
	{
		foreach(KeyValuePair<string , SocialUserData> userData in FriendsData)
		{
			Debug.Log("GetFriendsPictures new friend");
			if(userData.Value == null)
			{
				Debug.Log("SocialFacebook::GetFriendsPicture error userData.Value null!");
			}
			if(userData.Value.Picture != null)
			{
				Debug.Log("SocialFacebook::GetFriendsPicture userData.Value.Picture NOT null!");
			}
			// Friends already known are skipped; only those flagged new by
			// GetFriendsRequestCallback are downloaded.
			if(!userData.Value.IsNew)
			{
				Debug.Log("SocialFacebook::GetFriendsPicture userData already exist "+userData.Value.Id);
				continue;
			}
			// Builds the Graph picture URL for a 75 by 75 image, authenticated with the current
			// access token.
			string picUrl = "https://graph.facebook.com/" + userData.Value.Id + "/picture?width=75&height=75";
			picUrl += "&access_token=" + FB.AccessToken;
			SocialManager.Instance.Log("GetFriendsPictures URL for user "+userData.Value.Id);
			WWW www = new WWW(picUrl);
			
			// Suspends the coroutine until this download finishes, so pictures arrive one after
			// another over several frames.
			yield return www;
			SocialManager.Instance.Log("GetFriendsPictures after yield");
			
			// An exception here is logged by the catch, and the finally always disposes the
			// request, so the loop goes on to the next friend.
			try
			{
				// A failed download clears that friend's picture.
				if(www.error != null)
				{
					Debug.Log("GetFriendsPictures error "+www.error);
					userData.Value.Picture = null;
				}
				else
				{
				Debug.Log(("GetFriendsPictures set picture "+www.texture.name+" format : "+www.texture.format+" Size  W:"+www.texture.width+" H:"+www.texture.height));
				// http://forum.unity3d.com/threads/save-and-load-a-texture-in-an-optimized-way-fast.254998/#post-1712598
				// http://forum.unity3d.com/threads/loading-texture-from-www-no-mips.104653/
				// Convert il en PNG sinon no mips pour certaine textures
				if(www.texture != null)
				{
					// The size given here is only initial; LoadImage resizes the texture to the
					// decoded PNG.
					userData.Value.Picture = new Texture2D(www.texture.width, www.texture.height);
					
					userData.Value.Picture.LoadImage(www.texture.EncodeToPNG());
					userData.Value.Picture.wrapMode = TextureWrapMode.Clamp;
				}
				else
				{
					Debug.Log("GetFriendsPictures error texture null");
				}
				Debug.Log("GetFriendsPictures picture set!");
				}
				
			}
			catch(Exception e)
			{
				if(e != null && e.Message != null)
					Debug.Log("GetFriendsPictures error "+e.Message);
			}
			finally
			{
				www.Dispose();
			}
		}
		Debug.Log("SocialFacebook::GetFriendsPicture after foreach");
		
		// After all downloads, saves once and fires the dlComplete callback stored by the base
		// GetFriendsRequest.
		SocialManager.Instance.ToXML();
		GetFriendsRequestDLCompleted();
		Debug.Log("SocialFacebook::GetFriendsPicture END");
	}
	#endregion

	#region Misc
	public override void Disconnect()
	{
		Debug.Log("SocialFacebook Disconnect");
		// Stops picture downloads first, so none writes into friend data while it is being
		// cleared.
		StopAllCoroutines();
		// Clears each friend, then empties the collections. The cleared state is saved before
		// FB.Logout ends the SDK session.
		foreach(KeyValuePair<string, SocialUserData> kvp in m_friendsData)
		{
			if(kvp.Value != null)
				kvp.Value.Clear();
		}
		m_userData.Clear();
		m_friendsData.Clear();
		m_debugFriends.Clear();
		m_connected = false;
		
		SocialManager.Instance.ToXML();
		FB.Logout();
	}
	#endregion
}
