// Stands in for Unity's UnityEngine.GameObject: a node of the object tree holding components.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		/// <summary>Root of a loaded asset (a placeholder prefab); it and its children are not in the scene.</summary>
		internal bool m_IsAsset;
		/// <summary>Set while a copy is built, so no message runs before the whole tree exists.</summary>
		internal bool m_Building;
		/// <summary>A placeholder prefab or a copy of one: a missing component asked for is added.</summary>
		internal bool m_Placeholder;
		internal bool m_DontDestroyOnLoad;
		string m_Tag = "Untagged";

		public GameObject() : this(null, null) { }

		public GameObject(string name) : this(name, null) { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name ?? "New Game Object";
			bool rect = false;
			if (components != null) {
				foreach (Type t in components) {
					if (t == typeof(RectTransform)) rect = true;
				}
			}
			m_Transform = rect ? new RectTransform() : new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			Lifecycle.Register(this);
			if (components != null) {
				foreach (Type t in components) {
					if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
				}
			}
		}

		public Transform transform { get { return m_Transform; } }

		public GameObject gameObject { get { return this; } }

		/// <summary>
		/// Any int is stored here, while Unity rejects a layer outside the range 0 to 31 with an
		/// error.
		/// </summary>
		public int layer { get; set; }

		public string tag {
			get { return m_Tag; }
			// Any name is kept here, and null or empty becomes Untagged, while Unity throws for a
			// tag that is not defined in its tag manager.
			set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}

		public bool CompareTag(string tag) { return m_Tag == tag; }

		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy {
			get {
				if (m_Destroyed) return false;
				GameObject go = this;
				while (true) {
					if (!go.m_ActiveSelf || go.m_Building) return false;
					Transform p = go.m_Transform.m_Parent;
					if (p == null) return !go.m_IsAsset;
					go = p.m_GameObject;
				}
			}
		}

		/// <summary>True for objects of a loaded asset (not part of the scene).</summary>
		internal bool IsAssetObject {
			get {
				GameObject go = this;
				while (go.m_Transform.m_Parent != null) go = go.m_Transform.m_Parent.m_GameObject;
				return go.m_IsAsset;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			bool before = activeInHierarchy;
			m_ActiveSelf = value;
			Lifecycle.OnHierarchyActiveChanged(this, before);
		}

		public static GameObject Find(string name)
		{
			return Lifecycle.FindGameObject(name);
		}

		#region Components

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			return Lifecycle.AddComponent(this, componentType, true);
		}

		internal Component FindComponent(Type type)
		{
			for (int i = 0; i < m_Components.Count; i++) {
				Component c = m_Components[i];
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
			}
			return null;
		}

		internal Component GetOrAddPlaceholder(Type type)
		{
			Component c = FindComponent(type);
			if (c == null && m_Placeholder && !m_Destroyed && type == typeof(RectTransform)) return Lifecycle.ReplaceWithRectTransform(this);
			if (c == null && m_Placeholder && !m_Destroyed && PrefabPlaceholders.CanAdd(type)) {
				c = PrefabPlaceholders.AddFilled(this, type);
			}
			return c;
		}

		/// <summary>
		/// Unity gives null for a missing component, but here a placeholder object may get one
		/// added through GetOrAddPlaceholder, and asking for a RectTransform replaces its
		/// Transform.
		/// </summary>
		public T GetComponent<T>()
		{
			object c = GetOrAddPlaceholder(typeof(T));
			return c == null ? default(T) : (T)c;
		}

		public Component GetComponent(Type type)
		{
			return GetOrAddPlaceholder(type);
		}

		public Component GetComponent(string type)
		{
			for (int i = 0; i < m_Components.Count; i++) {
				Component c = m_Components[i];
				if (!c.m_Destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> result = new List<T>();
			GetComponents<T>(result);
			return result.ToArray();
		}

		public void GetComponents<T>(List<T> results)
		{
			results.Clear();
			foreach (Component c in m_Components) {
				if (!c.m_Destroyed && c is T) results.Add((T)(object)c);
			}
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			object c = GetComponentInChildren(typeof(T), includeInactive);
			return c == null ? default(T) : (T)c;
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return null;
			Component c = FindComponent(type);
			if (c != null) return c;
			foreach (Transform child in m_Transform.m_Children.ToArray()) {
				if (child.m_Destroyed) continue;
				c = child.m_GameObject.GetComponentInChildren(type, includeInactive);
				if (c != null) return c;
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> result = new List<T>();
			GetComponentsInChildren<T>(includeInactive, result);
			return result.ToArray();
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
		{
			results.Clear();
			foreach (Component c in CollectInChildren(typeof(T), includeInactive)) results.Add((T)(object)c);
		}

		List<Component> CollectInChildren(Type type, bool includeInactive)
		{
			List<Component> result = new List<Component>();
			Collect(this, type, includeInactive, result);
			return result;
		}

		static void Collect(GameObject go, Type type, bool includeInactive, List<Component> result)
		{
			if (go.m_Destroyed) return;
			if (!includeInactive && !go.activeInHierarchy) return;
			foreach (Component c in go.m_Components) {
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) result.Add(c);
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray()) {
				Collect(child.m_GameObject, type, includeInactive, result);
			}
		}

		public T GetComponentInParent<T>()
		{
			object c = GetComponentInParent(typeof(T));
			return c == null ? default(T) : (T)c;
		}

		public Component GetComponentInParent(Type type)
		{
			Transform t = m_Transform;
			while (t != null) {
				GameObject go = t.m_GameObject;
				if (go.activeInHierarchy) {
					Component c = go.FindComponent(type);
					if (c != null) return c;
				}
				t = t.m_Parent;
			}
			return null;
		}

		#endregion

		#region Messages

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in m_Components.ToArray()) {
				if (c.m_Destroyed || !(c is MonoBehaviour)) continue;
				if (Messages.InvokeWithArgument(c, methodName, value)) received = true;
			}
			if (!received && options == SendMessageOptions.RequireReceiver) {
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		#endregion
	}
}
