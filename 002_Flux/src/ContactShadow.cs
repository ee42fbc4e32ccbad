/*
 * Shows a contact shadow sprite whenever this object's collider touches upward-facing ground on
 * the Default layer. Both collision callbacks scan the contacts the same way and pass the first
 * qualifying contact to UpdateShadow. UpdateShadow activates the sprite at full opacity and
 * records the fade time and the contact height.
 */
using UnityEngine;

public class ContactShadow : MonoBehaviour
{
	const float SHADOW_FADE_TIME = 0.25f;

	public Vector3 shadowOffset = Vector3.zero;
	public tk2dSprite shadowSprite;
	float shadowFadeTime = 0.0f;
	float shadowContactPointY = 0.0f;
	
	void OnCollisionEnter(Collision collision)
	{
		int defLayer = LayerMask.NameToLayer("Default");
		var combinedPoints = Vector3.zero;
		bool wasOnDefault = false;
		int numValidPoints = 0;
		for (int i = 0; i < collision.contacts.Length; ++i)
		{
			// Normals within 60 degrees of up count as ground. The break means only the first such
			// contact is used, so the division below leaves it unchanged.
			if (Vector3.Dot(collision.contacts[i].normal, Vector3.up) > 0.5f)
			{
				if (collision.contacts[i].otherCollider.gameObject.layer == defLayer)
				{
					combinedPoints += collision.contacts[i].point;
					++numValidPoints;
					wasOnDefault = true;
					break;
				}
			}
		}
		
		if (numValidPoints > 0)
		{
			combinedPoints /= (float)numValidPoints;
		}

		// Skipped when no shadow sprite is assigned.
		if (wasOnDefault && shadowSprite != null)
		{
			UpdateShadow(combinedPoints);
		}
	}
	
	void OnCollisionStay(Collision collision)
	{
		int defLayer = LayerMask.NameToLayer("Default");
		var combinedPoints = Vector3.zero;
		bool wasOnDefault = false;
		int numValidPoints = 0;
		for (int i = 0; i < collision.contacts.Length; ++i)
		{
			if (Vector3.Dot(collision.contacts[i].normal, Vector3.up) > 0.5f)
			{
				if (collision.contacts[i].otherCollider.gameObject.layer == defLayer)
				{
					combinedPoints += collision.contacts[i].point;
					++numValidPoints;
					wasOnDefault = true;
					break;
				}
			}
		}
		
		if (numValidPoints > 0)
		{
			combinedPoints /= (float)numValidPoints;
		}

		if (wasOnDefault && shadowSprite != null)
		{
			UpdateShadow(combinedPoints);
		}
	}
	
	void UpdateShadow(Vector3 pt)
	{
		shadowSprite.gameObject.SetActive(true);
		var shadowColor = shadowSprite.color;
		shadowColor.a = 1.0f;
		shadowSprite.color = shadowColor;
		shadowFadeTime = SHADOW_FADE_TIME;
		shadowContactPointY = pt.y;
	}
}
