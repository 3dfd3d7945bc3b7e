/// <summary>
/// Conditions of the test profiles (TestGameProfile).
/// </summary>
public class TestCondition {
	/// <summary>
	/// Values passed as the fallback of ConditionDictionary.GetConditionByType&lt;T&gt;(int) when a
	/// requirement of that kind is missing.
	/// </summary>
	public static class ConditionType {
		/// <summary>
		/// A profile without a level requirement counts as required at level 1.
		/// </summary>
		public const int Level = global::ConditionType.Level;
	}
}
