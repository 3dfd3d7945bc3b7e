/// <summary>
/// Values passed as the fallback of ConditionDictionary.GetConditionByType&lt;T&gt;(int) when a
/// requirement of that kind is missing.
/// </summary>
public static class ConditionType {
	/// <summary>
	/// A profile without a level requirement asks for no level: callers read a value above 0 as a
	/// level condition.
	/// </summary>
	public const int Level = 0;
}
