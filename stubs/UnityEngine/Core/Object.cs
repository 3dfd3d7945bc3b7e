// Stands in for Unity's UnityEngine.Object: destroyed objects compare equal to null,
// Instantiate copies object trees (see Cloning.cs), Destroy is deferred to the end of the frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int s_NextInstanceId = 1;

		internal bool m_Destroyed;
		internal bool m_DestroyQueued;
		string m_Name;
		int m_InstanceId;

		/// <summary>Gives an object made without its constructor an id of its own.</summary>
		internal void AssignId()
		{
			if (m_InstanceId == 0) m_InstanceId = s_NextInstanceId++;
		}

		/// <summary>A shallow copy with its own id, for Instantiate of an asset.</summary>
		internal Object MemberwiseCloneObject()
		{
			Object copy = (Object)MemberwiseClone();
			copy.m_InstanceId = s_NextInstanceId++;
			copy.m_Destroyed = false;
			copy.m_DestroyQueued = false;
			return copy;
		}

		public Object()
		{
			m_InstanceId = s_NextInstanceId++;
		}

		public string name {
			get { return GetObjectName(); }
			set { SetObjectName(value); }
		}

		internal virtual string GetObjectName() { return m_Name ?? ""; }
		internal virtual void SetObjectName(string value) { m_Name = value; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }

		public static implicit operator bool(Object exists) { return !IsNull(exists); }

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x), yNull = IsNull(y);
			if (xNull || yNull) return xNull && yNull;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (o == null && other != null && !(other is Object)) return false;
			return this == o;
		}

		public override int GetHashCode() { return m_InstanceId; }

		public override string ToString() { return IsNull(this) ? "null" : name + " (" + GetType().FullName + ")"; }

		#region Instantiate

		public static Object Instantiate(Object original)
		{
			return Cloning.Instantiate(original, null, false, null, null);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloning.Instantiate(original, null, false, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Cloning.Instantiate(original, parent, false, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Cloning.Instantiate(original, parent, worldPositionStays, null, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Cloning.Instantiate(original, parent, false, position, rotation);
		}

		#endregion

		#region Destroy

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			FrameDriver.QueueDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj)) return;
			// An object of a loaded asset is destroyed like any other in this stub, unlike Unity,
			// which refuses and logs an error unless assets may be destroyed.
			Lifecycle.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).gameObject;
			if (go != null) go.transform.root.gameObject.m_DontDestroyOnLoad = true;
		}

		#endregion

		#region Find

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in Lifecycle.FindSceneObjects(type, true)) return o;
			return null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> result = new List<T>();
			foreach (Object o in Lifecycle.FindSceneObjects(typeof(T), true)) result.Add((T)o);
			return result.ToArray();
		}

		#endregion
	}
}
