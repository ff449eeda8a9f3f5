using System.Xml;
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook;

using UnityEngine;

public class SocialItem : ManagedItem
{
	public SocialType m_type;

	public bool m_init;
	public bool m_connected;
	
	private bool m_loadFromXML;
	// Application data
	public Texture2D m_defaultPicture;
	
	// User data
	public SocialUserData m_userData;

	public Dictionary<string, SocialUserData> m_friendsData;
	
	// Debug
	public List<SocialUserData> m_debugFriends;
	public DateTime m_lastRefresh;
	public string m_debugLastRefresh;
	
	public SocialItem()
	{
		m_type = SocialType.FACEBOOK;
		m_friendsData = new Dictionary<string, SocialUserData>();
		
		m_debugFriends = new List<SocialUserData>();
        m_lastRefresh = DateTime.MinValue;
		m_debugLastRefresh = ((DateTime)DateTime.MinValue).ToString();
	}
	public bool LoadFromXML
	{
		get;
		set;
	}
	public string UserId
    {
        get
	    {
			if(m_userData != null)
				return m_userData.Id;
			return string.Empty;
        }
    }
	public string PlayerName
    {
        get
	    {
			if(m_userData != null)
			{
				return m_userData.PlayerName;
			}
			return string.Empty;
        }
    }
	public Texture2D UserPicture
    {
        get
	    {
			if(m_userData != null)
				return m_userData.Picture;
			return null;
        }
    }
	
	public SocialUserData UserData
	{
		get
		{
			return m_userData;
		}
	}
    /// <summary>
    /// Returns a dictionary of the players friend search results.
    /// </summary>
    public Dictionary<string, SocialUserData> FriendsData
    {
		get
		{
        	return m_friendsData;
		}
    }
	
	public void AddFriend(SocialUserData friendData)
	{
		try
		{
		if(FriendsData.ContainsKey(friendData.Id))
		{
			if(FriendsData[friendData.Id] != null)
			{
				FriendsData[friendData.Id].Update(friendData);
			}
			else
			{
				FriendsData[friendData.Id] = friendData;
			}
		}
		else
		{
			FriendsData.Add(friendData.Id, friendData);
		}
		
		if(!m_debugFriends.Contains(friendData))
			m_debugFriends.Add(friendData);
		}catch(System.Exception e){
		if(e != null && e.Message != null)
				Debug.Log("SocialItem::AddFriend error "+e.Message);
		}
	}
	
	/// <summary>
    /// Returns the last valid refresh date.
    /// </summary>
    public System.DateTime LastRefresh
    {
        get
	    {
			return m_lastRefresh;
        }
		set
		{
			m_lastRefresh = value;
		}
    }
	
	public void SetLastRefresh(DateTime date)
	{
		LastRefresh = date;
		m_debugLastRefresh = LastRefresh.ToString();
	}
	
    public void OnInitComplete()
    {
        Debug.Log("OnInitComplete "+m_type+" already loggedin ? "+IsConnected()+((IsConnected())?GetUserID():string.Empty));
		
		if(IsConnected())
		{
			Connect(InitializeSuccess, null);
		}
		
		if(m_init)
			return;
		
		m_init = true;
		
		if(SocialManager.Instance.LoadFromXML == false)
		{
			m_userData = new SocialUserData();
			m_userData.Type = m_type;
			m_userData.Id = GetUserID();
			if(m_userData.Id != string.Empty)
			{
				m_connected = IsConnected();
				GetCredentials();
				GetAvatar();
			}
		}
		else
		{
			if(DateTime.Now.Subtract(LastRefresh).TotalSeconds > SocialManager.Instance.DataRefreshTimer)
			{
				// To refresh user data
				SocialManager.Instance.Log("OnInitComplete + Connected + ToRefresh");
				if(IsConnected())
				{
					GetUserData();
				}
			}
		}
    }
	
	private void GetUserData()
	{
		GetCredentials();
		GetAvatar();
	}
	#region Initialize
    /// <summary>
    /// Genearlized interface for social network specific
    /// logic to initialize.
    /// </summary>
    private System.Action<SocialType> InitializeSuccess;
    public virtual void Initialize(System.Action<SocialType> success = null)
    {
		InitializeSuccess = success;
    }
	#endregion
	
	#region Connect / Disconnect
	/// <summary>
    /// Delegate for handling successful connection to 
    /// social network.  Includes type of provider
    /// that was successfuly connected to.
    /// </summary>
    /// <param name="provider">Provider type</param>
    private System.Action<SocialType> ConnectSuccessCallback;

    /// <summary>
    /// Defines a handler for errors which may occur 
    /// during the Connect operation.  Includes type
    /// of provide where error occurred and the 
    /// message.
    /// </summary>
    /// <param name="provider">Provider type</param>
    /// <param name="message">Message with details</param>
    private System.Action<SocialType, string> ConnectFailCallback;
	
	/// <summary>
    /// Connect with the social network.
    /// </summary>
    /// <param name="success">Handler for success.</param>
    /// <param name="failure">Handler for failure.</param>     
    public void Connect(System.Action<SocialType> success, System.Action<SocialType, string> failure)
    {
		ConnectSuccessCallback = success;
        ConnectFailCallback = failure;
		Connect();
    }
	
    /// <summary>
    /// Connect with the social network.
    /// </summary>
    public virtual void Connect()
    {
    }
	
	
	protected void ConnectSuccess()
	{
		Debug.Log("Connect Success "+m_type);

		m_connected = true;
		if(ConnectSuccessCallback != null)
			ConnectSuccessCallback(m_type);
		
		GetCredentials();
		GetAvatar();
		
		PlayerProfile.LoggedIntoFacebook();
	}

    /// <summary>
    /// Process errors which occur in the connect method.
    /// </summary>
    /// <param name="errorHelper">Error helper.</param>
	protected void ConnectFail(string error)
	{
		SocialManager.Instance.Log("Connect Fail "+m_type+ " error : "+error);
		m_connected = false;
		if(ConnectFailCallback != null)
			ConnectFailCallback(m_type,error);
	}
	
	/// <summary>
    /// Method used to check if social provider is connected.
	///     
	/// Returns true if the user is connected and that 
	/// credentials have already been loaded.
    /// </summary>
    public virtual bool IsConnected()
    {
        return (m_connected && m_userData != null);
    }
	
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
    public virtual string GetUserID()
    {
        return UserData.Id;
    }
	
	public virtual void GetCredentials()
    {
    }
	
	public virtual void GetAvatar()
    {
    }
	
	
	public virtual void Disconnect()
    {
    }
	#endregion
	
	#region Publish On Wall
	/// <summary>
    /// Callback delegate for successful completion of 
    /// publish request.  Cancelled parameter 
    /// will be true if the user cancelled the operation.
    /// </summary>
    /// <param name="cancelled">Cancelled operation.</param>
    private System.Action<bool> PublishSuccessCallback;

    /// <summary>
    /// Callback delegate for failed completion of 
    /// publish request. String contains details of
    /// of the failure.
    /// </summary>
    /// <param name="failure">Reason for failure.</param>
	private System.Action<string> PublishFailCallback;
	
	/// <summary>
  	/// Generalized interface for publishing items
   	/// to the users wall.  Each social network
   	/// provider should override this message to
   	/// perform specific logic to publish to the 
   	/// wall.
  	/// 
   	/// Success and failure will be called when
   	/// complete.
   	/// </summary>
    /// <param name="args">Contents of the message.</param>
    /// <param name="success">Success callback.</param>
    /// <param name="failure">Failure callback.</param>
    public void PublishOnWall(SocialPublishData data, System.Action<bool> success, System.Action<string> failure)
    {
		if (!IsConnected())
        {
            if(failure != null) failure("Not connected.");
            return;
        }
		PublishSuccessCallback = success;
        PublishFailCallback = failure;

		PublishOnWall(data);
    }

    /// <summary>
    /// Publish onto the wall.
    /// </summary>
    /// <param name="args">Contents of the Publish</param>
    public virtual void PublishOnWall(SocialPublishData data)
    {
    }

	/// <summary>
	/// Method invoked by subclasses when publish onto the wall 
    /// is successful.  Sets the cancelled flag to true if 
    /// the user cancelled the operation.
    /// </summary>
    /// <param name="cancelled">If set to <c>true</c> cancelled.</param>
    protected void PublishSuccess(bool cancelled)
    {
        SocialManager.Instance.Log("Publish Success " + m_type + (cancelled?" User cancelled":string.Empty));
		
		if(PublishSuccessCallback != null)
            PublishSuccessCallback(cancelled);
    }

    /// <summary>
    /// Method subclasses call when an error occurs in the 
    /// PublishOnWall method.
    /// </summary>
    /// <param name="message"></param>
    protected void PublishFail(string error)
    {
        SocialManager.Instance.Log("Publish Fail " + m_type+ " error : "+error);
		if(PublishFailCallback != null)
            PublishFailCallback(error);
    }
	#endregion
	#region Send Request
	/// <summary>
    /// Callback delegate for successful completion of 
    /// publish request.  Cancelled parameter 
    /// will be true if the user cancelled the operation.
    /// </summary>
    /// <param name="cancelled">Cancelled operation.</param>
    private System.Action<bool,List<string>> RequestSuccessCallback;

    /// <summary>
    /// Callback delegate for failed completion of 
    /// publish request. String contains details of
    /// of the failure.
    /// </summary>
    /// <param name="failure">Reason for failure.</param>
	private System.Action<string> RequestFailCallback;
	
	/// <summary>
  	/// Generalized interface for sending
   	/// to the users friend.  Each social network
   	/// provider should override this message to
   	/// perform specific logic to send.
  	/// 
   	/// Success and failure will be called when
   	/// complete.
   	/// </summary>
    /// <param name="args">Contents of the message.</param>
    /// <param name="success">Success callback.</param>
    /// <param name="failure">Failure callback.</param>
    public void SendRequest(SocialPublishData data, System.Action<bool,List<string>> success, System.Action<string> failure)
    {
		if (!IsConnected())
        {
            if(failure != null) failure("Not connected.");
            return;
        }
		RequestSuccessCallback = success;
        RequestFailCallback = failure;

		SendRequest(data);
    }

    /// <summary>
    /// Publish onto the send Request.
    /// </summary>
    /// <param name="args">Contents of the Request</param>
    public virtual void SendRequest(SocialPublishData data)
    {
    }
	
	/// <summary>
	/// Method invoked by subclasses when publish onto the wall 
    /// is successful.  Sets the cancelled flag to true if 
    /// the user cancelled the operation.
    /// </summary>
    /// <param name="cancelled">If set to <c>true</c> cancelled.</param>
    protected void RequestSuccess(bool cancelled, List<string> friends)
    {
        SocialManager.Instance.Log("Request Success " + m_type + (cancelled?" User cancelled":string.Empty));
		
		if(RequestSuccessCallback != null)
            RequestSuccessCallback(cancelled, friends);
    }

    /// <summary>
    /// Method subclasses call when an error occurs in the 
    /// PublishOnWall method.
    /// </summary>
    /// <param name="message"></param>
    protected void RequestFail(string error)
    {
        SocialManager.Instance.Log("Request Fail " + m_type+ " error : "+error);
		if(RequestFailCallback != null)
            RequestFailCallback(error);
    }
	#endregion
	#region GetFriends
	/// <summary>
    /// Callback delegate for successful completion of 
    /// publish request.  Cancelled parameter 
    /// will be true if the user cancelled the operation.
    /// </summary>
    /// <param name="cancelled">Cancelled operation.</param>
    private System.Action<bool> GetFriendsRequestSuccessCallback;

    /// <summary>
    /// Callback delegate for failed completion of 
    /// publish request. String contains details of
    /// of the failure.
    /// </summary>
    /// <param name="failure">Reason for failure.</param>
	private System.Action<string> GetFriendsRequestFailCallback;
	
	private System.Action GetFriendsRequestDLCompleteCallback;
	
	/// <summary>
  	/// Generalized interface for sending
   	/// to the users friend.  Each social network
   	/// provider should override this message to
   	/// perform specific logic to send.
  	/// 
   	/// Success and failure will be called when
   	/// complete.
   	/// </summary>
    /// <param name="args">Contents of the message.</param>
    /// <param name="success">Success callback.</param>
    /// <param name="failure">Failure callback.</param>
	public void GetFriendsRequest(System.Action<bool> success, System.Action<string> failure, System.Action dlComplete = null)
    {
		if (!IsConnected())
        {
            if(failure != null) failure("Not connected.");
            return;
        }
		GetFriendsRequestSuccessCallback = success;
        GetFriendsRequestFailCallback = failure;
		GetFriendsRequestDLCompleteCallback = dlComplete;

		GetFriendsRequest();
    }

    /// <summary>
    /// Publish onto the send Request.
    /// </summary>
    /// <param name="args">Contents of the Request</param>
    public virtual void GetFriendsRequest()
    {
    }
	
	/// <summary>
	/// Method invoked by subclasses when publish onto the wall 
    /// is successful.  Sets the cancelled flag to true if 
    /// the user cancelled the operation.
    /// </summary>
    /// <param name="cancelled">If set to <c>true</c> cancelled.</param>
    protected void GetFriendsRequestSuccess(bool cancelled)
    {
        Debug.Log("GetFriendsRequest Success " + m_type + (cancelled?" User cancelled":string.Empty));
		foreach(KeyValuePair<string, SocialUserData> kvp in FriendsData)
		{
			kvp.Value.Type = m_type;
		}
		SocialManager.Instance.ToXML();
		if(GetFriendsRequestSuccessCallback != null)
            GetFriendsRequestSuccessCallback(cancelled);
    }

    /// <summary>
    /// Method subclasses call when an error occurs in the 
    /// PublishOnWall method.
    /// </summary>
    /// <param name="message"></param>
    protected void GetFriendsRequestFail(string error)
    {
        Debug.Log("GetFriendsRequest Fail " + m_type+ " error : "+error);
		if(GetFriendsRequestFailCallback != null)
            GetFriendsRequestFailCallback(error);
    }
	
	protected void GetFriendsRequestDLCompleted()
	{
		Debug.Log("GetFriendsRequestDLCompleted "+ m_type );
		if(GetFriendsRequestDLCompleteCallback != null)
			GetFriendsRequestDLCompleteCallback();
	}

	/// <summary>
    /// Should  be implemented by subclasses.  Each subclass
    /// will implement this function to retrieve the users 
    /// friends from their respective rest service.
    /// </summary>
	public virtual IEnumerator GetFriendsPictures(bool fromRequest = false)
	{
		yield return new WaitForSeconds(0.0f);
	}
	#endregion
	#region XML
	public string ToXML(XmlWriter writer)
	{
		string xml = string.Empty;
		try
		{
		writer.WriteStartElement("SocialItem");
		xml += "<SocialItem>\n";
		
		writer.WriteElementString("Type", ((int)m_type).ToString());
		xml += "\t<Type>"+m_type.ToString()+"</Type>\n";
		writer.WriteElementString("lastrefresh", LastRefresh.ToString());
		xml += "\t<lastrefresh>"+LastRefresh.ToString()+"</lastrefresh>\n";
		{
		writer.WriteStartElement("Player");
		xml += "\t<player>\n";
		string userXml = UserData.ToXML(writer);
		userXml = userXml.Replace("\n", "\n\t\t");
		xml += "\t\t" + userXml + "\n";
		xml += "\t</player>\n";
		writer.WriteEndElement();
		}
		{
		writer.WriteStartElement("Friends");
		xml += "\t<Friends>\n";
		foreach(KeyValuePair<string , SocialUserData> userData in FriendsData)
		{
			string friendXml = userData.Value.ToXML(writer);
			friendXml = friendXml.Replace("\n", "\n\t\t");
			xml += "\t\t" + friendXml + "\n";
		}
		writer.WriteEndElement();
		xml += "\t</Friends>\n";
		}
		writer.WriteEndElement();
		xml += "</SocialItem>";
		}catch(Exception e){
			Debug.Log("SocialItem::ToXML error "+e.Message);
		}
		return xml;
	}
	public bool FromXML(XmlReader reader, ref string xml)
	{
		bool result = true;
		
		while(reader.Name != "Player")
		{
			reader.Read();
		}
		xml += "\t<"+reader.Name+">\n";
		if(reader.Read())
		{
			result = UserData.FromXML(reader, ref xml);
		}
		if(result == false)
		{
			return false;
		}
		while(reader.Name != "Player")
		{
			reader.Read();
		}
		xml += "\t</"+reader.Name+">\n";
		while(reader.Name != "Friends")
		{
			reader.Read();
		}
		if(reader.IsStartElement() && !reader.IsEmptyElement)
		{
			xml += "\t<"+reader.Name+">\n";
			FriendsData.Clear();
			while(reader.Read() && reader.IsStartElement("SocialUserData"))
			{
				SocialUserData friendData = new SocialUserData();
				friendData.Type = m_type;
				friendData.FromXML(reader, ref xml);
				AddFriend(friendData);
			}
			xml += "\t</"+reader.Name+">\n";
		}
		else
		{
			xml += "\t<"+reader.Name+" />\n";
		}

		Debug.Log("SocialItem::FromXML #friends ? "+FriendsData.Count);
		
		return true;
	}
	#endregion

	private delegate void DisconnectFailCallback(string message);
	private delegate void DisconnectSuccessCallback();
}
