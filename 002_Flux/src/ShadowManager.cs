/*
 * Exposes a single scene-wide instance through Instance and, on wake, creates an empty root object
 * at the world origin that ShadowRoot returns.
 */
using UnityEngine;

public class ShadowManager : MonoBehaviour
{
    static ShadowManager inst = null;
    public static ShadowManager Instance { get { return inst; } }

    Transform   shadowRoot;

    public float    shadowMinScale = .25f;
    public float    shadowMaxScale = 1;
    public float    shadowDistanceFactor = 1;

    public Color    shadowMinColor = Color.white;

    public Color    shadowMaxColor = Color.black;

    void    Awake()
    {
        // Only the first instance to wake registers itself.
        if (null == inst)
            inst = this;

        if (null == shadowRoot)
        {
            GameObject root = new GameObject("_ShadowRoot");
            shadowRoot = root.transform;
            shadowRoot.position = Vector3.zero;
        }

    }

    void    OnDestroy()
    {
        // Clears the shared instance whenever any instance is destroyed, even one that never
        // registered.
        inst = null;
    }

    public Transform    ShadowRoot
    {
        get { return shadowRoot; }
    }
}
