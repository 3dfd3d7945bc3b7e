// Stands in for Unity's Object.Instantiate: copies a GameObject tree with the same component types and the values of
// their serialized fields; references inside the copied tree point at the copies. Awake/OnEnable run on the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloning
	{
		/// <summary>
		/// Unity's serializer allows nesting up to 10 levels; this stub stops copying nested plain
		/// values deeper than 7.
		/// </summary>
		const int MaxDepth = 7;

		internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcRoot = original as GameObject;
			if (srcRoot == null && original is Component) srcRoot = ((Component)original).m_GameObject;
			if (srcRoot == null) return CloneAsset(original);

			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<GameObject> built = new List<GameObject>();
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CloneTree(srcRoot, map, built, pairs);
			root.name = srcRoot.name + "(Clone)";

			foreach (KeyValuePair<Component, Component> pair in pairs) {
				ISerializationCallbackReceiver rcv = pair.Key as ISerializationCallbackReceiver;
				if (rcv != null) rcv.OnBeforeSerialize();
				CopyFields(pair.Key, pair.Value, map);
				Behaviour sb = pair.Key as Behaviour;
				if (sb != null) ((Behaviour)pair.Value).m_Enabled = sb.m_Enabled;
				rcv = pair.Value as ISerializationCallbackReceiver;
				if (rcv != null) rcv.OnAfterDeserialize();
			}

			Transform rt = root.m_Transform;
			Transform st = srcRoot.m_Transform;
			if (parent != null) {
				rt.m_Parent = parent;
				parent.m_Children.Add(rt);
				if (worldPositionStays) {
					rt.position = st.position;
					rt.rotation = st.rotation;
				}
			} else if (st.m_Parent != null) {
				rt.position = st.position;
				rt.rotation = st.rotation;
			}
			if (position.HasValue) rt.position = position.Value;
			if (rotation.HasValue) rt.rotation = rotation.Value;

			foreach (GameObject go in built) go.m_Building = false;
			if (root.activeInHierarchy) Lifecycle.Activate(root);

			Object result;
			return map.TryGetValue(original, out result) ? result : root;
		}

		static Object CloneAsset(Object original)
		{
			if (original is ScriptableObject) {
				ScriptableObject so = (ScriptableObject)Activator.CreateInstance(original.GetType(), true);
				ISerializationCallbackReceiver rcv = original as ISerializationCallbackReceiver;
				if (rcv != null) rcv.OnBeforeSerialize();
				CopyFields(original, so, new Dictionary<Object, Object>());
				so.name = original.name + "(Clone)";
				rcv = so as ISerializationCallbackReceiver;
				if (rcv != null) rcv.OnAfterDeserialize();
				Messages.Send(so, "Awake");
				Messages.Send(so, "OnEnable");
				return so;
			}
			Object copy = original.MemberwiseCloneObject();
			copy.name = original.name + "(Clone)";
			return copy;
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<GameObject> built, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject dst = src.m_Transform is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
			dst.m_Building = true;
			built.Add(dst);
			dst.layer = src.layer;
			dst.tag = src.tag;
			dst.m_ActiveSelf = src.m_ActiveSelf;
			dst.m_Placeholder = src.m_Placeholder;
			map[src] = dst;

			Transform s = src.m_Transform, d = dst.m_Transform;
			d.m_LocalPosition = s.m_LocalPosition;
			d.m_LocalRotation = s.m_LocalRotation;
			d.m_LocalScale = s.m_LocalScale;
			RectTransform srt = s as RectTransform, drt = d as RectTransform;
			if (srt != null) {
				drt.m_AnchorMin = srt.m_AnchorMin;
				drt.m_AnchorMax = srt.m_AnchorMax;
				drt.m_Pivot = srt.m_Pivot;
				drt.m_SizeDelta = srt.m_SizeDelta;
				drt.m_AnchoredPosition = srt.m_AnchoredPosition;
			}
			map[s] = d;

			foreach (Component c in src.m_Components) {
				if (c.m_Destroyed || c is Transform) continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.m_GameObject = dst;
				dst.m_Components.Add(copy);
				map[c] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}

			foreach (Transform child in s.m_Children) {
				if (child.m_Destroyed) continue;
				GameObject childCopy = CloneTree(child.m_GameObject, map, built, pairs);
				childCopy.m_Transform.m_Parent = d;
				d.m_Children.Add(childCopy.m_Transform);
			}
			return dst;
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in Serialization.CopiedFields(src.GetType())) {
				object copy;
				if (TryCopy(f.GetValue(src), f.FieldType, map, 0, f.DeclaringType.Assembly == Serialization.EngineAssembly, out copy)) f.SetValue(dst, copy);
			}
		}

		/// <summary>The value a copy holds for a serialized value; false leaves the copy's own (freshly built) value.</summary>
		static bool TryCopy(object value, Type type, Dictionary<Object, Object> map, int depth, bool engine, out object copy)
		{
			copy = null;
			if (value == null) {
				if (engine || depth >= MaxDepth) return !(type.IsValueType);
				if (type == typeof(string)) { copy = ""; return true; }
				if (type.IsArray) { copy = Array.CreateInstance(type.GetElementType(), 0); return true; }
				if (Serialization.IsListType(type)) { copy = Activator.CreateInstance(type); return true; }
				if (Serialization.IsPlainSerializableClass(type)) {
					copy = Serialization.NewPlain(type);
					return true;
				}
				return true;
			}
			Type vt = value.GetType();
			Object obj = value as Object;
			if (obj != null) {
				Object mapped;
				copy = map.TryGetValue(obj, out mapped) ? mapped : value;
				return true;
			}
			if (value is Object) {
				copy = value;
				return true;
			}
			if (vt.IsPrimitive || vt.IsEnum || value is string) {
				copy = value;
				return true;
			}
			if (value is Delegate) return false;
			if (depth >= MaxDepth) return false;
			if (vt.IsArray) {
				Array a = (Array)value;
				if (a.Rank != 1) return false;
				Type et = vt.GetElementType();
				if (typeof(Delegate).IsAssignableFrom(et)) return false;
				Array na = Array.CreateInstance(et, a.Length);
				for (int i = 0; i < a.Length; i++) {
					object e;
					if (!TryCopy(a.GetValue(i), et, map, depth + 1, engine, out e)) return false;
					na.SetValue(e, i);
				}
				copy = na;
				return true;
			}
			if (Serialization.IsListType(vt)) {
				IList l = (IList)value;
				Type et = vt.GetGenericArguments()[0];
				if (typeof(Delegate).IsAssignableFrom(et)) return false;
				IList nl = (IList)Activator.CreateInstance(vt);
				foreach (object item in l) {
					object e;
					if (!TryCopy(item, et, map, depth + 1, engine, out e)) return false;
					nl.Add(e);
				}
				copy = nl;
				return true;
			}
			if (vt.IsValueType) {
				if (vt.Assembly == Serialization.EngineAssembly || !Serialization.IsMarkedSerializable(vt)) {
					copy = value;
					return true;
				}
				object boxed = value;
				CopyPlainFields(value, boxed, map, depth + 1);
				copy = boxed;
				return true;
			}
			if (Serialization.IsPlainSerializableClass(vt)) {
				object n = Serialization.NewPlain(vt);
				CopyPlainFields(value, n, map, depth + 1);
				copy = n;
				return true;
			}
			return false;
		}

		static void CopyPlainFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo f in Serialization.SerializedFields(src.GetType())) {
				object copy;
				if (TryCopy(f.GetValue(src), f.FieldType, map, depth, false, out copy)) f.SetValue(dst, copy);
			}
		}
	}
}
