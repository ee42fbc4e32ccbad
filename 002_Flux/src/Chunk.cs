/*
 * A physics debris piece. On its first landing on an upward-facing Default-layer surface, it
 * starts its SpriteFader, optionally shrinks, and retimes its TimedDestroy. Touching such ground
 * also shows a contact shadow pinned to the contact height. Update fades that shadow out over a
 * quarter second while it follows the chunk in x and z, and, with forceUpwards set, eases the
 * landed sprite back upright.
 */
using UnityEngine;

public class Chunk : MonoBehaviour
{
	const float SHADOW_FADE_TIME = 0.25f;

	public Vector3 shadowOffset = Vector3.zero;
	public bool showContactShadow;
	public bool shrinkOnFade;
	public float despawnCooldown = 0.25f;
	public bool forceUpwards;
	
	public tk2dSprite shadowSprite;
	public tk2dSprite chunkSprite;
	
	bool hasHitGround = false;
	Rigidbody body;
	
	float shadowFadeTime = 0.0f;
	float shadowContactPointY = 0.0f;

	void Awake()
	{
		body = GetComponent<Rigidbody>();
	}

	/// <summary>
	/// Clears the per-life state so a reused instance behaves as freshly spawned, including landing
	/// again.
	/// </summary>
	void OnSpawned()
	{
		shadowFadeTime = 0.0f;
		shadowContactPointY = 0.0f;
		hasHitGround = false;
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Update shadow position/opacity
		if (shadowFadeTime > 0)
		{
			// Alpha falls linearly with the remaining time: 0.125 s left of 0.25 gives alpha 0.5.
			shadowFadeTime -= TimeUtils.GetDeltaTime(TimeScaleType.World);
			var shadowColor = shadowSprite.color;
			shadowColor.a = Mathf.Lerp(0.0f, 1.0f, Mathf.Clamp01(shadowFadeTime / 0.25f));
			shadowSprite.color = shadowColor;
			var shadowPos = this.transform.position + shadowOffset;
			shadowPos.y = shadowContactPointY;
			shadowSprite.transform.position = shadowPos;
			shadowSprite.transform.rotation = Quaternion.identity;
		}

		if (forceUpwards && hasHitGround && chunkSprite != null)
		{
			var rot = chunkSprite.transform.rotation;
			// Frame-rate-scaled easing: at dt = 0.016 the sprite turns about 16% of the remaining
			// angle each frame.
			rot = Quaternion.Slerp(rot, Quaternion.identity, Mathf.Clamp01(TimeUtils.GetDeltaTime(TimeScaleType.World)*10));
			chunkSprite.transform.rotation = rot;
		}
	}
	
	void OnCollisionEnter(Collision collision)
	{
		int defLayer = LayerMask.NameToLayer("Default");
		var combinedPoints = Vector3.zero;
		bool wasOnDefault = false;
		int numValidPoints = 0;
		for (int i = 0; i < collision.contacts.Length; ++i)
		{
			// A dot above 0.5 keeps normals within 60 degrees of up, so walls and ceilings are
			// ignored. The loop stops at the first qualifying contact.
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
		
		// hasHitGround guards this block, so fading and the destroy timer are set once per life.
		if (!hasHitGround && wasOnDefault)
		{
			hasHitGround = true;
			var fader = GetComponent<SpriteFader>();
			if (fader != null)
			{
				fader.fadeDelay = despawnCooldown;
				fader.StartFade(despawnCooldown);
			}
			if (shrinkOnFade && fader != null)
			{
				LeanTween.scale(gameObject, Vector3.one * 0.1f, fader.fadeDuration)
					.setDelay(despawnCooldown);
			}
			var destroy = GetComponent<TimedDestroy>();
			if (destroy != null)
			{
				// The destroy delay covers the cooldown plus the fade: cooldown 0.25 and
				// fadeDuration 1 give 1.25 s. Without a fader, one second stands in for the fade.
				destroy.delay = despawnCooldown + (fader == null ? 1 : fader.fadeDuration);
				destroy.Reset(destroy.delay);
			}
		}

		if (wasOnDefault && showContactShadow && shadowSprite != null)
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

		if (wasOnDefault && showContactShadow && shadowSprite != null)
		{
			UpdateShadow(combinedPoints);
		}
	}
	
	/// <summary>
	/// Shows the shadow at full opacity and restarts its fade timer, so repeated contacts keep it
	/// fully visible.
	/// </summary>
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
