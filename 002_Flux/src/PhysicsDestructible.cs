/*
 * Flashes its child sprites on every hit and hides them again after one flash period. When a hit
 * destroys it, it frees its child rigidbodies with a launch velocity built from the hit.
 */
using System.Collections;
using UnityEngine;

public class PhysicsDestructible : Destructible
{
	public Rigidbody[] childBodies;

	public float[] childForceFactors;

	public DropShadow[] childDropShadows;

	public tkColorFlash[] childFlashes;

	protected override void ProcessHit(GameObject source, DamageData damageData, bool isDestroyed)
	{
		base.ProcessHit(source, damageData, isDestroyed);
		for (int i = 0; i < childFlashes.Length; i++)
		{
			childFlashes[i].gameObject.SetActive(true);
			childFlashes[i].FlashColor(childFlashes[i].flashSpeed);
		}
		// Restarting the timer means repeated hits extend the flash. The delay is 1 / flashSpeed,
		// so a speed of 4 gives 0.25 s.
		StopCoroutine("DelayedDisableChildHighlights");
		StartCoroutine("DelayedDisableChildHighlights", 1f / colorFlash.flashSpeed);
		if (!isDestroyed)
		{
			return;
		}
		// Horizontal speed is raised to at least 1.5, keeping its sign (Mathf.Sign(0) is +1). A
		// small vertical speed becomes +2, even a negative one. The result is then scaled by 0.9
		// to 1.1 and by 6, so force (0.5,0,0) becomes about (9,12,0).
		Vector3 vector = damageData.force + Vector3.up * damageData.knockup;
		if (Mathf.Abs(vector.x) < 1.5f)
		{
			vector.x = Mathf.Sign(vector.x) * 1.5f;
		}
		if (Mathf.Abs(vector.y) < 2f)
		{
			vector.y = 2f;
		}
		vector *= Random.Range(0.9f, 1.1f);
		vector *= 6f;
		for (int j = 0; j < childBodies.Length; j++)
		{
			Collider[] componentsInChildren = childBodies[j].GetComponentsInChildren<Collider>();
			foreach (Collider collider in componentsInChildren)
			{
				collider.enabled = true;
			}
			childBodies[j].isKinematic = false;
			childBodies[j].useGravity = true;
			// Each body can have its own factor; bodies beyond the end of childForceFactors use 1.
			childBodies[j].velocity = vector * ((j < childForceFactors.Length) ? childForceFactors[j] : 1f);
			// Pieces flying left get positive z spin, and pieces flying right get negative spin,
			// 25 to 55 either way.
			if (vector.x < 0f)
			{
				childBodies[j].angularVelocity = new Vector3(0f, 0f, Random.Range(25f, 55f));
			}
			else
			{
				childBodies[j].angularVelocity = new Vector3(0f, 0f, 0f - Random.Range(25f, 55f));
			}
		}
		for (int l = 0; l < childDropShadows.Length; l++)
		{
			childDropShadows[l].gameObject.SetActive(true);
		}
	}

	protected IEnumerator DelayedDisableChildHighlights(float delay)
	{
		yield return new WaitForSeconds(delay);
		for (int i = 0; i < childFlashes.Length; i++)
		{
			childFlashes[i].gameObject.SetActive(false);
		}
	}
}
