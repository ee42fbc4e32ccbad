using UnityEngine;

namespace Game.Tests.JobsWorld
{
	// The camera rig a level scene holds: CameraSystem with its three tk2d cameras (background,
	// oblique battlefield, foreground), their extra cameras and render callbacks, the scene image,
	// and the battlefield camera's follow.
	static class Levels
	{
		public static CameraSystem MakeCameraSystem()
		{
			GameObject go = WorldBuilder.Inactive("CameraSystem");
			CameraSystem cameras = WorldBuilder.Add<CameraSystem>(go);
			cameras.environmentCamera = Camera<tk2dCamera>(go, "Environment");
			cameras.obliqueCamera = Camera<tk2dCamera>(go, "Oblique");
			cameras.foregroundCamera = Camera<tk2dCamera>(go, "Foreground");
			cameras.environmentExtraCamera = Camera<Camera>(go, "EnvironmentExtra");
			cameras.obliqueExtraCamera = Camera<Camera>(go, "ObliqueExtra");
			cameras.foregroundExtraCamera = Camera<Camera>(go, "ForegroundExtra");
			cameras.sceneTextureCamera = Camera<Camera>(go, "SceneTexture");
			cameras.sceneImage = new GameObject("SceneImage").AddComponent<UnityEngine.UI.RawImage>();
			cameras.sceneImage.transform.SetParent(go.transform, false);
			cameras.shakeTarget = new GameObject("ShakeTarget").transform;
			cameras.shakeTarget.SetParent(go.transform, false);
			cameras.obliqueFocalPoint = new GameObject("FocalPoint").transform;
			cameras.obliqueFocalPoint.SetParent(go.transform, false);
			// The follow that moves the battlefield camera after its targets (none until given).
			LockedCameraFollow follow = cameras.obliqueCamera.gameObject.AddComponent<LockedCameraFollow>();
			follow.startupFollowObjects = new Transform[0];
			follow.collisionLayers = new string[0];
			go.SetActive(true);
			return cameras;
		}

		// The ground of a level: a box on the Default layer whose top is at y = 0.
		public static BoxCollider MakeFloor()
		{
			GameObject floor = new GameObject("Floor");
			floor.transform.position = new Vector3(0f, -0.5f, 0f);
			BoxCollider box = floor.AddComponent<BoxCollider>();
			box.size = new Vector3(100f, 1f, 20f);
			return box;
		}

		// A death starts a slowdown of the game's time scales (static in TimeUtils); the level's
		// ResetSlowdown puts them back, as a test's end must.
		public static void EndSlowdowns()
		{
			if (SingletonResource<SlowdownManager>.Exists)
			{
				SingletonResource<SlowdownManager>.Instance.Reset();
			}
		}

		static T Camera<T>(GameObject parent, string name) where T : Component
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			go.transform.localPosition = new Vector3(0f, 2f, -10f);
			Camera camera = go.AddComponent<Camera>();
			go.AddComponent<PreRenderEvent>();
			go.AddComponent<PostRenderEvent>();
			return typeof(T) == typeof(Camera) ? (T)(Component)camera : go.AddComponent<T>();
		}
	}
}
