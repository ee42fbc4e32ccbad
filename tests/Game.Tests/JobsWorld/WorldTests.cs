using System;
using System.IO;
using Game.Tests.JobsPlay;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.JobsWorld
{
	// J22: level scripting as a level scene joins it: trigger zones with filters feed an aggregate
	// trigger whose handler writes a trigger property; a kill zone kills the hero who falls in (in
	// these two the physics engine's OnTriggerEnter call is made by the test); a hero who walks into
	// a zone gets it from the stand-in's physics and sets an unlock.
	public class WorldTests : IDisposable
	{
		readonly string persistent = SceneBuilder.FreshDataPath();

		public WorldTests()
		{
			PlayerLoop.Reset();
			Application.persistentDataPath = persistent;
		}

		public void Dispose()
		{
			Levels.EndSlowdowns();
			GlobalVariables.pauseMenuActive = true;
			GameStatics.ClearUnlocks();
			SceneBuilder.CleanUp(persistent);
		}

		static TriggerZone Zone(string name)
		{
			GameObject go = WorldBuilder.Inactive(name);
			// Away from the hero: the test makes the calls.
			go.transform.position = new Vector3(10f, 0f, 0f);
			go.AddComponent<BoxCollider>();
			TriggerZone zone = WorldBuilder.Add<TriggerZone>(go);
			TagTriggerFilter filter = WorldBuilder.Add<TagTriggerFilter>(go);
			filter.tagName = "Player";
			zone.filters = new TriggerFilter[] { filter };
			go.SetActive(true);
			return zone;
		}

		[Fact]
		public void BothZonesEnteredByAPlayerFireTheAggregateAndItsHandler()
		{
			HeroBrain hero = Heroes.Make("Hero", 0, Vector3.zero);
			Collider heroBody = hero.transform.Find("Body").GetComponent<Collider>();
			TriggerZone left = Zone("Left");
			TriggerZone right = Zone("Right");

			GameObject logic = WorldBuilder.Inactive("GateLogic");
			AggregateTrigger both = WorldBuilder.Add<AggregateTrigger>(logic);
			both.sourceTriggers = new TriggerBase[] { left, right };
			both.aggregateType = AggregateTrigger.AggregateType.All;
			SetProperty handler = WorldBuilder.Add<SetProperty>(logic);
			handler.trigger = both;
			handler.propertyType = PlayerPrefs2.PropertyType.Int;
			handler.propertyName = "gate_opened";
			handler.intVal = 1;
			logic.SetActive(true);
			PlayerLoop.Step();
			UserProfile profile = Singleton<UserProfilesManager>.Instance.GetProfile(0);

			left.OnTriggerEnter(heroBody);
			GameObject crate = new GameObject("Crate");
			right.OnTriggerEnter(crate.AddComponent<BoxCollider>());
			Assert.True(left.HasFired);
			Assert.False(right.HasFired);
			Assert.False(profile.HasKey("__TRIGGER_PROPERTY_gate_opened"));

			right.OnTriggerEnter(heroBody);
			Assert.True(both.HasFired);
			Assert.Equal(1, profile.GetInt("__TRIGGER_PROPERTY_gate_opened", 0));
			PlayerLoop.Step();
			Assert.True(handler == null);
		}

		[Fact]
		public void AHeroWalkingIntoATabletZoneUnlocksTheTablet()
		{
			Levels.MakeCameraSystem();
			Levels.MakeFloor();
			HeroBrain hero = Heroes.Make("Hero", 0, Vector3.zero);
			GameObject go = WorldBuilder.Inactive("TabletZone");
			go.transform.position = new Vector3(3f, 1f, 0f);
			go.AddComponent<BoxCollider>().isTrigger = true;
			TriggerZone zone = WorldBuilder.Add<TriggerZone>(go);
			SetUnlock handler = WorldBuilder.Add<SetUnlock>(go);
			handler.trigger = zone;
			handler.key = "tablet_1_found";
			go.SetActive(true);
			UnlockManager.Instance.Init(Singleton<UserProfilesManager>.Instance.GetProfile(0));
			PlayerLoop.RunFrames(30);
			Assert.True(UnlockManager.Instance.IsLocked("tablet_1"));

			// Unpaused and free to move, as a running level leaves the game, the hero walks right on
			// the player's input.
			GlobalVariables.pauseMenuActive = false;
			GlobalVariables.canMove = true;
			InputState.SetAxis("Right", 1f);
			Assert.True(PlayerLoop.RunUntil(() => !UnlockManager.Instance.IsLocked("tablet_1"), 300));
			Assert.InRange(hero.transform.position.x, 1.5f, 2.5f);
		}

		// A repeatable timed zone fires once a stay, after its activation time, and again only after
		// the object enters anew.
		[Fact]
		public void ARepeatableTimedZoneFiresOnceAStay()
		{
			TimedTriggerZone zone = WorldBuilder.Add<TimedTriggerZone>(new GameObject("Altar"));
			zone.fireOnce = false;
			zone.activationTime = 0.5f;
			int fired = 0;
			zone.OnTriggered += (trigger, other, args) => fired++;
			Collider crate = new GameObject("Crate").AddComponent<BoxCollider>();

			zone.OnTriggerEnter(crate);
			PlayerLoop.RunFrames(60);
			Assert.Equal(1, fired);
			zone.OnTriggerEnter(crate);
			PlayerLoop.RunFrames(60);
			Assert.Equal(2, fired);
		}

		// A level trigger's BlackBars handler with animate off snaps the bars off screen: the upper
		// one above the top edge, the lower one below the bottom.
		[Fact]
		public void TheBlackBarsHandlerSnapsBothBarsOffScreen()
		{
			HUDController hud = SceneBuilder.Add<HUDController>("HUD");
			hud.parentCanvasRect.sizeDelta = new Vector2(1920f, 1080f);
			PlayerLoop.RunFrames(90);
			TriggerBase trigger = new GameObject("Outro").AddComponent<TriggerBase>();
			BlackBars bars = WorldBuilder.Add<BlackBars>(WorldBuilder.Inactive("HideBars"));
			bars.trigger = trigger;
			bars.active = false;
			bars.animate = false;
			bars.gameObject.SetActive(true);

			trigger.ForceTrigger(null);
			Assert.Equal(150f, hud.UpperBarPosition);
			Assert.Equal(150f, hud.LowerBarPosition);
		}

		[Fact]
		public void AKillZoneKillsAHeroWhoseBodyEntersIt()
		{
			HeroBrain hero = Heroes.Make("Hero", 0, Vector3.zero);
			PlayerLoop.RunFrames(2);
			KillZone pit = new GameObject("Pit").AddComponent<KillZone>();
			pit.killPlayers = true;

			pit.OnTriggerEnter(hero.transform.Find("Body").GetComponent<Collider>());
			Assert.True(hero.Vitals.IsDead);
			Assert.Equal(0f, hero.Vitals.Health);
		}
	}
}
