using UnityEngine;

/// <summary>
/// Marks a serialized field that the inspector shows but does not let the user edit. It has no
/// effect at runtime.
/// </summary>
public class ReadOnlyField : PropertyAttribute
{
	public ReadOnlyField()
	{
	}
}
