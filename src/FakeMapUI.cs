/*
 * Draws an immediate-mode panel: a slider across the top showing the map drag value, and a column
 * of buttons at the right edge. The buttons drag the map forward or back, play the last level, or
 * restart one of three animations on MapManager's m_snoopy.
 */
using System;
using UnityEngine;

public class FakeMapUI : MonoBehaviour
{
	public float m_sliderValue = 0;

    /// <summary>
    /// Only the asset's name is used, as the key passed to LoadAnimation.
    /// </summary>
    public UnityEngine.Object m_idleAnim;
    public UnityEngine.Object m_firstAnim;
    public UnityEngine.Object m_secondAnim;
	
    void OnGUI()
    {
        Rect vertRect = new Rect(5, 5, Screen.width - 10, 20);
        // The slider is redrawn from MapManager.m_dragValue every frame; a value the user moves it
        // to lands only in m_sliderValue and is never written back.
        m_sliderValue = GUI.HorizontalSlider(vertRect, MapManager.Instance.m_dragValue, -100, 100);

        if (GUI.Button(new Rect(Screen.width - 80, 40, 70, 50), "Forward"))
        {
         	MapManager.Instance.DragForward();
        }

        if (GUI.Button(new Rect(Screen.width - 80, 100, 70, 50), "Backward"))
        {
			MapManager.Instance.DragBackward();
        }

        if (GUI.Button(new Rect(Screen.width - 80, 160, 70, 50), "Play"))
        {
			MapManager.Instance.PlayLastLevel();
        }
        
		if (GUI.Button(new Rect(Screen.width - 80, 240, 70, 50), "Idle"))
        {
			// The frame is reset before the load in each animation button.
			MapManager.Instance.m_snoopy.currentFrame = 0;
            MapManager.Instance.m_snoopy.LoadAnimation(m_idleAnim.name);
        }
		if (GUI.Button(new Rect(Screen.width - 80, 300, 70, 50), "1st"))
        {
			MapManager.Instance.m_snoopy.currentFrame = 0;
            MapManager.Instance.m_snoopy.LoadAnimation(m_firstAnim.name);
        }
		if (GUI.Button(new Rect(Screen.width - 80, 360, 70, 50), "2nd"))
        {
			MapManager.Instance.m_snoopy.currentFrame = 0;
            MapManager.Instance.m_snoopy.LoadAnimation(m_secondAnim.name);
        }
    }
}
