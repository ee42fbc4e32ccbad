/*
 * Mirrors players and enemies standing over a rectangular footprint by keeping an upside-down
 * SlaveSkeletonAnimation copy of each one below the plane's height. Each frame, Update walks the
 * LevelController players and the AIBlackboard enemies. The first time a character is inside the
 * footprint, it creates a reflection for that character; on every frame inside, it repositions the
 * reflection and copies the tint. Characters outside the footprint have their reflections hidden,
 * not destroyed. All reflections live in one list keyed by the character's transform, and entries
 * whose character has been destroyed are purged at the end of Update.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterReflectionPlane : MonoBehaviour
{
	Transform myTransform;
	
	public bool reflectPlayers = true;
	public bool reflectEnemies = true;
	public bool copyLayer = true;
	public string defaultLayer = "Default";
	public float width = 10f;
	public float depth = 1f;
	
	/// <summary>
	/// Links one generated mirror skeleton to the character skeleton it copies and to the transform
	/// used to look it up.
	/// </summary>
	struct Reflection
	{
		public SlaveSkeletonAnimation slaveSkeleton;
		public SkeletonAnimation parentSkeleton;
		public Transform parentTransform;
	}
	
	List<Reflection> reflections = new List<Reflection>();
	
	/// <summary>
	/// Linear search by transform identity. On a miss the out value is an empty Reflection with
	/// null fields, so callers must check the return value before using it.
	/// </summary>
	bool GetReflection(GameObject go, out Reflection reflection)
	{
		for (int i = 0; i < reflections.Count; ++i)
		{
			if (reflections[i].parentTransform == go.transform)
			{
				reflection = reflections[i];
				return true;
			}
		}
		reflection = new Reflection();
		return false;
	}
	
	void Awake()
	{
		myTransform = transform;
	}
	
	void Update()
	{
		if (reflectPlayers)
		{
			for (int i = 0; i < LevelController.Instance.PlayerCount; ++i)
			{
				var player = LevelController.Instance.players[i];
				if (player == null) continue;
				var playerCachedTransform = player.CachedTransform;
				
				// The footprint is width by depth, centred on the plane in x and z, and is tested
				// against the player transform's local position. With the plane at x = 0 and width
				// 10, only x in [-5, 5] counts. Height is not checked.
				if (playerCachedTransform.localPosition.x < myTransform.position.x-width*0.5f ||
					playerCachedTransform.localPosition.x > myTransform.position.x+width*0.5f ||
					playerCachedTransform.localPosition.z < myTransform.position.z-depth*0.5f ||
					playerCachedTransform.localPosition.z > myTransform.position.z+depth*0.5f)
				{
					// Outside the footprint an existing reflection is only deactivated, so it can
					// be reused when the player comes back.
					Reflection hidden;
					if (GetReflection(player.gameObject, out hidden) && hidden.slaveSkeleton != null && hidden.slaveSkeleton.gameObject.activeSelf)
					{
						hidden.slaveSkeleton.gameObject.SetActive(false);
					}
					continue;
				}
				
				var heroBrain = player;
				
				Reflection reflection;
				SlaveSkeletonAnimation slaveSkeleton = null;
				if (!GetReflection(player.gameObject, out reflection))
				{
					// First visit: build a mirror that shares the parent's skeleton data, skin,
					// renderer and tint. Keep Reset after these assignments and before the colour
					// copies, which read Skeleton straight after it.
					var parentSkeleton = heroBrain.heroAnimation.GetComponent<SkeletonAnimation>();
					var go = new GameObject(heroBrain.name+" Reflection");
					slaveSkeleton = go.AddComponent<SlaveSkeletonAnimation>();
					slaveSkeleton.skeletonDataAsset = parentSkeleton.skeletonDataAsset;
					slaveSkeleton.parentAnimation = parentSkeleton;
					// A parent without a skin yields an empty skin name rather than a null
					// dereference.
					slaveSkeleton.initialSkinName = parentSkeleton.Skeleton.Skin == null ? string.Empty : parentSkeleton.Skeleton.Skin.Name;
					slaveSkeleton.renderer = parentSkeleton.GetComponent<Renderer>();
					slaveSkeleton.Reset();
					slaveSkeleton.Skeleton.R = parentSkeleton.Skeleton.R;
					slaveSkeleton.Skeleton.G = parentSkeleton.Skeleton.G;
					slaveSkeleton.Skeleton.B = parentSkeleton.Skeleton.B;
					slaveSkeleton.Skeleton.A = parentSkeleton.Skeleton.A;
					
					// The mirror either shares the player's layer or takes the named default
					// layer.
					if (copyLayer)
					{
						slaveSkeleton.gameObject.layer = player.gameObject.layer;
					}
					else
					{
						slaveSkeleton.gameObject.layer = LayerMask.NameToLayer(defaultLayer);
					}
					// Detached and flipped on y, so the copy renders upside down in world space,
					// independent of any hierarchy.
					slaveSkeleton.transform.parent = null;
					slaveSkeleton.transform.localScale = new Vector3(slaveSkeleton.transform.localScale.x, -slaveSkeleton.transform.localScale.y, slaveSkeleton.transform.localScale.z);
					
					
					reflection = new Reflection();
					reflection.slaveSkeleton = slaveSkeleton;
					reflection.parentSkeleton = parentSkeleton;
					reflection.parentTransform = playerCachedTransform;
					reflections.Add(reflection);
				}
				else
				{
					// Known reflection: reuse it, and re-enable it if it was hidden on an earlier
					// frame.
					slaveSkeleton = reflection.slaveSkeleton;
					if (!slaveSkeleton.gameObject.activeSelf)
					{
						slaveSkeleton.gameObject.SetActive(true);
					}
				}
				
				// Mirrors the height about the plane: plane y = 2 and player y = 3 give delta 1,
				// which places the reflection at y = 1. x and z follow the player.
				var delta = playerCachedTransform.localPosition.y - this.transform.position.y;
				slaveSkeleton.transform.position = new Vector3(playerCachedTransform.localPosition.x, this.transform.position.y - delta, playerCachedTransform.localPosition.z);
				slaveSkeleton.transform.localRotation = heroBrain.heroAnimation.transform.rotation;
				// Tint is copied every frame so that colour changes on the parent show in the
				// reflection.
				slaveSkeleton.Skeleton.R = slaveSkeleton.parentAnimation.Skeleton.R;
				slaveSkeleton.Skeleton.G = slaveSkeleton.parentAnimation.Skeleton.G;
				slaveSkeleton.Skeleton.B = slaveSkeleton.parentAnimation.Skeleton.B;
				slaveSkeleton.Skeleton.A = slaveSkeleton.parentAnimation.Skeleton.A;
			}
		}

		// Same flow as for players, but bounds and placement use the enemy's world position, and
		// the skeleton comes from its enemyAnimation.
		if (reflectEnemies)
		{
			for (int i = 0; i < AIBlackboard.Instance.Enemies.Count; ++i)
			{
				var enemy = AIBlackboard.Instance.Enemies[i];
				
				if (enemy.transform.position.x < this.transform.position.x-width*0.5f ||
					enemy.transform.position.x > this.transform.position.x+width*0.5f ||
					enemy.transform.position.z < this.transform.position.z-depth*0.5f ||
					enemy.transform.position.z > this.transform.position.z+depth*0.5f)
				{
					Reflection hidden;
					if (GetReflection(enemy.gameObject, out hidden) && hidden.slaveSkeleton != null && hidden.slaveSkeleton.gameObject.activeSelf)
					{
						hidden.slaveSkeleton.gameObject.SetActive(false);
					}
					continue;
				}
				
				Reflection reflection;
				SlaveSkeletonAnimation slaveSkeleton = null;
				if (!GetReflection(enemy.gameObject, out reflection))
				{
					var parentSkeleton = enemy.enemyAnimation.spineAnimation;
					var go = new GameObject(enemy.name+" Reflection");
					slaveSkeleton = go.AddComponent<SlaveSkeletonAnimation>();
					slaveSkeleton.skeletonDataAsset = parentSkeleton.skeletonDataAsset;
					slaveSkeleton.parentAnimation = parentSkeleton;
					slaveSkeleton.initialSkinName = parentSkeleton.Skeleton.Skin == null ? string.Empty : parentSkeleton.Skeleton.Skin.Name;
					slaveSkeleton.renderer = parentSkeleton.GetComponent<Renderer>();
					slaveSkeleton.Reset();
					slaveSkeleton.Skeleton.R = parentSkeleton.Skeleton.R;
					slaveSkeleton.Skeleton.G = parentSkeleton.Skeleton.G;
					slaveSkeleton.Skeleton.B = parentSkeleton.Skeleton.B;
					slaveSkeleton.Skeleton.A = parentSkeleton.Skeleton.A;
					
					if (copyLayer)
					{
						slaveSkeleton.gameObject.layer = enemy.gameObject.layer;
					}
					else
					{
						slaveSkeleton.gameObject.layer = LayerMask.NameToLayer(defaultLayer);
					}
					slaveSkeleton.transform.parent = null;
					slaveSkeleton.transform.localScale = new Vector3(slaveSkeleton.transform.localScale.x, -slaveSkeleton.transform.localScale.y, slaveSkeleton.transform.localScale.z);
					
					reflection = new Reflection();
					reflection.slaveSkeleton = slaveSkeleton;
					reflection.parentSkeleton = parentSkeleton;
					reflection.parentTransform = enemy.transform;
					reflections.Add(reflection);
				}
				else
				{
					slaveSkeleton = reflection.slaveSkeleton;
					if (!slaveSkeleton.gameObject.activeSelf)
					{
						slaveSkeleton.gameObject.SetActive(true);
					}
				}
				
				var delta = enemy.transform.position.y - this.transform.position.y;
				slaveSkeleton.transform.position = new Vector3(enemy.transform.position.x, this.transform.position.y - delta, enemy.transform.position.z);
				slaveSkeleton.transform.localRotation = enemy.enemyAnimation.transform.rotation;
				slaveSkeleton.Skeleton.R = slaveSkeleton.parentAnimation.Skeleton.R;
				slaveSkeleton.Skeleton.G = slaveSkeleton.parentAnimation.Skeleton.G;
				slaveSkeleton.Skeleton.B = slaveSkeleton.parentAnimation.Skeleton.B;
				slaveSkeleton.Skeleton.A = slaveSkeleton.parentAnimation.Skeleton.A;
			}
		}

		// Drops entries whose character is gone; Unity reports a destroyed Transform as null. The
		// index only advances when nothing was removed, because RemoveAt shifts the next entry
		// into slot i.
		for (int i = 0; i < reflections.Count; )
		{
			if (reflections[i].parentTransform == null)
			{
				if (reflections[i].slaveSkeleton != null)
				{
					GameObject.Destroy(reflections[i].slaveSkeleton.gameObject);
				}
				reflections.RemoveAt(i);
			}
			else
			{
				++i;
			}
		}
	}

	/// <summary>
	/// Hides every live reflection while the plane is off; Update shows those still inside the
	/// footprint again once it runs.
	/// </summary>
	void OnDisable()
	{
		for (int i = 0; i < reflections.Count; ++i)
		{
			if (reflections[i].slaveSkeleton != null)
			{
				reflections[i].slaveSkeleton.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Draws the footprint's left and right edges as tall vertical lines, and the width-by-depth
	/// area as a flat box.
	/// </summary>
	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.blue;

		Gizmos.DrawLine(this.transform.position - Vector3.right*width*0.5f - Vector3.up*10, this.transform.position - Vector3.right*width*0.5f + Vector3.up*10);
		Gizmos.DrawLine(this.transform.position + Vector3.right*width*0.5f - Vector3.up*10, this.transform.position + Vector3.right*width*0.5f + Vector3.up*10);

		Gizmos.color = Color.white;
		Gizmos.DrawWireCube(this.transform.position, new Vector3(width, 0.1f, depth));
	}
}
