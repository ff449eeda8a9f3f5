using UnityEngine;

public class GameSound : MonoBehaviour {
	public int m_priority = -1;   // used to control the priority of the sounds in the soundmanager
}
