/*
 * Pulls a rigidbody toward the nearest player within attractionRadius, but only after it has
 * touched the ground. Update picks a target from the blackboard's players when none is held and
 * drops it once it is beyond the radius. OnCollisionEnter sets the ground flag that enables the
 * pull.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class PlayerAttraction : MonoBehaviour 
{
	public float		attractionForce = 1;
	public float		attractionRadius = 5;
	public float		antiGravityFactor = 1;
	
	private Transform	target;
	private CenterOfMass	targetCom;
	private Rigidbody	rigidbody;
	private bool        hasHitGround = false;

    private void Awake()
    {
        rigidbody = GetComponent<Rigidbody>();
    }

    void Update () 
	{
		if (target == null && AIBlackboard.Instance.Players.Count > 0)
		{
			float dist = float.MaxValue;
			Transform trans = null;
			for (int i = 0; i < AIBlackboard.Instance.Players.Count; ++i)
			{
				float playerDist = Vector3.Distance(AIBlackboard.Instance.Players[i].transform.position, transform.position);
				if (playerDist <= attractionRadius)
				{
					// Keeps the closest player inside the radius; on equal distances, the first
					// one found stays.
					if (trans == null || playerDist < dist)
					{
						dist = playerDist;
						trans = AIBlackboard.Instance.Players[i].transform;
					}
				}
			}
			
			if (trans != null)
			{
				target = trans;
				// The pull aims at the target's CenterOfMass when one exists in its children, and
				// otherwise at the target's position.
				targetCom = target.GetComponentInChildren<CenterOfMass>();
			}
		}
		else if (target != null && Vector3.Distance(target.position, transform.position) > attractionRadius)
		{
			target = null;
		}
		
		if (target != null && hasHitGround)
		{
			Vector3 vel = rigidbody.velocity;
			// Subtracts gravity times frame time, scaled by antiGravityFactor, from the velocity
			// before the pull is added.
			vel -= Physics.gravity * Time.deltaTime * antiGravityFactor;
			rigidbody.velocity = vel;
			
			Vector3 dir = (targetCom == null ? target.position : targetCom.transform.position) - transform.position;
			float distance = dir.magnitude;
			dir.Normalize();
			// The force drops linearly from attractionForce at zero distance to none at the
			// radius: with radius 5 and distance 2, the force is 0.6 of attractionForce.
			rigidbody.AddForce(dir * attractionForce * Mathf.Lerp(1, 0, Mathf.Clamp01(distance / attractionRadius)));
		}
	}

    private void OnCollisionEnter(Collision collision)
    {
        int defaultLayer = LayerMask.NameToLayer("Default");

        bool collidedWithGround = false;
        for (int contact = 0; contact < collision.contacts.Length; ++contact )
        {
            // Ground is a contact whose normal lies within 60 degrees of up, on the Default layer;
            // once set, hasHitGround is never cleared here.
            if(Vector3.Dot(collision.contacts[contact].normal, Vector3.up) > 0.5f && collision.contacts[contact].otherCollider.gameObject.layer == defaultLayer)
            {
                collidedWithGround = true;
                break;
            }
        }
        if(collidedWithGround)
        {
            hasHitGround = true;
        }
    }
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(transform.position, attractionRadius);
    }
}
