/*
 * Decides whether the pointer has pressed on, and is still over, this object's child renderers,
 * keeping the result in a selected flag between calls. IsGettingTouch can set the flag only on a
 * fresh left-button press and keeps it while the pointer stays over the target. IsClicked never
 * sets it; it only confirms an earlier selection while the map is not being dragged. Both return
 * false while MapManager auto-drags or drags.
 */
using UnityEngine;

/// <summary>
/// Clickable animation.
/// La clase MapIcon utiliza ClickableAnimation para determinar si una animacion se ha clicado o no 
/// </summary>
public class ClickableAnimation : MonoBehaviour
{
	/// <summary>
	/// Index of the single child to hit-test; any negative value tests every child instead.
	/// </summary>
	public int m_clickableLayer = -1;
    /// <summary>
    /// Hit-test margin used only when a single child is tested; the all-children paths pass a fixed
    /// 0 or 20.
    /// </summary>
    public int m_margin = 80;
    /// <summary>
    /// Carried across calls: set by a press over the target, then re-checked each call and cleared
    /// once the pointer leaves.
    /// </summary>
    public bool selected;

	/// <summary>
	/// Determines whether this instance is getting touch.
	/// </summary>
	/// <returns><c>true</c> if this instance is getting touch; otherwise, <c>false</c>.</returns>
    public bool IsGettingTouch()
    {
		//Bloqueamos si se esta haciendo un ajuste del mapa
		if(MapManager.Instance.m_autoDragging)
			return false;
		
        // Only a press in this very frame can start a selection, and a hit returns at once without
        // the re-check below.
        if (Input.GetMouseButtonDown(0))
        {
            // With a negative index, a hit on any child is enough.
            if (m_clickableLayer < 0)
            {
                for (int i = 0; i < transform.childCount; i++)
                {
                    if (UI.IsMouseOverButton((transform.GetChild(i) as Transform).renderer, 0, 1f))
                    {
                        selected = true;
                        return true;
                    }
                }
            }
            else if (m_clickableLayer < transform.childCount)
            {
                // An index at or past childCount (for example 3 with three children) tests
                // nothing, so the object can never be selected.
                if (UI.IsMouseOverButton(transform.GetChild(m_clickableLayer).renderer, m_margin, 1f))
                {
                    selected = true;
                    return true;
                }
            }

        }
        // After the press frame, the selection survives only while the pointer is still over a
        // target; all children are scanned, so any hit keeps it.
        if (selected)
        {
            bool result = false;
            if (m_clickableLayer < 0)
            {
                for (int i = 0; i < transform.childCount; i++)
                {
                    if (UI.IsMouseOverButton((transform.GetChild(i) as Transform).renderer, 20, 1f))
                    {
                        result = true;
                    }
                }
            }
            else if (m_clickableLayer < transform.childCount)
            {
                if (UI.IsMouseOverButton(transform.GetChild(m_clickableLayer).renderer, m_margin, 1f))
                {
                    result = true;
                }
            }
            selected = result;
            return result;
        }
        // Reached with no press and no prior selection.
        selected = false;
        return false;
    }

    public bool IsClicked()
    {
        // Needs a selection made earlier by IsGettingTouch; an active map drag clears it.
        if (selected && !MapManager.Instance.m_dragging)
        {
            bool result = false;
            if (m_clickableLayer < 0)
            {
                for (int i = 0; i < transform.childCount; i++)
                {
                    if (UI.IsMouseOverButton((transform.GetChild(i) as Transform).renderer, 20, 1f))
                    {
                        result = true;
                    }
                }
            }
            else if (m_clickableLayer < transform.childCount)
            {
                if (UI.IsMouseOverButton(transform.GetChild(m_clickableLayer).renderer, m_margin, 1f))
                {
                    result = true;
                }
            }
            selected = result;
            return result;
        }
        selected = false;
        return false;
    }
}
