/*
 * Scales an object and pins it over its parent: x and y go to the centre of the parent's renderer
 * bounds (or to the parent's position if it has none), and z sits 0.2 nearer than the parent.
 * Start caches any AnimationManager and applies m_scale once.
 */
using UnityEngine;

public class LinkedObject : MonoBehaviour
{
    /// <summary>
    /// When false, SetScale only stores the value and repositions.
    /// </summary>
    public bool m_forceScale = true;
    public float m_scale = 1f;
    AnimationManager anim;
    Renderer parentRenderer;
    Transform parentTransform;

    bool m_refresh = false;

    // Use this for initialization
    void Start()
    {
        anim = gameObject.GetComponent<AnimationManager>();
        SetScale(m_scale);
    }

    public virtual void SetScale(float scale)
    {
        m_scale = scale;
        if (m_forceScale)
        {
            if (anim != null)
            {
                anim.SetScale(scale, false);
            }

            transform.localScale = new Vector3(m_scale, m_scale, m_scale);
        }
        Vector3 newPos = gameObject.transform.position;
        // Expects a parent transform; it is re-read on every call.
        parentTransform = transform.parent;

        // The parent renderer is looked up once and cached.
        if (parentRenderer == null)
            parentRenderer = parentTransform.GetComponent<Renderer>();

        if (parentRenderer != null)
        {
            Vector3 centerParent = parentRenderer.bounds.center;

            newPos.x = centerParent.x;
            newPos.y = centerParent.y;

            newPos.z = parentTransform.position.z - 0.2f;
        }
        else
        {
            // Without a parent renderer the parent's pivot is used instead of its bounds centre.
            newPos = transform.parent.position;
            newPos.z -= 0.2f;
        }
        gameObject.transform.position = newPos;
    }
}
