// Stands in for Unity's scene bookkeeping: the live objects, AddComponent, activation
// (Awake/OnEnable/OnDisable) and destruction (OnDestroy), as Unity runs them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Lifecycle
	{
		static readonly List<GameObject> s_Objects = new List<GameObject>();

		internal static void Register(GameObject go)
		{
			s_Objects.Add(go);
		}

		/// <summary>Live objects of the scene (not destroyed, not part of a loaded asset), in creation order.</summary>
		internal static IEnumerable<GameObject> SceneGameObjects()
		{
			foreach (GameObject go in s_Objects.ToArray()) {
				if (!go.m_Destroyed && !go.IsAssetObject) yield return go;
			}
		}

		internal static GameObject FindGameObject(string name)
		{
			if (name == null) return null;
			string[] parts = name.Trim('/').Split('/');
			string last = parts[parts.Length - 1];
			foreach (GameObject go in SceneGameObjects()) {
				if (go.name != last || !go.activeInHierarchy) continue;
				Transform t = go.transform;
				bool match = true;
				for (int i = parts.Length - 2; i >= 0; i--) {
					t = t.m_Parent;
					if (t == null || t.m_GameObject.name != parts[i]) { match = false; break; }
				}
				if (match && name.StartsWith("/") && t.m_Parent != null) match = false;
				if (match) return go;
			}
			return null;
		}

		internal static IEnumerable<Object> FindSceneObjects(Type type, bool activeOnly)
		{
			foreach (GameObject go in SceneGameObjects()) {
				if (activeOnly && !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) yield return go;
				foreach (Component c in go.m_Components.ToArray()) {
					if (c.m_Destroyed || !type.IsInstanceOfType(c)) continue;
					yield return c;
				}
			}
		}

		internal static int RootIndex(Transform t)
		{
			int i = 0;
			foreach (GameObject go in SceneGameObjects()) {
				if (go.transform.m_Parent != null) continue;
				if (ReferenceEquals(go.transform, t)) return i;
				i++;
			}
			return 0;
		}

		/// <summary>The live MonoBehaviours of the scene, in creation order.</summary>
		internal static List<MonoBehaviour> SceneBehaviours()
		{
			List<MonoBehaviour> result = new List<MonoBehaviour>();
			foreach (GameObject go in SceneGameObjects()) {
				foreach (Component c in go.m_Components) {
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb != null && !mb.m_Destroyed) result.Add(mb);
				}
			}
			return result;
		}

		#region AddComponent

		internal static Component AddComponent(GameObject go, Type type, bool runMessages)
		{
			// A destroyed object gives null here, unlike Unity, which throws
			// MissingReferenceException.
			if (go.m_Destroyed) return null;
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface) {
				Debug.LogError("AddComponent asking for invalid type " + (type == null ? "null" : type.Name));
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(type)) {
				if (type == typeof(RectTransform) && !(go.m_Transform is RectTransform)) return ReplaceWithRectTransform(go);
				return null;
			}
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				foreach (Type req in new Type[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 }) {
					if (req == null || go.FindComponent(req) != null) continue;
					if (req == typeof(RectTransform) && !(go.m_Transform is RectTransform)) { ReplaceWithRectTransform(go); continue; }
					if (req.IsAbstract || typeof(Transform).IsAssignableFrom(req)) continue;
					AddComponent(go, req, runMessages);
				}
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = go;
			go.m_Components.Add(c);
			if (runMessages) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && go.activeInHierarchy) Awake(mb);
			}
			return c;
		}

		internal static RectTransform ReplaceWithRectTransform(GameObject go)
		{
			Transform old = go.m_Transform;
			RectTransform rt = new RectTransform();
			rt.m_GameObject = go;
			rt.m_Parent = old.m_Parent;
			rt.m_LocalPosition = old.m_LocalPosition;
			rt.m_LocalRotation = old.m_LocalRotation;
			rt.m_LocalScale = old.m_LocalScale;
			rt.m_AnchoredPosition = new Vector2(old.m_LocalPosition.x, old.m_LocalPosition.y);
			if (old.m_Parent != null) {
				int i = old.m_Parent.m_Children.IndexOf(old);
				old.m_Parent.m_Children[i] = rt;
			}
			foreach (Transform child in old.m_Children) {
				child.m_Parent = rt;
				rt.m_Children.Add(child);
			}
			old.m_Children.Clear();
			old.m_Destroyed = true;
			go.m_Components[go.m_Components.IndexOf(old)] = rt;
			go.m_Transform = rt;
			return rt;
		}

		/// <summary>Awake, then OnEnable if the behaviour is enabled.</summary>
		static void Awake(MonoBehaviour mb)
		{
			if (!mb.m_Awoken) {
				mb.m_Awoken = true;
				Messages.Send(mb, "Awake");
			}
			if (!mb.m_Destroyed && mb.m_Enabled && !mb.m_EnableCalled && mb.m_GameObject.activeInHierarchy) {
				mb.m_EnableCalled = true;
				Messages.Send(mb, "OnEnable");
			}
		}

		#endregion

		#region Activation

		/// <summary>Runs Awake/OnEnable or OnDisable over the tree of go after its activeInHierarchy may have changed.</summary>
		internal static void OnHierarchyActiveChanged(GameObject go, bool before)
		{
			if (go.m_Destroyed) return;
			bool after = go.activeInHierarchy;
			if (before == after) return;
			if (after) Activate(go); else Deactivate(go);
		}

		/// <summary>Awake/OnEnable for every behaviour of the now active objects of the tree.</summary>
		internal static void Activate(GameObject go)
		{
			if (go.m_Destroyed || !go.activeInHierarchy) return;
			foreach (Component c in go.m_Components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed || !go.activeInHierarchy) continue;
				Awake(mb);
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray()) {
				Activate(child.m_GameObject);
			}
		}

		static void Deactivate(GameObject go)
		{
			if (go.m_Destroyed) return;
			foreach (Component c in go.m_Components.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed) continue;
				if (mb.m_EnableCalled) {
					mb.m_EnableCalled = false;
					Coroutines.StopAll(mb);
					Messages.Send(mb, "OnDisable");
				}
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray()) {
				Deactivate(child.m_GameObject);
			}
		}

		internal static void OnBehaviourEnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || mb.m_Destroyed || mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy) return;
			if (mb.m_Enabled) {
				if (!mb.m_Awoken) {
					Awake(mb);
				} else if (!mb.m_EnableCalled) {
					mb.m_EnableCalled = true;
					Messages.Send(mb, "OnEnable");
				}
			} else if (mb.m_EnableCalled) {
				mb.m_EnableCalled = false;
				Messages.Send(mb, "OnDisable");
			}
		}

		#endregion

		#region Destroy

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_Destroyed) return;
			GameObject go = obj as GameObject;
			if (go != null) {
				DestroyGameObject(go);
				return;
			}
			Component c = obj as Component;
			if (c != null) {
				if (c is Transform) {
					if (c.m_GameObject != null && !c.m_GameObject.m_Destroyed && ReferenceEquals(c.m_GameObject.m_Transform, c)) {
						Debug.LogError("Can't destroy Transform component of '" + c.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
					}
					return;
				}
				// A component that another component needs through RequireComponent is still
				// removed in this stub, unlike Unity, which logs an error and keeps it.
				DestroyComponent(c);
				if (c.m_GameObject != null) c.m_GameObject.m_Components.Remove(c);
				return;
			}
			if (obj is ScriptableObject) {
				Messages.Send(obj, "OnDisable");
				Messages.Send(obj, "OnDestroy");
			}
			obj.m_Destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null) {
				if (mb.m_EnableCalled) {
					mb.m_EnableCalled = false;
					Messages.Send(mb, "OnDisable");
				}
				Coroutines.StopAll(mb);
				Invokes.Cancel(mb, null);
				if (mb.m_Awoken) Messages.Send(mb, "OnDestroy");
				Coroutines.StopAll(mb);
			}
			c.m_Destroyed = true;
		}

		static void DestroyGameObject(GameObject go)
		{
			if (go.m_Destroyed) return;
			if (go.activeInHierarchy) Deactivate(go);
			DestroyTree(go);
			Transform t = go.m_Transform;
			if (t.m_Parent != null) {
				t.m_Parent.m_Children.Remove(t);
			}
		}

		static void DestroyTree(GameObject go)
		{
			if (go.m_Destroyed) return;
			foreach (Component c in go.m_Components.ToArray()) {
				if (!c.m_Destroyed && !(c is Transform)) DestroyComponent(c);
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray()) {
				DestroyTree(child.m_GameObject);
			}
			go.m_Transform.m_Destroyed = true;
			go.m_Destroyed = true;
			s_Objects.Remove(go);
		}

		/// <summary>Destroys every scene object now, for FrameDriver.Reset. Loaded assets outlive it, as assets outlive a
		/// scene in the engine, so a prefab the game keeps in a static field (GameResource.Trail) stays usable.</summary>
		internal static void DestroyAll()
		{
			foreach (GameObject go in s_Objects.ToArray()) {
				if (go.m_Destroyed || go.m_Transform.m_Parent != null || go.IsAssetObject) continue;
				DestroyGameObject(go);
			}
			foreach (GameObject go in s_Objects.ToArray()) {
				if (!go.IsAssetObject) go.m_Destroyed = true;
			}
			s_Objects.Clear();
		}

		#endregion
	}
}
