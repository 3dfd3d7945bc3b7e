using UnityEngine;


namespace UnityEngine.Soomla.Traceback
{
	/// <summary>
	/// This class can be used for reference, but it cannot be attatched as a component. It is recommended that you subclass it and pass strings when you need to.
	/// </summary>
	public abstract class UnityDictionary<V> : UnityDictionary<string, V>
	{
	}
}
