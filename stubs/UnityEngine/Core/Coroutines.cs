// Stands in for Unity's coroutine scheduler and Invoke timers (run each frame by FrameDriver).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Coroutines
	{
		internal enum WaitKind
		{
			None,
			NextFrame,
			Seconds,
			EndOfFrame,
			Custom,
			Coroutine,
			Async
		}

		static readonly List<Coroutine> s_Running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine co = new Coroutine();
			co.m_Owner = owner;
			co.m_Routine = routine;
			co.m_MethodName = methodName;
			co.m_Stack.Push(routine);
			s_Running.Add(co);
			Advance(co);
			return co;
		}

		/// <summary>Runs the coroutine until it yields something to wait on, or ends.</summary>
		static void Advance(Coroutine co)
		{
			while (!co.m_Done) {
				IEnumerator top = co.m_Stack.Peek();
				bool moved;
				try {
					moved = top.MoveNext();
				} catch (Exception e) {
					Debug.LogException(e);
					Finish(co);
					return;
				}
				if (co.m_Done) return;
				if (!moved) {
					co.m_Stack.Pop();
					if (co.m_Stack.Count == 0) {
						Finish(co);
						return;
					}
					continue;
				}
				object y = top.Current;
				co.m_WaitFrame = Time.frameCount;
				co.m_WaitObject = y;
				if (y == null) {
					co.m_Wait = WaitKind.NextFrame;
				} else if (y is WaitForSeconds) {
					co.m_Wait = WaitKind.Seconds;
					co.m_WaitUntil = Time.time + ((WaitForSeconds)y).m_Seconds;
				} else if (y is WaitForEndOfFrame) {
					co.m_Wait = WaitKind.EndOfFrame;
				} else if (y is Coroutine) {
					co.m_Wait = WaitKind.Coroutine;
				} else if (y is AsyncOperation) {
					co.m_Wait = WaitKind.Async;
				} else if (y is CustomYieldInstruction) {
					if (!((CustomYieldInstruction)y).keepWaiting) continue;
					co.m_Wait = WaitKind.Custom;
				} else if (y is IEnumerator) {
					co.m_Stack.Push((IEnumerator)y);
					continue;
				} else {
					co.m_Wait = WaitKind.NextFrame;
				}
				return;
			}
		}

		static bool Ready(Coroutine co)
		{
			switch (co.m_Wait) {
				case WaitKind.NextFrame:
					return Time.frameCount > co.m_WaitFrame;
				case WaitKind.Seconds:
					return Time.frameCount > co.m_WaitFrame && Time.time >= co.m_WaitUntil;
				case WaitKind.Custom:
					return Time.frameCount > co.m_WaitFrame && !((CustomYieldInstruction)co.m_WaitObject).keepWaiting;
				case WaitKind.Coroutine:
					return ((Coroutine)co.m_WaitObject).m_Done;
				case WaitKind.Async:
					return ((AsyncOperation)co.m_WaitObject).isDone;
				default:
					return false;
			}
		}

		/// <summary>Resumes the coroutines whose wait is over; endOfFrame resumes those waiting for the end of the frame.</summary>
		internal static void Tick(bool endOfFrame)
		{
			foreach (Coroutine co in s_Running.ToArray()) {
				if (co.m_Done) continue;
				if (co.m_Owner == null) {
					Finish(co);
					continue;
				}
				bool ready = endOfFrame ? co.m_Wait == WaitKind.EndOfFrame : Ready(co);
				if (!ready) continue;
				co.m_Wait = WaitKind.None;
				co.m_WaitObject = null;
				Advance(co);
			}
		}

		static void Finish(Coroutine co)
		{
			co.m_Done = true;
			co.m_Stack.Clear();
			s_Running.Remove(co);
		}

		internal static void Stop(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine co in s_Running.ToArray()) {
				if (ReferenceEquals(co.m_Owner, owner) && ReferenceEquals(co.m_Routine, routine)) Finish(co);
			}
		}

		internal static void Stop(MonoBehaviour owner, Coroutine routine)
		{
			if (!routine.m_Done && ReferenceEquals(routine.m_Owner, owner)) Finish(routine);
		}

		internal static void StopByName(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine co in s_Running.ToArray()) {
				if (ReferenceEquals(co.m_Owner, owner) && co.m_MethodName == methodName) Finish(co);
			}
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine co in s_Running.ToArray()) {
				if (ReferenceEquals(co.m_Owner, owner)) Finish(co);
			}
		}

		internal static void Clear()
		{
			foreach (Coroutine co in s_Running.ToArray()) Finish(co);
			s_Running.Clear();
		}
	}

	internal static class Invokes
	{
		sealed class Entry
		{
			public MonoBehaviour Owner;
			public string Method;
			public float Time;
			public float Repeat;
			public bool Cancelled;
			public int Frame;
		}

		static readonly List<Entry> s_Entries = new List<Entry>();

		internal static void Add(MonoBehaviour owner, string methodName, float delay, float repeat)
		{
			Entry e = new Entry();
			e.Owner = owner;
			e.Method = methodName;
			e.Time = UnityEngine.Time.time + delay;
			e.Repeat = repeat;
			e.Frame = UnityEngine.Time.frameCount;
			s_Entries.Add(e);
		}

		internal static void Cancel(MonoBehaviour owner, string methodName)
		{
			foreach (Entry e in s_Entries.ToArray()) {
				if (ReferenceEquals(e.Owner, owner) && (methodName == null || e.Method == methodName)) {
					e.Cancelled = true;
					s_Entries.Remove(e);
				}
			}
		}

		internal static bool IsInvoking(MonoBehaviour owner, string methodName)
		{
			foreach (Entry e in s_Entries) {
				if (!e.Cancelled && ReferenceEquals(e.Owner, owner) && (methodName == null || e.Method == methodName)) return true;
			}
			return false;
		}

		internal static void Tick()
		{
			float now = UnityEngine.Time.time;
			foreach (Entry e in s_Entries.ToArray()) {
				if (e.Cancelled) continue;
				if (e.Owner.m_Destroyed) {
					e.Cancelled = true;
					s_Entries.Remove(e);
					continue;
				}
				if (now < e.Time || UnityEngine.Time.frameCount <= e.Frame) continue;
				if (e.Repeat < 0f) {
					e.Cancelled = true;
					s_Entries.Remove(e);
				} else {
					e.Time += e.Repeat > 0f ? e.Repeat : 0f;
					if (e.Time < now && e.Repeat > 0f) e.Time = now + e.Repeat;
				}
				if (!Messages.Send(e.Owner, e.Method)) {
					Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called.");
				}
			}
		}

		internal static void Clear()
		{
			s_Entries.Clear();
		}
	}
}
