/*
 * Builds a quest reward bundle from the configured amounts, with experience computed from player
 * level and weighted XP.
 */
using UnityEngine;

public class QuestRewardGenerator: ResourceGenerator {
	public QuestRewardGenerator(ResourceInfo info) : base(info) { }

	public ResourceDictionary Generate(int playerLevel, int residents) {
		// With UseCashFormula set, cash comes from the residents count and is rounded to the
		// nearest integer.
		var result = ResourceDictionary.Create(
			Info.UseCashFormula ? Mathf.RoundToInt((float)Parameters.Instance.GetQuestCashRewardForResidents(residents)) : Info.Cash,
			Info.Gems,
			Info.Gold,
			Info.Stars,
			Info.Tourists,
			Parameters.Instance.GetExperienceForAction(playerLevel, Info.WeightedXp),
			Info.Collectibles);
		return result;
	}
}
