// Stand-in for Unity's coroutines and yield instructions, resumed by the stand-in's loop on its simulated clock.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { Frame, Seconds, Realtime, EndOfFrame, FixedUpdate, Routine, Operation }

		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator root;
		internal readonly string methodName;
		internal bool done;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		Wait wait;
		int waitFrame;
		float resumeTime;
		Coroutine waitRoutine;
		AsyncOperation waitOperation;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			root = routine;
			this.methodName = methodName;
			stack.Push(routine);
		}

		internal void Finish()
		{
			done = true;
			stack.Clear();
		}

		internal bool Ready(Wait phase)
		{
			switch (wait)
			{
				case Wait.Frame:
					return phase == Wait.Frame && waitFrame < Time.frameCount;
				case Wait.Seconds:
					return phase == Wait.Frame && waitFrame < Time.frameCount && Time.time >= resumeTime;
				case Wait.Realtime:
					return phase == Wait.Frame && waitFrame < Time.frameCount && Time.realtimeSinceStartup >= resumeTime;
				case Wait.Routine:
					return phase == Wait.Frame && waitRoutine.done;
				case Wait.Operation:
					return phase == Wait.Frame && waitOperation.isDone;
				default:
					return phase == wait && waitFrame <= Time.frameCount;
			}
		}

		internal void Advance()
		{
			while (!done && stack.Count > 0)
			{
				IEnumerator top = stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish();
					return;
				}
				if (done)
					return;
				if (!more)
				{
					stack.Pop();
					continue;
				}
				object y = top.Current;
				waitFrame = Time.frameCount;
				if (y is WaitForSeconds)
				{
					wait = Wait.Seconds;
					resumeTime = Time.time + ((WaitForSeconds)y).m_Seconds;
					return;
				}
				if (y is WaitForEndOfFrame)
				{
					wait = Wait.EndOfFrame;
					return;
				}
				if (y is WaitForFixedUpdate)
				{
					wait = Wait.FixedUpdate;
					waitFrame = Time.frameCount + 1;
					return;
				}
				if (y is Coroutine)
				{
					waitRoutine = (Coroutine)y;
					if (waitRoutine.done)
						continue;
					wait = Wait.Routine;
					return;
				}
				if (y is AsyncOperation)
				{
					waitOperation = (AsyncOperation)y;
					wait = Wait.Operation;
					return;
				}
				if (y is IEnumerator)
				{
					stack.Push((IEnumerator)y);
					continue;
				}
				wait = Wait.Frame;
				return;
			}
			done = true;
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current { get { return null; } }

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public virtual void Reset()
		{
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_IsDone;
		internal float m_Progress;
		internal Action<AsyncOperation> m_Completed;
		internal int readyFrame;
		internal Action onFinish;

		public bool isDone { get { return m_IsDone; } }
		public float progress { get { return m_Progress; } }
		public bool allowSceneActivation { get; set; }

		public AsyncOperation()
		{
			allowSceneActivation = true;
		}

		internal void Complete()
		{
			if (m_IsDone)
				return;
			m_IsDone = true;
			m_Progress = 1f;
			if (m_Completed != null)
				m_Completed(this);
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;

		public Object asset { get { return m_Asset; } }
	}
}
