/*
 * Slides a cloud sideways at a fixed speed and height each frame and, once it has fully left the
 * screen, re-rolls its speed, direction and height from the MapManager cloud settings. The first
 * Update calls Respawn(true), which rolls these values but leaves x where it is.
 */
using System;
using UnityEngine;

public class Cloud : MonoBehaviour
{
	private float m_altitude = 1.5f;
    private float m_speed = 1;
	public bool m_started = false;

    // Update is called once per frame
    void Update()
    {
        // Respawn returns before setting m_started while MapManager.Instance is null, so this is
        // retried every frame.
        if (!m_started)
            Respawn(true);

        float delta = m_speed * Time.deltaTime;
        transform.localPosition = new Vector3(transform.localPosition.x + delta, m_altitude, transform.localPosition.z);

        bool respawn = false;
        // Moving left, the right edge (bounds.max) must pass screen x 0; moving right, the left
        // edge must pass Screen.width, so the whole cloud is off screen first.
        if (m_speed < 0)
        {
            if (UI.MainCamera.WorldToScreenPoint(gameObject.renderer.bounds.max).x < 0)
                respawn = true;
        }
        else
        {
            if (UI.MainCamera.WorldToScreenPoint(gameObject.renderer.bounds.min).x > Screen.width)
                respawn = true;
        }

        if (respawn)
        {
            Respawn();
        }
    }

    private void Respawn(bool start = false)
    {
		if(MapManager.Instance == null)
			return;

        float speedProb = UnityEngine.Random.value;
        float sideProb = UnityEngine.Random.value;
        float yProb = UnityEngine.Random.value;

        // Speed falls between half and all of the maximum, e.g. a maximum of 2 gives 1 to 2.
        m_speed = MapManager.Instance.m_cloudsMaxSpeed * (0.5f + UnityEngine.Random.Range(0f, 0.5f));
        Vector3 newPos = transform.localPosition;
        // Even odds: start at x -1 moving right, or at x 1 with the speed negated to move left.
        if (sideProb < 0.5f)
        {
            if (!start)
            {
                newPos.x = -1;
            }
        }
        else
        {
            if (!start)
            {
                newPos.x = 1;
            }
            m_speed *= -1;
        }
		
        // Height only reaches the lower half of the range: min 1, max 3, yProb 0.5 gives 1 + 0.5 *
        // 0.5 * 2 = 1.5.
        m_altitude = MapManager.Instance.m_cloudsMinAltitude + yProb * 0.5f * (MapManager.Instance.m_cloudsMaxAltitude - MapManager.Instance.m_cloudsMinAltitude);
        newPos.y = m_altitude;

        transform.localPosition = newPos;
		
		m_started = true;
    }
}
