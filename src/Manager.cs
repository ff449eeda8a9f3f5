/*
 * Generic singleton base: the first instance of each closed type is kept across scenes and later
 * duplicates are destroyed. It collects child components of type T, initialises them and then
 * itself on Start and on each level load. IsInit reports whether every item has done so.
 */
using UnityEngine;
using System.Collections.Generic;

public class Manager<T> : ManagedItem where T : ManagedItem 
{
	/// <summary>
	/// Static per closed generic type, so each Manager&lt;T&gt; keeps its own instance.
	/// </summary>
	protected static Manager<T> instance;
	public bool m_root = false;
	public bool firstLaunch = true;
	public bool m_log = true;
	private string m_logStr = string.Empty;
	
	public static Manager<T> Instance {
		get { return instance;}
	}
	
	public string LogString {
		get {return m_logStr;}
	}
	
	public List<T> m_items;
	
	public void Log(string text)
	{
		if(m_log)
		{
		  // Every logged line is appended and the string is never trimmed.
		  m_logStr += "\n" + text;
		  Debug.Log(this.GetType() + " log : " + text);
		}
	}
	
	public virtual void OnLevelWasLoaded()
	{
		// On level load a duplicate loses only this component, whereas Awake destroys its whole
		// GameObject.
		if (instance != null && instance != this) 
		{
			Debug.Log("Instance already exists " + this.GetType().ToString());
			Destroy (this);
		}
		else
			StartManager();
	}
	
	void Awake()
	{
		if (instance == null) 
		{
			instance = this;
			DontDestroyOnLoad(this.gameObject);
			// Children are gathered only when the list is empty; GetComponentsInChildren also
			// searches this GameObject.
			if(m_items == null || m_items.Count == 0)
			{
			  var items = gameObject.GetComponentsInChildren<T>();
			  foreach(var i in items){
				m_items.Add(i);
			  }	
			}
		} 
		else 
		{
			if (instance != this) 
			{
				Destroy(this.gameObject);
			}
		}
	}
	
	void Start () {	
		StartManager();
	}
	
	void StartManager()
	{
		// A GameManager skips initialising its items but still initialises itself.
		if(this.GetType () != typeof(GameManager))
		{
			foreach(ManagedItem m in m_items)
				m.Init();
		}
	
		Init();
	}
	
	/// <summary>
	/// Stops at the first uninitialised item and logs its type; an empty list counts as
	/// initialised.
	/// </summary>
	public bool IsInit()
	{
		foreach(ManagedItem m in m_items)
		{
			if(m.m_isInit == false)
			{
				Log(m.GetType() + " not init");
				return false;
			}
		}
		return true;
	}
}
