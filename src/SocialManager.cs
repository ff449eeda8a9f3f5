/*
 * Keeps the list of SocialItem entries from the Manager base and routes each call to the entry
 * whose m_type matches, logging and returning a default when none does. Initialize first clears
 * each entry's friends map, then restores players, friends and refresh times from an XML file
 * under persistentDataPath/Social/, and then starts the entries. ToXML writes that file back from
 * the entries and FromXML reads it. RefreshData uses the file's last write time to decide when the
 * data is stale. Pictures are downloaded in a coroutine and assigned straight to the
 * SocialUserData that asked for them.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SocialManager : Manager<SocialItem> {
	
	/// <summary>
	/// Set to true by FromXML as soon as a file is found, before parsing, and never reset to false
	/// in this class.
	/// </summary>
	private	bool	m_loadFromXML = false;
	public string m_xmlFile = "social.xml";
	/// <summary>
	/// Age limit in seconds for the saved file, compared against its last write time in
	/// RefreshData.
	/// </summary>
	public int DataRefreshTimer = 60; //60 = 1min
	// GETTERS
	public static SocialManager Instance { get { return instance as SocialManager; } }
	public bool	LoadFromXML 		{ get { return m_loadFromXML; } set { m_loadFromXML = value; } }
	public string XMLFile			{ get { return m_xmlFile; } set { m_xmlFile = value; } }
	private Action<SocialType, bool> InitializeSuccessCallback;
	private Action<string> InitializeFailCallback;

	//****************************************************************
	// PUBLIC
	//****************************************************************
	public void Initialize(SocialType type = SocialType.ALL, Action<SocialType, bool> success = null, Action<string> failure = null)
	{
		Debug.Log("SocialManager Init " + type + " from " + m_items.Count +  " items");
		
		// Only the success callback is used in this file, by InitializeSuccess; each call to
		// Initialize replaces both stored callbacks.
		InitializeSuccessCallback = success;
		InitializeFailCallback = failure;
		
		// Friends maps are emptied before FromXML so friends loaded from the file are not added to
		// those of an earlier run.
		foreach (SocialItem item in m_items) {
			item.m_friendsData = new Dictionary<string, SocialUserData>();
		}
		FromXML();
		
		// With ALL, every entry is initialized; with a specific type, only the first matching
		// entry is, and the method returns right after it.
		foreach (SocialItem item in m_items) {
			if (item.m_type == type || type == SocialType.ALL) {
				item.Initialize(InitializeSuccess);
				if (type != SocialType.ALL)
					return ;
			}
		}
		if (type != SocialType.ALL) Debug.Log("SocialManager Init " + type + " not found! ");
	}
	/// <summary>
	/// Handed to each entry as its completion callback; passes the type on with its current
	/// connection state, so a caller can tell started from connected.
	/// </summary>
	private void InitializeSuccess(SocialType type) 
	{
		if (InitializeSuccessCallback != null)
			InitializeSuccessCallback(type, IsConnected(type));
	}
	/// <summary>
	/// Like the other lookups below, this scans the list in order and uses the first entry of that
	/// type.
	/// </summary>
	public bool IsInit(SocialType type)
	{
		foreach (SocialItem item in m_items) {
			if (item.m_type == type) {
				return (item.m_init);
			}
		}
		Log("SocialManager IsInit " + type + " not found! ");
		return false;
	}
	
	/// <summary>
	/// When no entry matches, neither callback is called; only a log line is written.
	/// </summary>
	public void Connect(SocialType type, Action<SocialType> success = null, Action<SocialType, string> failure = null)
	{
		Log("SocialManager Connect " + type);
		
		foreach (SocialItem item in m_items) {
			if (item.m_type == type) {
				item.Connect(success, failure);
				return ;
			}
		}
		Log("SocialManager Connect " + type + " not found! ");
	}
	public void Disconnect(SocialType type) 
	{
		Log("SocialManager Disconnect " + type);
		
		foreach (SocialItem item in m_items) {
			if (item.m_type == type) {
				item.Disconnect();
				return ;
			}
		}
		Log("SocialManager Disconnect " + type + " not found! ");
	}
	
	public bool	IsConnected(SocialType type)
	{
		foreach (SocialItem item in m_items) {
			if (item.m_type == type) {
				return item.IsConnected();
			}
		}
		Log("SocialManager IsConnected " + type + " not found! ");
		return false;
	}
	
	public SocialUserData GetUserData(SocialType type)
	{
		foreach (SocialItem item in m_items) {
			if (item.m_type == type) {
				return item.UserData;
			}
		}
		Log("SocialManager GetUserData " + type + " not found! ");
		return null;
	}
	
	public string GetUserID(SocialType type)
	{
		foreach (SocialItem item in m_items) {
			if (item.m_type == type) {
				return item.UserData.Id;
			}
		}
		Log("SocialManager GetUserID " + type + " not found! ");
		return string.Empty;
	}
	
	public string GetUserName(SocialType type)
	{
		foreach (SocialItem item in m_items) {
			if (item.m_type == type) {
				return item.UserData.UserName;
			}
		}
		Log("SocialManager GetUserName " + type + " not found! ");
		return string.Empty;
	}
	
	public Texture2D GetUserPicture(SocialType type)
	{
		foreach (SocialItem item in m_items) {
			if (item.m_type == type) {
				return item.UserData.Picture;
			}
		}
		Log("SocialManager GetUserPicture " + type + " not found! ");
		return null;
	}
	
	/// <summary>
	/// A known but disconnected entry gets the failure callback with "Not connected." and success
	/// is never called; an unknown type calls neither callback.
	/// </summary>
	public void PublishOnWall(SocialType type, SocialPublishData data, Action<bool> success = null, Action<string> failure = null)
	{
		Log("SocialManager PublishOnWall " + type);
		foreach (SocialItem item in m_items) {
			if (item.m_type == type) {
				if (!item.IsConnected()) {
					if (failure != null) 
						failure("Not connected.");
					return ;
				}
				item.PublishOnWall(data, success, failure);
				return ;
			}
		}
		Log("SocialManager PublishOnWall " + type + " not found! ");
	}
	
	public void SendRequest(SocialType type, SocialPublishData data, Action<bool, List<string>> success = null, Action<string> failure = null)
	{
		Log("SocialManager PublishOnWall " + type);
		foreach (SocialItem item in m_items) {
			if (item.m_type == type) {
				if (!item.IsConnected()) {
					if (failure != null) 
						failure("Not connected.");
					return ;
				}
				item.SendRequest(data, success, failure);
				return ;
			}
		}
		Log("SocialManager PublishOnWall " + type + " not found! ");
	}
	
	public void GetFriendsRequest(SocialType type, Action<bool> success = null, Action<string> failure = null, Action dlComplete = null)
	{
		Log("SocialManager GetFriendsRequest " + type);
		foreach (SocialItem item in m_items) {
			if (item.m_type == type) {
				if (!item.IsConnected()) {
					if (failure != null) 
						failure("Not connected.");
					return ;
				}
				item.GetFriendsRequest(success, failure, dlComplete);
				return ;
			}
		}
		Log("SocialManager GetFriends " + type + " not found! ");
	}

	/// <summary>
	/// Returns the entry's live dictionary, not a copy, so a caller's changes reach the entry.
	/// </summary>
	public Dictionary<string, SocialUserData> GetFriends(SocialType type)
	{
		foreach (SocialItem item in m_items) {
			if (item.m_type == type) {
				return item.FriendsData;
			}
		}
		Log("SocialManager GetFriends " + type + " not found! ");
		return null;
	}
	
	public SocialUserData GetFriendWithID(SocialType type, string id)
	{
		foreach (SocialItem item in m_items) {
			if (item.m_type == type) {
				// An unknown id and an unknown type both give null; only the log line tells them
				// apart.
				if (item.FriendsData.ContainsKey(id)) {
					return item.FriendsData[id];
				}
				Log("SocialManager GetFriendWithID " + type + " ID not found " + id);
				return null;
			}
		}
		Log("SocialManager GetFriendWithID " + type + " not found! ");
		return null;
	}
	
	/// <summary>
	/// Does nothing when XMLFile is empty. Otherwise it creates the folder if needed and writes a
	/// SocialManager root holding one block per entry, each written by the entry itself.
	/// </summary>
	public void ToXML()
	{
		if (XMLFile == string.Empty) {
			Log("SocialManager ToXML XMLFile empty :" + XMLFile);
			return;
		}
		
		if (!Directory.Exists(Application.persistentDataPath + "/Social/"))
			Directory.CreateDirectory(Application.persistentDataPath + "/Social/");
		
		string xml = string.Empty;
		
		try {
			XmlWriterSettings desc = new XmlWriterSettings();
			desc.Indent = true;
			desc.NewLineOnAttributes = true;
			desc.CloseOutput = true;
			using (XmlWriter writer = XmlWriter.Create(Application.persistentDataPath + "/Social/" + XMLFile, desc))
			{
				writer.WriteStartDocument();
				writer.WriteStartElement("SocialManager");
				// This string is only a copy for the log below; the file content comes from the
				// writer.
				xml += "<SocialManager>\n";

				foreach (SocialItem item in m_items) {
					string tmp = item.ToXML(writer);
					// Indents every line of the entry's copy by one tab so it nests under the root
					// in the log.
					tmp = tmp.Replace("\n", "\n\t");
					xml += "\t" + tmp + "\n";
				}
				writer.WriteEndElement();
				writer.WriteEndDocument();
				writer.Close();
			}
		} catch(Exception e) {
			if (e != null && e.Message != null)
				Log("SocialManager::ToXML error " + e.Message);
		}

		xml += "</SocialManager>";
		Debug.Log ("SocialManager ToXML " + Application.persistentDataPath + "/Social/" + XMLFile + "\n" + xml);
	}
	
	/// <summary>
	/// Returns false without touching anything when there is no file name, folder or file, as on a
	/// first run. Once a file exists it returns true, even if parsing failed.
	/// </summary>
	public bool FromXML()
	{
		if (XMLFile == string.Empty)
			return false;
		
		if (!Directory.Exists(Application.persistentDataPath + "/Social/"))
			return false;

		if (!File.Exists(Application.persistentDataPath + "/Social/" + XMLFile))
			return false;
		
		Debug.Log("SocialManager FromXML " + Application.persistentDataPath + "/Social/" + XMLFile);
		
		LoadFromXML = true;
		
		try {
			XmlDocument doc = new XmlDocument();
			using (XmlReader reader = XmlReader.Create(Application.persistentDataPath + "/Social/" + XMLFile))
				doc.Load(reader);
			
			// Each direct child of the root is one saved entry; its children are read in document
			// order.
			XmlNodeList nodeList = doc.SelectNodes("/SocialManager/*");
			
			foreach (XmlNode node in nodeList)
			{
				Log(node.OuterXml + "\n\n");
				XmlNodeList item = node.ChildNodes;
				SocialItem _item = null;
				SocialType _type = SocialType.NONE;
				foreach(XmlNode n in item) {
					// The Type element picks the target entry, so lastrefresh, Player and Friends
					// elements that come before it in a block are ignored. Its text is an integer
					// cast to SocialType; if several entries share that type, the last one in the
					// list wins.
					if (n.Name == "Type") {
						_type = (SocialType)Convert.ToInt32(n.InnerText.Trim());
						foreach (SocialItem it in m_items) {
							if (it.m_type == _type) {
								_item = it;
							}	
						}
						if (_item == null) {
							Log("Social Item NOT FOUND " + _type.ToString());
							// Skips only this element; the rest of the block is still read, with
							// no target entry.
							continue ;
						}
						Log("Social Item found " + _item.m_type.ToString());
					}
					if (n.Name == "lastrefresh" && _item != null) {
						_item.SetLastRefresh(Convert.ToDateTime(n.InnerText.Trim()));
					}
					if (n.Name == "Player") {
						Log("Player\n" + n.InnerXml);
						// The Player element's first child holds the user fields, which are copied
						// into the entry's own user data.
						if (_item)
							_item.UserData.FromXML(n.FirstChild.ChildNodes);
					}
					if (n.Name == "Friends") {
						Log("Friends\n" + n.InnerXml);
						foreach (XmlNode friendsNode in n.ChildNodes) {
							Log("Friend...\n" + friendsNode.InnerXml);
							if (_item) {
								// Each child of Friends becomes a new user record tagged with the
								// entry's type before it is added as a friend.
								SocialUserData data = new SocialUserData();
								data.Type = _item.m_type;
								data.FromXML(friendsNode.ChildNodes);
								_item.AddFriend(data);
							}
						}
						Debug.Log("SocialManager::FromXML #friends ? " + (_item ? _item.FriendsData.Count.ToString() : "socialItem null..."));
					}
				}
			}
		} catch(Exception e) {
			if (e != null && e.Message != null)
				Debug.Log("SocialManager::FromXML error " + e.Message);
			ToXML();
		}
		Debug.Log("SocialManager FromXML END");
		return true;
	}

	/// <summary>
	/// Runs the download as a coroutine on this component; the result arrives later on
	/// userData.Picture, not as a return value.
	/// </summary>
	public void LoadPicture(string picURL, SocialUserData userData)
	{
		StartCoroutine(iLoadPicture(picURL, userData));
	}
	private	IEnumerator iLoadPicture(string picURL, SocialUserData userData)
	{
		WWW www = new WWW(picURL);
		yield return www;
	
		// A failed download sets the picture to null; a successful one uses the texture with
		// clamped wrapping.
		if (www.error != null) {
			Debug.Log("SocialManager iLoadPicture error : " + www.error);
			userData.Picture = null;
		} else {
			userData.Picture = www.texture;
			userData.Picture.wrapMode = TextureWrapMode.Clamp;
		}
		www.Dispose();
	}

	/// <summary>
	/// Returns true when there is nothing saved yet or the file is older than DataRefreshTimer
	/// seconds. With 60, a file written 90 seconds ago gives 90 &gt; 60, so true; one written
	/// exactly 60 seconds ago gives false, since the comparison is strict.
	/// </summary>
	public bool RefreshData()
	{
		if (!Directory.Exists(Application.persistentDataPath + "/Social/"))
			return true;
		
		if (!File.Exists(Application.persistentDataPath + "/Social/" + XMLFile)) {
			return true;
		}
		DateTime lastEdited = File.GetLastWriteTime(Application.persistentDataPath + "/Social/" + XMLFile);
		Log("DateTime.Now " + DateTime.Now.ToString() + "" +
		    "\nlastEdited " + lastEdited.ToString() + "" +
		    "\ndiff " + DateTime.Now.Subtract(lastEdited).ToString() + " / total seconds : " + DateTime.Now.Subtract(lastEdited).TotalSeconds);
		if (DateTime.Now.Subtract(lastEdited).TotalSeconds > DataRefreshTimer) {
			Log("RefreshData TRUE");
			return true;
		} else {
			Log("RefreshData FALSE");
		}
		return false;
	}
}
