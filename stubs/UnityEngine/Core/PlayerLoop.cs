// Stand-in for the Unity player's frame loop: the Host and tests drive frames with Step, RunFrames and RunUntil.
using System;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
	public static class PlayerLoop
	{
		static readonly List<AsyncOperation> pending = new List<AsyncOperation>();

		/// True once Application.Quit has been called.
		public static bool QuitRequested { get; internal set; }

		internal static void AddPending(AsyncOperation op)
		{
			op.readyFrame = Time.frameCount + 1;
			pending.Add(op);
		}

		/// Runs one frame: pending loads, Start, FixedUpdate, trigger messages, Update, coroutines, Invoke, LateUpdate, end of frame, then due Destroys.
		public static void Step()
		{
			Time.Advance();
			foreach (AsyncOperation op in pending.ToArray())
			{
				if (op.readyFrame > Time.frameCount)
					continue;
				if (op.onFinish != null)
				{
					if (!op.allowSceneActivation)
					{
						op.m_Progress = 0.9f;
						continue;
					}
					op.onFinish();
				}
				pending.Remove(op);
				op.Complete();
			}
			Runtime.RunStarts();
			Runtime.RunMessage("FixedUpdate");
			Physics.RunTriggers();
			Runtime.RunCoroutines(Coroutine.Wait.FixedUpdate);
			Runtime.RunMessage("Update");
			Runtime.RunCoroutines(Coroutine.Wait.Frame);
			Runtime.RunInvokes();
			Runtime.RunMessage("LateUpdate");
			Runtime.RunCoroutines(Coroutine.Wait.EndOfFrame);
			Runtime.ProcessDestroyQueue();
			Input.EndFrame();
		}

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++)
				Step();
		}

		/// Steps until cond() holds (checked before each frame); false if maxFrames pass first.
		public static bool RunUntil(Func<bool> cond, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (cond())
					return true;
				Step();
			}
			return cond();
		}

		/// Destroys every object (no messages), and resets the clock, scene, input, loaded assets, the paths and the physics settings.
		public static void Reset()
		{
			Runtime.Reset();
			pending.Clear();
			Time.Reset();
			SceneManagement.SceneManager.ResetState();
			InputState.Clear();
			Application.ResetPaths();
			Resources.ResetState();
			QuitRequested = false;
			UnityEngine.Random.ResetSeed();
			Physics.ResetSettings();
		}
	}
}
