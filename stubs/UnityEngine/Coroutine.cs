// Stand-in for the Unity engine's coroutines and their waits: null (next frame),
// WaitForEndOfFrame, WaitForSeconds, WWW, AsyncOperation, a Coroutine or a nested IEnumerator.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		/// <summary>
		/// In this stub progress is 0 until isDone and then 1, whereas Unity reports values in
		/// between while the operation runs.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public bool allowSceneActivation { get; set; }

		public AsyncOperation()
		{
			allowSceneActivation = true;
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		private object waitingFor;
		private float waitUntil;

		internal MonoBehaviour Owner { get; private set; }
		internal bool IsDone { get; private set; }

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Owner = owner;
			stack.Push(routine);
		}

		internal void Stop()
		{
			IsDone = true;
			stack.Clear();
		}

		private bool Ready(bool endOfFrame)
		{
			object w = waitingFor;
			if(w is WaitForEndOfFrame) return endOfFrame;
			if(endOfFrame) return false;
			if(w == null) return true;
			if(w is WaitForSeconds) return Time.time >= waitUntil;
			if(w is Coroutine) return ((Coroutine)w).IsDone;
			if(w is AsyncOperation) return ((AsyncOperation)w).isDone;
			if(w is WWW) return ((WWW)w).isDone;
			return true;
		}

		/// <summary>Runs the routine up to its next wait, if the wait it stands on is over.</summary>
		internal void Resume(bool endOfFrame)
		{
			if(IsDone || !Ready(endOfFrame)) return;
			while(stack.Count > 0)
			{
				IEnumerator top = stack.Peek();
				if(!top.MoveNext())
				{
					stack.Pop();
					continue;
				}
				object y = top.Current;
				if(y is IEnumerator)
				{
					stack.Push((IEnumerator)y);
					continue;
				}
				waitingFor = y;
				if(y is WaitForSeconds) waitUntil = Time.time + ((WaitForSeconds)y).seconds;
				if(y is Coroutine && ((Coroutine)y).IsDone) continue;
				return;
			}
			IsDone = true;
		}
	}
}
