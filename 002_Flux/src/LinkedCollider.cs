/*
 * Every frame, copies the parent collider's enabled state onto the child collider. The child
 * defaults to this object's own collider, and with no parent set the child is left as it is.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

[RequireComponent(typeof(Collider))]
public class LinkedCollider : MonoBehaviour
{
    public Collider parentCollider;
    public Collider childCollider;
    
    private void Awake()
    {
        if(childCollider == null)
        {
            childCollider = GetComponent<Collider>();
        }
    }

    private void Update()
    {
        if(parentCollider != null)
        {
            childCollider.enabled = parentCollider.enabled;
        }
    }
}
