using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Spine.Unity;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.JobsWorld
{
	// J22: a level's world objects on its clock and dice: an effect's timed end under the last-life
	// slowdown, a bystander's waypoint route, an object follow, and the enemies' skins drawn from
	// the shared deck.
	public class WorldObjectTests : System.IDisposable
	{
		public WorldObjectTests()
		{
			PlayerLoop.Reset();
		}

		public void Dispose()
		{
			Levels.EndSlowdowns();
			GameStatics.ResetTime();
		}

		// The last-life slowdown slows Unity's time scale, and with it what counts in Global time.
		[Fact]
		public void AnEffectsTimedEndIsSlowedByTheLastLifeSlowdown()
		{
			TimedDestroy effect = new GameObject("Effect").AddComponent<TimedDestroy>();
			SingletonResource<SlowdownManager>.Instance.StartSlowdown(0.5f, 3f);
			PlayerLoop.RunFrames(90);
			Assert.False(effect == null);
			Assert.True(PlayerLoop.RunUntil(() => effect == null, 40));
		}

		// A route without loop ends at its last waypoint: done there, the bystander idles.
		[Fact]
		public void ABystanderOnARouteWithoutLoopStaysAtItsLastWaypoint()
		{
			Levels.MakeFloor();
			GameObject go = WorldBuilder.Inactive("Bystander");
			SequenceCharacterBrain brain = WorldBuilder.Add<SequenceCharacterBrain>(go);
			brain.animController = WorldBuilder.Add<BackgroundCharacterSpineAnimationController>(WorldBuilder.Inactive("Animation"));
			brain.animatedObject = new GameObject("Animated").transform;
			brain.waypointRadius = 0f;
			Transform end = new GameObject("End").transform;
			end.position = new Vector3(3f, 0f, 0f);
			brain.waypoints = new[]
			{
				new SequenceCharacterBrain.SequenceWaypoint { rootPt = new GameObject("Start").transform },
				new SequenceCharacterBrain.SequenceWaypoint { rootPt = end, waypointType = SequenceCharacterBrain.WaypointType.Animation }
			};
			go.SetActive(true);
			PlayerLoop.RunFrames(100);
			Assert.InRange(go.transform.position.x, 2.9f, 3.1f);
		}

		[Fact]
		public void ASmoothFollowFollowsItsObjectsAlongX()
		{
			Transform hero = new GameObject("Hero").transform;
			hero.position = new Vector3(4f, 7f, 0f);
			GameObject go = WorldBuilder.Inactive("Follow");
			WorldBuilder.Add<SmoothObjectFollow>(go).startupFollowObjects = new[] { hero };
			go.SetActive(true);
			PlayerLoop.Step();
			Assert.Equal((4f + 3f) * 0.815f, go.transform.localPosition.x, 4);
		}

		// A new pass of a deck never starts with the card the last pass ended on.
		[Fact]
		public void ADeckPassNeverStartsWithTheLastPassesCard()
		{
			RandomDeck deck = new RandomDeck(2);
			int last = deck.IntValue;
			for (int i = 0; i < 40; i++)
			{
				int next = deck.IntValue;
				Assert.NotEqual(last, next);
				last = next;
			}
		}

		// Ten enemies draw the ten cards of a new deck: each of two skins is worn by five.
		[Fact]
		public void EnemiesDrawingAWholeDeckWearEachSkinAsOften()
		{
			typeof(SetRandomSkin).GetField("randomDeck", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			List<SkeletonAnimation> skeletons = new List<SkeletonAnimation>();
			for (int i = 0; i < 10; i++)
			{
				SkeletonAnimation skeleton = new GameObject("Enemy").AddComponent<SkeletonAnimation>();
				skeleton.skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
				skeleton.Reset();
				SetRandomSkin skin = WorldBuilder.Add<SetRandomSkin>(skeleton.gameObject);
				skin.skeletonAnimation = skeleton;
				skin.skins = new[] { "Red", "Blue" };
				skeletons.Add(skeleton);
			}
			PlayerLoop.Step();
			Assert.Equal(5, skeletons.Count(s => s.skeleton.Skin.Name == "Blue"));
		}
	}
}
