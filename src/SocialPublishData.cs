/*
 * Holds the link, its name, caption, description, image URL and a reference string that
 * SocialManager passes to an entry's publish or request call.
 */
using System;
using UnityEngine;

[System.Serializable]
public class SocialPublishData
{
	public string 	m_link			= string.Empty;
	public string 	m_linkName		= string.Empty;
	public string 	m_linkCaption 	= string.Empty;
	public string 	m_linkDescription = string.Empty;
	public string 	m_imgURL		= string.Empty;
	public string 	m_reference     = string.Empty;
	
	/// <summary>
	/// Arguments are stored as given, with no checks.
	/// </summary>
	public SocialPublishData(string link, string linkName, string linkCaption, string linkDescription, string imgURL, string reference)
	{
		m_link				= link;
		m_linkName			= linkName;
		m_linkCaption		= linkCaption;
		m_linkDescription 	= linkDescription;
		m_imgURL			= imgURL;
		m_reference    		= reference;
	}
}
