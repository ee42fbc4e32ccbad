using UnityEngine;
using System.Collections.Generic;

public class GrappleZone : MonoBehaviour {
	
	// Which layers are consider valid background hits?
	public string[] layers = new string[] { "DamageTrigger" };
	
	// Direction from transform.position to offset and cast from.
	public Vector3 dir = Vector3.forward;
	public Vector3 offset = Vector3.zero;
	
	// Grapple pops out this far from offset.
	public float range = 1f;
	
	// Initial sphere size.
	public float depth = 1f;
	// How much depth changes every step.
	public float taper = 0f;
	
	// Source of grapple (to do team checking).
	[HideInInspector]
	public Transform source;
	
	private Transform myTransform;
	private DamageZone grapple;
	private int layerMask;
	
	// Caching
	Dictionary<Collider, DamageZone> damageZoneCache = new Dictionary<Collider, DamageZone>();
	Dictionary<Collider, EnemyBrain> enemyBrainCache = new Dictionary<Collider, EnemyBrain>();
	private float cacheClearTime = 0f;
	
	public DamageZone Grapple {
		get {
			return this.grapple;
		}
	}
	
	void Awake() {
		for (int i=0; i<this.layers.Length; i++) {
			// Layer bits are OR-ed together; an unknown name gives NameToLayer −1.
			layerMask |= 1 << LayerMask.NameToLayer(this.layers[i]);
		}
		
		this.myTransform = this.transform;
	}
	
	
	
	private Collider[] hitColliders = new Collider[4];
	// Resolve nearest, release later
	void Update() {

		// clear cache every now an then
		this.cacheClearTime-=Time.unscaledDeltaTime;
		// The caches are rebuilt every 0.25 s of real time so entries for destroyed or changed
		// colliders do not persist long.
		if (this.cacheClearTime<=0f) {
			this.damageZoneCache.Clear();
			this.enemyBrainCache.Clear();
			this.cacheClearTime = 0.25f;	
		}

		DamageZone nearest = null;
		
		Vector3 forward = this.myTransform.rotation * this.dir.normalized;
		Vector3 originPos = this.myTransform.position + this.myTransform.rotation * this.offset;
		Vector3 pos = originPos;

		float tempDepth = this.depth;
		float nearestDist = float.MaxValue;
		// Casts a chain of spheres along the direction; each step advances by the current radius
		// and then shrinks it by taper.
		while (Vector3.Distance(originPos, pos)<this.range) {
			// Overlap give the area, but not the shape and not recursive (overlaps on overlaps)
			int count = Physics.OverlapSphereNonAlloc(pos, tempDepth, this.hitColliders, this.layerMask);
			for (int i=0; i<count; i++) {
				if (hitColliders[i].CompareTag("Player")) {
					continue;
				}
				DamageZone temp; 
				EnemyBrain tempBrain; 
				// avoid GetComponent<>()
				if (!this.damageZoneCache.TryGetValue(hitColliders[i],out temp)) {
					temp = hitColliders[i].GetComponent<DamageZone>();
					this.damageZoneCache[hitColliders[i]] = temp;
				}
				// only go for enemies that can be grappled
				if (!this.enemyBrainCache.TryGetValue(hitColliders[i],out tempBrain)) {
					// A null brain is cached too, so zones without a brain skip the lookup until
					// the next clear.
					tempBrain = (temp == null || temp.source == null) ? null : temp.CachedEnemyBrain;
					this.enemyBrainCache[hitColliders[i]] = tempBrain;
				}
				// Distance is measured between sources rather than colliders, so the nearest enemy
				// body wins.
				float tempDist = (temp==null || temp.source==null) ? float.MaxValue : Vector3.Distance(this.source.position, temp.source.position); 
				if ((tempBrain == null || tempBrain.CanGrapple())) {
					// Grabs the closest enabled, grabbable zone whose source is not the grappler
					// itself.
					if (temp!=null && temp.enabled && temp.canGrapple && temp.source!=this.source) {
						if (nearest==null || tempDist<nearestDist) {
							nearestDist = tempDist;
							nearest = temp;
						}
					}
				}
			}
			
			pos += forward * tempDepth;
			tempDepth -= this.taper;
			if (tempDepth<=0f) {
				break;
			}
		}
		
		// Grapple is recomputed every frame and becomes null when nothing valid is in range.
		this.grapple=nearest;
	}
	

	
	void OnDrawGizmosSelected() {
		Gizmos.color = Color.white;
		
		Vector3 forward = this.transform.rotation * this.dir.normalized;
		Vector3 originPos = this.transform.position + this.transform.rotation * this.offset;
		Vector3 pos = originPos;
		
		float tempDepth = this.depth;
		// Mirrors the sphere march in Update so the gizmo matches the cast area.
		while (Vector3.Distance(originPos, pos)<this.range) {
			Gizmos.DrawWireSphere(pos, tempDepth);
			pos += forward * tempDepth;
			tempDepth -= this.taper;
			if (tempDepth<=0f) {
				break;
			}
		}
	}
}
