using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.Engine
{
	public class LoopRecorder : MonoBehaviour
	{
		public List<string> calls = new List<string>();

		void Awake() { calls.Add("Awake"); }
		void OnEnable() { calls.Add("OnEnable"); }
		void Update() { calls.Add("Update"); }
		void OnDestroy() { calls.Add("OnDestroy"); }

		IEnumerator Start()
		{
			calls.Add("Start");
			yield return new WaitForSeconds(1f);
			calls.Add("Waited " + Time.time.ToString("0.00"));
		}
	}

	public class PlayerLoopTests
	{
		public PlayerLoopTests()
		{
			PlayerLoop.Reset();
		}

		[Fact]
		public void StartRunsBeforeUpdateAndWaitForSecondsFollowsTimeScale()
		{
			LoopRecorder r = new GameObject("recorder").AddComponent<LoopRecorder>();
			Time.timeScale = 0.5f;

			PlayerLoop.Step();
			Assert.Equal(new[] { "Awake", "OnEnable", "Start", "Update" }, r.calls);
			Assert.True(PlayerLoop.RunUntil(() => r.calls.Exists(c => c.StartsWith("Waited")), 300));
			Assert.Equal(2f, Time.realtimeSinceStartup, 1);
		}

		[Fact]
		public void DestroyTakesEffectAtTheEndOfTheFrame()
		{
			LoopRecorder r = new GameObject("recorder").AddComponent<LoopRecorder>();
			Object.Destroy(r.gameObject);

			Assert.True(r != null);
			PlayerLoop.Step();
			Assert.True(r == null);
			Assert.Equal("OnDestroy", r.calls[r.calls.Count - 1]);
			Assert.Null(Object.FindObjectOfType<LoopRecorder>());
		}
	}
}
