using Spine.Unity;
using UnityEngine;

namespace Game.Tests.JobsWorld
{
	// A hero as its prefab holds it: the brain with its controller, input, vitals, Spine animation
	// controller and a kinematic body on one object, the child objects its fields name, and a body
	// DamageZone ("Body") on the DamageTrigger layer.
	static class Heroes
	{
		public static HeroBrain Make(string name, int playerNum, Vector3 position)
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
			GameObject body = WorldBuilder.Inactive("Body", go.transform);
			body.layer = LayerMask.NameToLayer("DamageTrigger");
			body.AddComponent<BoxCollider>();
			WorldBuilder.Add<DamageZone>(body);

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
			go.SetActive(true);
			skeleton.Reset();
			return brain;
		}
	}
}
