// Stands in for Unity's UnityEngine.Events (UnityAction delegates, UnityEventBase, UnityEvent and its generic forms): listeners are kept and Invoke runs them.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
	public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

	/// <summary>Keeps the runtime listeners of an event in the order they were added.</summary>
	[Serializable]
	public abstract class UnityEventBase
	{
		internal readonly List<Delegate> listeners = new List<Delegate>();

		internal void AddDelegate(Delegate call) { if (call != null) listeners.Add(call); }
		internal void RemoveDelegate(Delegate call) {
			int index = listeners.FindIndex(d => d.Equals(call));
			if (index >= 0) listeners.RemoveAt(index);
		}
		/// <summary>A copy, so a listener may add or remove listeners while the event runs.</summary>
		internal Delegate[] Snapshot() { return listeners.ToArray(); }

		public void RemoveAllListeners() { listeners.Clear(); }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddDelegate(call); }
		public void RemoveListener(UnityAction call) { RemoveDelegate(call); }
		public void Invoke() {
			foreach (Delegate d in Snapshot()) ((UnityAction)d)();
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void Invoke(T0 arg0) {
			foreach (Delegate d in Snapshot()) ((UnityAction<T0>)d)(arg0);
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2> call) { AddDelegate(call); }
		public void Invoke(T0 arg0, T1 arg1, T2 arg2) {
			foreach (Delegate d in Snapshot()) ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2);
		}
	}
}
