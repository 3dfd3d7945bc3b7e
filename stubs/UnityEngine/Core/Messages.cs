// Stands in for Unity's message dispatch: Awake/Start/Update/... are found by reflection on the runtime type,
// whatever their access, as Unity finds them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly Dictionary<(Type, string), MethodInfo> s_NoArg = new Dictionary<(Type, string), MethodInfo>();
		static readonly Dictionary<(Type, string), MethodInfo> s_Any = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>The most derived instance method of that name taking no argument, or null.</summary>
		internal static MethodInfo Find(Type type, string name)
		{
			MethodInfo m;
			if (s_NoArg.TryGetValue((type, name), out m)) return m;
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType) {
				foreach (MethodInfo mi in t.GetMethods(Flags)) {
					if (mi.Name == name && mi.GetParameters().Length == 0 && !mi.IsGenericMethodDefinition) { m = mi; break; }
				}
				if (m != null) break;
			}
			s_NoArg[(type, name)] = m;
			return m;
		}

		/// <summary>The most derived instance method of that name taking no or one argument, or null.</summary>
		internal static MethodInfo FindAny(Type type, string name)
		{
			MethodInfo m;
			if (s_Any.TryGetValue((type, name), out m)) return m;
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType) {
				foreach (MethodInfo mi in t.GetMethods(Flags)) {
					if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsGenericMethodDefinition) { m = mi; break; }
				}
				if (m != null) break;
			}
			s_Any[(type, name)] = m;
			return m;
		}

		/// <summary>Calls a message with no argument; an exception is logged as Unity logs it. Returns whether it exists.</summary>
		internal static bool Send(object target, string name)
		{
			MethodInfo m = Find(target.GetType(), name);
			if (m == null) return false;
			Run(m, target, null);
			return true;
		}

		/// <summary>Calls a message with one argument (e.g. OnApplicationPause(bool)).</summary>
		internal static bool Send(object target, string name, object arg)
		{
			MethodInfo m = FindAny(target.GetType(), name);
			if (m == null) return false;
			Run(m, target, m.GetParameters().Length == 1 ? new object[] { arg } : null);
			return true;
		}

		/// <summary>As SendMessage: the argument is passed if the method takes one.</summary>
		internal static bool InvokeWithArgument(object target, string name, object arg)
		{
			return Send(target, name, arg);
		}

		internal static object Run(MethodInfo m, object target, object[] args)
		{
			try {
				return m.Invoke(target, args);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}
	}
}
