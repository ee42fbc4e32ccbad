/*
 * Freezes a hero in a kneel pose for a set time by disabling its brain and zeroing its animation
 * time scale every frame. Time advances on the player time scale. When the duration passes or the
 * hero dies, normal control returns and the component destroys itself, which also removes the head
 * stun effect.
 */
using UnityEngine;

public class HeroStunProcEffect : MonoBehaviour
{
	public HeroBrain heroBrain;
	public GameObject stunEffectPrefab;
	public float duration = 1.0f;

	private float currentTime;
	private GameObject stunEffectObject;
	
	void Start()
	{
		// Without a head hover root, an error is logged and no effect is spawned.
		Transform targetTransform = heroBrain.headHoverRoot;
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

	void OnDestroy()
	{
		if (stunEffectObject != null)
		{
			GameObject.Destroy(stunEffectObject.gameObject);
		}
	}
	
	void Update()
	{
		currentTime += TimeUtils.GetDeltaTime(TimeScaleType.Player);

		if (currentTime >= duration || heroBrain.Vitals.IsDead)
		{
			heroBrain.heroAnimation.TimeScale = 1.0f;
			heroBrain.enabled = true;
			if (!heroBrain.Vitals.IsDead)
			{
				// Passes whether a kneel animation exists, matching whether the kneel pose was
				// played.
				heroBrain.CancelKnockdown( (string.IsNullOrEmpty(heroBrain.kneelAnimName) == false) );
			}
			GameObject.Destroy(this);
		}
		else
		{
			heroBrain.enabled = false;

			if (string.IsNullOrEmpty(heroBrain.kneelAnimName) == false)
			{
				// Replayed every frame while the stun lasts, with the time scale then set to zero
				// to hold the pose.
				heroBrain.heroAnimation.PlayOnce(heroBrain.kneelAnimName, 0.0f, 1.0f, 0.0f, 0.0f);
			}
			
			heroBrain.heroAnimation.TimeScale = 0.0f;
		}
	}
}
