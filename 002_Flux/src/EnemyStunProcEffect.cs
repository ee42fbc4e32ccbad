/*
 * Freezes an enemy in place for a set time. Each frame it disables the enemy's brain, holds a
 * damaged pose at time scale zero and ticks LateUpdate by hand. When the duration passes or the
 * enemy dies, it restores the brain and removes itself. A stun effect is attached to the enemy's
 * head hover root and destroyed along with this component.
 */
using UnityEngine;

public class EnemyStunProcEffect : MonoBehaviour
{
	public EnemyBrain enemyBrain;
	public GameObject stunEffectPrefab;
	public float duration = 1.0f;

	private float currentTime;
	private GameObject stunEffectObject;

	void Start()
	{
		if (stunEffectPrefab != null)
		{
			// Without a head hover root, an error is logged and the stun runs with no visual
			// effect.
			Transform targetTransform = enemyBrain.headHoverRoot;
			if (targetTransform == null)
			{
				Debug.LogError("Head hover on the enemy is NULL");
			}
			else
			{
				stunEffectObject = (GameObject)Instantiate(stunEffectPrefab);
				stunEffectObject.transform.parent = targetTransform;
				stunEffectObject.transform.localPosition = Vector3.zero;
				stunEffectObject.transform.localRotation = Quaternion.identity;
				stunEffectObject.transform.localScale = Vector3.one;
				ParticleUtils.SetParticlesActive(stunEffectObject, true, 2.0f);
			}
		}
	}

	void OnDestroy()
	{
		if (stunEffectObject != null)
		{
			GameObject.Destroy(stunEffectObject.gameObject);
		}
	}
	
	void Update()
	{
		// Advances by the enemy's own time scale, so slowed time stretches the stun.
		currentTime += TimeUtils.GetDeltaTime(enemyBrain.CurrentTimeScaleType);

		if (currentTime >= duration || enemyBrain.Vitals.IsDead)
		{
			enemyBrain.enemyAnimation.TimeScale = 1.0f;
			enemyBrain.enabled = true;
			if (enemyBrain.Vitals.IsDead == false)
			{
				enemyBrain.CancelKnockdown(false);
			}
			// Destroying only this component ends the stun, and OnDestroy then removes the head
			// effect.
			GameObject.Destroy(this);
		}
		else
		{
			enemyBrain.enabled = false;
			
			// Prefers the front damaged animation and falls back to the back one. With neither, no
			// pose is forced.
			string animName = enemyBrain.damagedFrontAnimName;
			if (string.IsNullOrEmpty(animName))
			{
				animName = enemyBrain.damagedBackAnimName;
			}
			if (string.IsNullOrEmpty(animName) == false)
			{
				if (!enemyBrain.enemyAnimation.IsPlaying(animName))
				{
					Spine.Animation animation = enemyBrain.enemyAnimation.spineAnimation.Skeleton.Data.FindAnimation(animName);
					enemyBrain.enemyAnimation.PlayOnce(animName, 0.0f, 1.0f, 0.0f, animation.Duration * 0.5f);
				}
			}

			enemyBrain.StopMoving(0.1f);

			enemyBrain.enemyAnimation.TimeScale = 0.0f;
			// The brain is disabled, so Unity won't call its LateUpdate. It is called here
			// directly each frame.
			enemyBrain.LateUpdate();
		}
	}
}
