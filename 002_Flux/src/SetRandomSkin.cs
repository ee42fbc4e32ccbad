using System;
using UnityEngine;
using Spine;

public class SetRandomSkin : MonoBehaviour {
	public SkeletonAnimation skeletonAnimation;
	public string[] skins;

	/// <summary>
	/// Shared by every instance so skin picks are drawn from one deck.
	/// </summary>
	static RandomDeck randomDeck = null;
	
	private bool hasSetSkin = false;

	public bool forceUpdateAllSkeletonSkins = true;
	
	public bool updateProfileImage;
	public string[] profileImageNames;

	public bool updateDismemberPrefabs;
	public DismemberReplacement[] dismemberReplacements;
	
	public bool updateDrops;
	public GameObject[] dropPrefabs;

	void Update () {
		// Waits until Spine has built the skeleton, then runs once.
		if(!hasSetSkin && skins.Length > 0 && skeletonAnimation.Skeleton != null) {
			if(randomDeck == null) {
				randomDeck = new RandomDeck(10);
				randomDeck.Shuffle();
			}
			
			hasSetSkin = true;
			
			// Value times length, floored (Value 1 stays on the last skin), so the skins share the
			// deck's cards about equally; with 4 skins and Value 0.5, index is 2.
			int index = Mathf.Min(Mathf.FloorToInt(randomDeck.Value * skins.Length), skins.Length - 1);
			skeletonAnimation.skeleton.SetSkin(skins[index]);
			
			if(forceUpdateAllSkeletonSkins) {
				SkeletonAnimation[] allSkeletonAnimations = gameObject.GetComponentsInChildren<SkeletonAnimation>();
				
				for(int i = 0; i < allSkeletonAnimations.Length; i++) {
					if(allSkeletonAnimations[i] != skeletonAnimation) {
						allSkeletonAnimations[i].skeleton.SetSkin(skins[index]);
					}
				}
			}
			
			// The same index picks the profile image, the gore prefabs and the drop, so those
			// arrays must line up with skins.
			if(updateProfileImage && index < profileImageNames.Length) {
				EnemyBrain brain = this.GetComponent<EnemyBrain>();
				
				if(brain != null) {
					brain.profileImageName = profileImageNames[index];
				}
			}
			
			if(updateDismemberPrefabs) {			
				EnemyBrain brain = this.GetComponent<EnemyBrain>();
				
				if(brain != null) {
					//Foreach dismember replacement (all keys)
					for(int i = 0; i < dismemberReplacements.Length; i++) {
						//Search for it in each dismember slot
						for(int x = 0; x < brain.dismemberSlots.Length; x++) {
							for(int y = 0; y < brain.dismemberSlots[x].dismembers.Length; y++) {
								//If we find it replace it with the gore prefab which corresponds to the index of the skins array
								if(brain.dismemberSlots[x].dismembers[y].prefab == dismemberReplacements[i].keyPrefab) {
									// Each key prefab is swapped in every dismember slot where it
									// appears.
									brain.dismemberSlots[x].dismembers[y].prefab = dismemberReplacements[i].gorePrefabs[index];
								}
							}
						}
					}
				}
			}
			
			if(updateDrops && dropPrefabs.Length > 0) {
				EnemyBrain brain = this.GetComponent<EnemyBrain>();
				
				if(brain != null) {
					// Only the first drop entry is replaced.
					brain.drops[0].prefab = dropPrefabs[index];
				}
			}
		}
	}
	
	[System.Serializable]
	public class DismemberReplacement {
		public GameObject keyPrefab;
		public GameObject[] gorePrefabs;
	}
}
