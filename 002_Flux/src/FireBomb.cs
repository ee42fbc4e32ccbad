/*
 * Turns a Projectile into a fire bomb. On landing it activates an explosion Hazard credited to the
 * thrower and, if ground is found below, spawns a flame pool. The pool spreads in the direction
 * the bomb travelled from startPos. A player hit parries the bomb: it is tossed back horizontally
 * and startPos is reset, so the later pool spreads the new way.
 */
using UnityEngine;

public class FireBomb : MonoBehaviour {
    public GameObject flamePoolPrefab;
    public Hazard explosionHazard;
	/// <summary>
	/// How far below the bomb the ground cast reaches.
	/// </summary>
	public float maxHeight = 1.0f;
	public float parryMaxSpeed = 10.0f;
	public float parryGravity = -10.0f;

    Projectile projectile;

	Vector3 startPos = Vector3.zero;

    void Awake() {
        projectile = GetComponent<Projectile>();
        projectile.OnHit += OnHit;

		DamageZone[] damageZones = GetComponentsInChildren<DamageZone>();
		for (int i = 0; i < damageZones.Length; i++) {
            damageZones[i].source = transform;
			damageZones[i].OnDamaged += OnDamaged;
		}
    }

	void Start() {
		startPos = transform.position;
		// The hazard stays inactive until the bomb lands.
		explosionHazard.gameObject.SetActive(false);
	}

    void OnHit(GameObject obj, Projectile projectile) {
        if (obj == null) {
			explosionHazard.overrideSource = projectile.source;
			explosionHazard.gameObject.SetActive(true);
			ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, -Vector3.up * 0.5f, 0.25f);
			Vector3 pos = Vector3.zero;
			// Example: with maxHeight 1 the cast runs from 1 unit above the bomb to 1 unit below
			// it.
			if (NavUtils.Cast(transform.position + Vector3.up, transform.position - Vector3.up * maxHeight, int.MaxValue, 0.5f, out pos)) {
				GameObject flamePool = Instantiate(flamePoolPrefab, pos, Quaternion.identity) as GameObject;
				FireBombFlamePool fireBombFlamePool = flamePool.GetComponent<FireBombFlamePool>();
				if (fireBombFlamePool != null) {
					// Example: start x 5 and landing x 2 spread the flames toward -x. Equal x
					// spreads them toward +x.
					fireBombFlamePool.spawnDir = transform.position.x < startPos.x ? -Vector3.right : Vector3.right;
					fireBombFlamePool.source = projectile.source;
				}
			}
        }
    }

	void OnDamaged(GameObject source, DamageData damageData) {
		if (source != null && source.CompareTag("Player")) {
			Projectile projectile = GetComponent<Projectile>();
			// Speed is capped, so a velocity of 15 with parryMaxSpeed 10 becomes 10. The sign of
			// the hit force on x picks the direction, and zero goes right.
			float speed = Mathf.Min(projectile.velocity.magnitude, parryMaxSpeed);
			Vector3 velocity = (damageData.force.x >= 0 ? Vector3.right : -Vector3.right) * speed;
			startPos = transform.position;
			projectile.gravity.y = parryGravity;
			projectile.Toss(velocity);
		}
	}
}
