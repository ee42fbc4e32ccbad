using Spine.Unity;
using UnityEngine;
using UnityEngine.StandIn;

namespace Game.Tests.JobsWorld
{
	// A hero as its prefab holds it: the brain with its controller, input, vitals, Spine animation
	// controller and a kinematic body on one object, the child objects its fields name, and a body
	// DamageZone ("Body"), a trigger on the DamageTrigger layer.
	static class Heroes
	{
		public static HeroBrain Make(string name, int playerNum, Vector3 position)
		{
			HeroBrain brain = Build(name, playerNum, position);
			brain.gameObject.SetActive(true);
			brain.heroAnimation.spineAnimation.Reset();
			return brain;
		}

		// The character's prefab (kept inactive) where LevelController.AddPlayer loads it, for the
		// level to spawn.
		public static HeroBrain Prefab(PlayerCharacter character)
		{
			HeroBrain brain = Build("PlayerCharacter-" + character, 0, Vector3.zero);
			brain.playerCharacterType = character;
			AssetFiles.AddPrefab("Characters/PlayerCharacter-" + character, brain.gameObject);
			return brain;
		}

		// The level spawns the character's prefab in slot 0.
		public static HeroBrain Spawn(LevelController level, PlayerCharacter character)
		{
			level.SpawnPlayer(0, character, true, Vector3.zero);
			return level.players[0];
		}

		// A character's body DamageZone, a trigger on the layer attack zones search.
		public static DamageZone Body(Transform character)
		{
			GameObject body = WorldBuilder.Inactive("Body", character);
			body.layer = LayerMask.NameToLayer("DamageTrigger");
			body.AddComponent<BoxCollider>().isTrigger = true;
			return WorldBuilder.Add<DamageZone>(body);
		}

		static HeroBrain Build(string name, int playerNum, Vector3 position)
		{
			GameObject go = WorldBuilder.Inactive(name);
			go.tag = "Player";
			go.transform.position = position;
			go.AddComponent<Rigidbody>().isKinematic = true;
			Vitals vitals = WorldBuilder.Add<Vitals>(go);
			RaycastCharacterController controller = WorldBuilder.Add<RaycastCharacterController>(go);
			HeroCharacterInput input = WorldBuilder.Add<HeroCharacterInput>(go);
			input.playerNum = playerNum;

			GameObject animated = WorldBuilder.Inactive("Animated", go.transform);
			SkeletonAnimation skeleton = WorldBuilder.Add<SkeletonAnimation>(animated);
			skeleton.skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
			HeroSpineAnimationController animation = WorldBuilder.Add<HeroSpineAnimationController>(go);
			animation.spineAnimation = skeleton;
			animation.characterController = controller;
			animation.vitals = vitals;

			GameObject overlap = WorldBuilder.Inactive("Overlap", go.transform);
			MeshRenderer overlapRenderer = overlap.AddComponent<MeshRenderer>();
			GameObject grapple = WorldBuilder.Inactive("Grapple", go.transform);
			GameObject body = Body(go.transform).gameObject;

			HeroBrain brain = WorldBuilder.Add<HeroBrain>(go);
			brain.characterController = controller;
			brain.characterInput = input;
			brain.heroAnimation = animation;
			brain.animatedObject = animated.transform;
			brain.overlapSpineRenderer = overlapRenderer;
			brain.grappleZone = WorldBuilder.Add<GrappleZone>(grapple);
			brain.speechBubblePrefab = new GameObject("SpeechBubble");
			animation.brain = brain;
			animated.SetActive(true);
			overlap.SetActive(true);
			grapple.SetActive(true);
			body.SetActive(true);
			return brain;
		}
	}
}
