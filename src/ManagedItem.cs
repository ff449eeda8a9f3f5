/*
 * Base for manager-held components; Init marks the item initialised.
 */
using UnityEngine;

public class ManagedItem : MonoBehaviour {
	
	public bool m_isInit = false;
	public Manager<ManagedItem> m_manager = null;

	public virtual void Init()
	{
		m_isInit = true; 
	}
}
