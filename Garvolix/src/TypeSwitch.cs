using System;
using System.Collections.Generic;

/// <summary>
/// A switch on the runtime type of an object: cases are tried in the order they were added and
/// the first one whose type the object is (or derives from) runs. An object no case matches, or
/// null, runs nothing.
/// </summary>
public class TypeSwitch
{
	private readonly List<KeyValuePair<Type, Action<object>>> cases = new List<KeyValuePair<Type, Action<object>>>();

	public TypeSwitch()
	{
	}

	public TypeSwitch Case<T>(Action<T> action)
	{
		cases.Add(new KeyValuePair<Type, Action<object>>(typeof(T), x => action((T)x)));
		return this;
	}

	public void Switch(object x)
	{
		if (x == null) {
			return;
		}

		for (int i = 0; i < cases.Count; i++) {
			if (cases[i].Key.IsInstanceOfType(x)) {
				cases[i].Value(x);
				return;
			}
		}
	}
}
