/// <summary>
/// Requirement conditions of profiles.
/// </summary>
public class RequirementCondition {
	/// <summary>
	/// Values passed as the fallback of ConditionDictionary.GetConditionByType&lt;T&gt;(int) when a
	/// requirement of that kind is missing.
	/// </summary>
	public static class RequirementTypeIDs {
		/// <summary>
		/// A profile without a level requirement counts as required at level 1.
		/// </summary>
		public const int LEVEL = ConditionType.Level;
	}
}
