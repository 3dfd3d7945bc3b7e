// Stands in for Unity's serializer rules: which fields of a type Unity keeps (used by Instantiate, prefabs and assets).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Serialization
	{
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static readonly Assembly EngineAssembly = typeof(Object).Assembly;

		static readonly Dictionary<Type, List<FieldInfo>> s_Serialized = new Dictionary<Type, List<FieldInfo>>();
		static readonly Dictionary<Type, List<FieldInfo>> s_Copied = new Dictionary<Type, List<FieldInfo>>();

		/// <summary>The core types whose own state is handled by hand (tree, names, enabled, lifecycle flags).</summary>
		internal static bool IsCoreType(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
				|| t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(GameObject)
				|| t == typeof(object) || t == typeof(ValueType);
		}

		/// <summary>The fields Unity serializes: public or [SerializeField], not static/readonly/const/[NonSerialized], inherited ones included.</summary>
		internal static List<FieldInfo> SerializedFields(Type type)
		{
			List<FieldInfo> list;
			lock (s_Serialized) {
				if (s_Serialized.TryGetValue(type, out list)) return list;
			}
			list = new List<FieldInfo>();
			Stack<Type> levels = new Stack<Type>();
			for (Type t = type; t != null && !IsCoreType(t); t = t.BaseType) levels.Push(t);
			foreach (Type t in levels) {
				foreach (FieldInfo f in t.GetFields(Declared)) {
					if (f.IsStatic || f.IsInitOnly || f.IsLiteral || Serialization.IsNonSerialized(f)) continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
					// Fields whose names contain '<' are skipped, so the fields behind
					// auto-properties are dropped even when marked [field: SerializeField]. Unity
					// serializes those fields.
					if (f.Name.Contains("<")) continue;
					if (!IsSerializableType(f.FieldType)) continue;
					list.Add(f);
				}
			}
			lock (s_Serialized) {
				s_Serialized[type] = list;
			}
			return list;
		}

		/// <summary>The fields Instantiate copies: the serialized fields of game types, every stored field of engine stand-in types.</summary>
		internal static List<FieldInfo> CopiedFields(Type type)
		{
			List<FieldInfo> list;
			lock (s_Copied) {
				if (s_Copied.TryGetValue(type, out list)) return list;
			}
			list = new List<FieldInfo>();
			for (Type t = type; t != null && !IsCoreType(t); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(Declared)) {
					if (f.IsStatic || f.IsLiteral || f.IsInitOnly) continue;
					if (t.Assembly == EngineAssembly) {
						if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
						list.Add(f);
					} else {
						if (Serialization.IsNonSerialized(f)) continue;
						if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
						if (!IsSerializableType(f.FieldType)) continue;
						list.Add(f);
					}
				}
			}
			lock (s_Copied) {
				s_Copied[type] = list;
			}
			return list;
		}

		internal static bool IsListType(Type t)
		{
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
		}

		internal static bool IsPlainSerializableClass(Type t)
		{
			return !t.IsAbstract && !t.IsInterface && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
				&& Serialization.IsMarkedSerializable(t) && !t.IsGenericTypeDefinition && t.Namespace != "System" && !(t.Namespace ?? "").StartsWith("System.")
				&& t.IsClass && t != typeof(string);
		}

		/// <summary>Whether Unity would serialize a field of this type.</summary>
		internal static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
			if (IsListType(t)) return IsSerializableElement(t.GetGenericArguments()[0]);
			if (t.IsValueType) return t.Assembly == EngineAssembly || (Serialization.IsMarkedSerializable(t) && !t.IsGenericType && t.Namespace != "System");
			return IsPlainSerializableClass(t);
		}

		static bool IsSerializableElement(Type t)
		{
			if (t.IsArray || IsListType(t)) return false;
			return IsSerializableType(t);
		}

#pragma warning disable SYSLIB0050
		internal static bool IsMarkedSerializable(Type t) { return t.IsSerializable; }

		internal static bool IsNonSerialized(FieldInfo f) { return f.IsNotSerialized; }
#pragma warning restore SYSLIB0050

		internal static object NewPlain(Type t)
		{
			ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (ctor != null) return ctor.Invoke(null);
			return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
		}
	}
}
