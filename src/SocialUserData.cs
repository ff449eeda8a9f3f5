/*
 * Holds one user's or friend's profile fields, its social type and a downloaded picture. It writes
 * these to XML and reads them back, either from a forward reader or from a node list. The picture
 * is cached on disk as "<Type>_<Id>.png" under persistentDataPath/Social/: SavePicture stores it
 * when the record is written through a writer, LoadPicture prefers that file over the remote URL,
 * and DeletePicture removes it.
 */
using System;
using UnityEngine;
using System.IO;
using System.Xml;

[System.Serializable]
public class SocialUserData
{
	public string m_id	    = string.Empty;
	public string m_userName    = string.Empty;
	public string m_playerName  = string.Empty;
	public string m_firstName   = string.Empty;
	public string m_lastName    = string.Empty;
	public string m_email	    = string.Empty;
	public string m_link	    = string.Empty;
	public string m_pictureURL  = string.Empty;
	public string m_localPictureURL = string.Empty;
	public bool m_isNew;
	public SocialType m_type;
	public Texture2D m_picture;
	
	public bool IsNew { get { return m_isNew; } set { m_isNew = value; } }
	public SocialType Type { get { return m_type; } set { m_type = value; } }
	
	public string Id { get { return m_id; } set { m_id = value; } }
	public string UserName { get { return m_userName; } set { m_userName = value; } }
	public string PlayerName { get { return m_playerName; } set { m_playerName = value; } }
	public string FirstName { get { return m_firstName; } set { m_firstName = value; } }
	public string LastName { get { return m_lastName; } set { m_lastName = value; } }
	public string Email { get { return m_email; } set { m_email = value; } }
	public string Link { get { return m_link; } set { m_link = value; } }
	public Texture2D Picture { get { return m_picture; } set { m_picture = value; } }
	public string PictureURL { get { return m_pictureURL; } set { m_pictureURL = value; } }
	public string LocalPictureURL { get { return m_localPictureURL; } set { m_localPictureURL = value; } }
	
	public string GetInfoString()
	{
		string info = "ID : " + Id;
		info += "\nUSERNAME : " + UserName + " PLAYER NAME : " + PlayerName;
		info += "\nFIRST NAME : " + FirstName + " LAST NAME : " + LastName;
		info += "\nEMAIL : " + Email;
		info += "\nLINK : " + Link;
		info += "\nPICTURE URL : " + PictureURL;
		return info;
	}

	/// <summary>
	/// Copies the text fields from data. The picture and both URLs are copied only when data has a
	/// picture, so an incoming record without one keeps the current picture. Type and IsNew are not
	/// copied.
	/// </summary>
	public void Update(SocialUserData data)
	{
		if (data == null)
			return ;
		SocialManager.Instance.Log("SocialUserData::Update Id " + Id);
		Id		= data.Id;
		UserName	= data.UserName;
		PlayerName  = data.PlayerName;
		FirstName   = data.FirstName;
		LastName	= data.LastName;
		Email		= data.Email;
		Link		= data.Link;
		if (data.Picture != null) {
			Picture = data.Picture;
			PictureURL = data.PictureURL;
			LocalPictureURL = data.LocalPictureURL;
		}
	}
	
	/// <summary>
	/// DeletePicture runs first because it needs the picture, Id and Type still set to find the
	/// cached file.
	/// </summary>
	public void Clear()
	{
		DeletePicture();
		Id = string.Empty;
		UserName = string.Empty;
		PlayerName = string.Empty;
		FirstName = string.Empty;
		LastName = string.Empty;
		Email = string.Empty;
		Link = string.Empty;
		Picture = null;
		PictureURL = string.Empty;
		LocalPictureURL = string.Empty;
	}
	
	/// <summary>
	/// Builds a string copy of the fields and, when a writer is given, writes the same elements to
	/// it and saves the picture to disk. isnew appears only in the returned string; the writer
	/// never receives it.
	/// </summary>
	public string ToXML(XmlWriter writer = null)
	{
		if (writer != null)
			writer.WriteStartElement("SocialUserData");
		string xml = "<SocialUserData>\n";
		xml += "\t<isnew>" + IsNew + "</isnew>\n";
		if (writer != null)
			writer.WriteElementString("id", Id);
		xml += "\t<id>" + Id + "</id>\n";
		if (writer != null)
			writer.WriteElementString("username", UserName);
		xml += "\t<username>" + UserName + "</username>\n";
		if (writer != null)
			writer.WriteElementString("playername", PlayerName);
		xml += "\t<playername>" + PlayerName + "</playername>\n";
		if (writer != null)
			writer.WriteElementString("firstname", FirstName);
		xml += "\t<firstname>" + FirstName + "</firstname>\n";
		if (writer != null)
			writer.WriteElementString("lastname", LastName);
		xml += "\t<lastname>" + LastName + "</lastname>\n";
		if (writer != null)
			writer.WriteElementString("email", Email);
		xml += "\t<email>" + Email + "</email>\n";
		if (writer != null)
			writer.WriteElementString("link", Link);
		xml += "\t<link>" + Link + "</link>\n";
		if (writer != null)
			writer.WriteElementString("picture", PictureURL);
		xml += "\t<picture>" + PictureURL + "</picture>\n";
		if (writer != null)
			writer.WriteElementString("localpicture", LocalPictureURL);
		xml += "\t<localpicture>" + LocalPictureURL + "</localpicture>\n";
		if (writer != null)
			writer.WriteEndElement();
		xml += "</SocialUserData>";
		if (writer != null)
			SavePicture();
		return xml;
	}
	/// <summary>
	/// Expects the reader to be inside a SocialUserData element. It advances until it reaches an
	/// end element of that name, taking the text after each known start element and building a text
	/// copy in xml.
	/// </summary>
	public bool FromXML(XmlReader reader, ref string xml)
	{
		bool socialUserEnd = false;
		
		xml += "<SocialUserData>\n";
		while (!socialUserEnd)
		{
			reader.Read();
			if (reader.IsStartElement())
			{
				xml += "\t<" + reader.Name + ">";
				switch (reader.Name)
				{
				case "id":
					// Reads one step further to reach the element's text node, whose value is
					// trimmed and stored.
					if (reader.Read())
					{
						Id = reader.Value.Trim();
						xml += Id;
					}
					break;
				case "username":
					if (reader.Read())
					{
						UserName = reader.Value.Trim();
						xml += UserName;
					}
					break;
				case "playername":
					if (reader.Read())
					{
						PlayerName = reader.Value.Trim();
						xml += PlayerName;
					}
					break;
				case "firstname":
					if (reader.Read())
					{
						FirstName = reader.Value.Trim();
						xml += FirstName;
					}
					break;
				case "lastname":
					if (reader.Read())
					{
						LastName = reader.Value.Trim();
						xml += LastName;
					}
					break;
				case "email":
					if (reader.Read())
					{
						Email = reader.Value.Trim();
						xml += Email;
					}
					break;
				case "link":
					if (reader.Read())
					{
						Link = reader.Value.Trim();
						xml += Link;
					}
					break;
				case "picture":
					if (reader.Read())
					{
						PictureURL = reader.Value.Trim();
						xml += m_pictureURL;
					}
					break;
				case "localpicture":
					if (reader.Read())
					{
						LocalPictureURL = reader.Value.Trim();
						xml += m_localPictureURL;
					}
					break;
				}
			}
			else
			{
				// End elements other than SocialUserData are only appended to the text copy.
				switch(reader.Name)
				{
				case "SocialUserData":
					xml += "</SocialUserData>\n";
					socialUserEnd = true;
					break;
				default:
					xml += "\t</" + reader.Name + ">\n";
					break;
				}
			}
		}
		return true;
	}
	/// <summary>
	/// Assigns fields by element name and ignores any other name, including isnew, then starts
	/// loading the picture with the new Id and URL.
	/// </summary>
	public void FromXML(XmlNodeList nodeList)
	{
		foreach (XmlNode node in nodeList) {
			switch (node.Name) {
			case "id":
				Id = node.InnerText.Trim();
				break;
			case "username":
				UserName = node.InnerText.Trim();
				break;
			case "playername":
				PlayerName = node.InnerText.Trim();
				break;
			case "firstname":
				FirstName = node.InnerText.Trim();
				break;
			case "lastname":
				LastName = node.InnerText.Trim();
				break;
			case "email":
				Email = node.InnerText.Trim();
				break;
			case "link":
				Link = node.InnerText.Trim();
				break;
			case "picture":
				PictureURL = node.InnerText.Trim();
				break;
			case "localpicture":
				LocalPictureURL = node.InnerText.Trim();
				break;
			}
		}
		LoadPicture();
	}

	/// <summary>
	/// Stops early when there is no picture, Id, type or folder, so a record that never had a
	/// picture leaves the disk untouched.
	/// </summary>
	public void DeletePicture()
	{
		if (Picture == null)
			return ;
		if (Id == string.Empty)
			return ;
		if (Type == SocialType.NONE)
			return ;
		if (!Directory.Exists(Application.persistentDataPath + "/Social/"))
			return ;
		
		// For Id "42" this gives the type name followed by "_42.png".
		string picturename = Type.ToString() + "_" + Id + ".png";
		if (!File.Exists(Application.persistentDataPath + "/Social/" + picturename))
			return ;
		Debug.Log("Delete " + Application.persistentDataPath + "/Social/" + picturename);
		File.Delete(Application.persistentDataPath + "/Social/" + picturename);
	}

	public void SavePicture()
	{
		if (Picture == null)
			return ;
		if (Id == string.Empty)
			return ;
		if (Type == SocialType.NONE)
			return ;

		try {
			// FileMode.Create overwrites an earlier picture with the same name. Any error is
			// logged and swallowed.
			string picturename = Type.ToString() + "_" + Id + ".png";
			byte[] pngBytes = Picture.EncodeToPNG();
			if (!Directory.Exists(Application.persistentDataPath + "/Social/"))
				Directory.CreateDirectory(Application.persistentDataPath + "/Social/");
			SocialManager.Instance.Log(Application.persistentDataPath + "/Social/" + picturename);
			FileStream file = File.Open(Application.persistentDataPath  + "/Social/" + picturename, FileMode.Create);
			BinaryWriter writer = new BinaryWriter(file);
			writer.Write(pngBytes);
			file.Close();
		} catch (Exception e) {
			if (e != null && e.Message != null)
				SocialManager.Instance.Log("SocialUserData::SavePicture error " + e.Message);
		}
	}

	public void LoadPicture()
	{
		if (Id == string.Empty)
			return ;
		if (Type == SocialType.NONE)
			return ;
		string url = string.Empty;
		string picturename = Type.ToString() + "_" + Id + ".png";
		if (Directory.Exists(Application.persistentDataPath + "/Social/") && File.Exists(Application.persistentDataPath + "/Social/" + picturename)) {
			url = "file://" + Path.Combine(Application.persistentDataPath, "Social/" + picturename);
		} else {
			url = PictureURL;
		}
		SocialManager.Instance.Log("SocialUserData LoadPicture " + url);
		if (url != string.Empty)
			SocialManager.Instance.LoadPicture(url, this);
	}
}
