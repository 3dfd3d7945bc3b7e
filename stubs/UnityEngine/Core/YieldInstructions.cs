// Stands in for Unity's yield instructions: YieldInstruction, WaitForSeconds, WaitForSecondsRealtime,
// WaitForEndOfFrame, WaitForFixedUpdate, WaitUntil, WaitWhile, CustomYieldInstruction, Coroutine and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current { get { return null; } }

		public bool MoveNext() { return keepWaiting; }

		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float m_WaitUntilTime = -1f;

		public float waitTime { get; set; }

		public WaitForSecondsRealtime(float time) { waitTime = time; }

		public override bool keepWaiting {
			get {
				if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
				bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
				if (!wait) m_WaitUntilTime = -1f;
				return wait;
			}
		}

		public override void Reset() { m_WaitUntilTime = -1f; }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;

		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }

		public override bool keepWaiting { get { return !m_Predicate(); } }
	}

	/// <summary>
	/// This stub has only the implicit parameterless constructor and its predicate stays null, so
	/// reading keepWaiting throws. Unity's WaitWhile takes the predicate in its constructor and
	/// calls it each time it checks.
	/// </summary>
	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;

		public override bool keepWaiting { get { return m_Predicate(); } }
	}

	/// <summary>A running coroutine: a stack of enumerators, what it waits on, and its owner.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_MethodName;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal bool m_Done;
		internal Coroutines.WaitKind m_Wait;
		internal float m_WaitUntil;
		internal int m_WaitFrame;
		internal object m_WaitObject;

		internal Coroutine() { }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_IsDone;
		float m_Progress;

		public AsyncOperation() { }

		internal AsyncOperation(bool done) { m_IsDone = done; m_Progress = done ? 1f : 0f; }

		public bool isDone { get { return m_IsDone; } }
	}
}
