// Stands in for Unity's UnityEngine.MonoBehaviour: coroutines and Invoke by method name (run by FrameDriver).
using System;
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken;
		internal bool m_Started;
		internal bool m_EnableCalled;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutines.Start(this, routine, null);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			if (routine != null) Coroutines.Stop(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null) Coroutines.Stop(this, routine);
		}

		public void StopCoroutine(string methodName)
		{
			Coroutines.StopByName(this, methodName);
		}

		public void StopAllCoroutines()
		{
			Coroutines.StopAll(this);
		}

		public void Invoke(string methodName, float time)
		{
			Invokes.Add(this, methodName, time, -1f);
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Invokes.Add(this, methodName, time, repeatRate);
		}

		public void CancelInvoke(string methodName)
		{
			Invokes.Cancel(this, methodName);
		}

		public bool IsInvoking(string methodName)
		{
			return Invokes.IsInvoking(this, methodName);
		}
	}

	public class ScriptableObject : Object
	{
		public ScriptableObject() { }

		public static ScriptableObject CreateInstance(string className)
		{
			foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
				foreach (Type t in SafeTypes(a)) {
					if ((t.Name == className || t.FullName == className) && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
				}
			}
			return null;
		}

		static Type[] SafeTypes(System.Reflection.Assembly a)
		{
			try {
				return a.GetTypes();
			} catch (System.Reflection.ReflectionTypeLoadException e) {
				return Array.FindAll(e.Types, t => t != null);
			}
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			Messages.Send(so, "Awake");
			Messages.Send(so, "OnEnable");
			return so;
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}
	}
}
