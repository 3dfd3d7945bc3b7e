/*
 * Builds a contract reward from the configured amounts, with tourists set to 0 until they are
 * unlocked. It then passes the reward by reference through each business buff in list order.
 */
using System.Collections.Generic;

public class ContractRewardGenerator : ResourceGenerator
{
    public ContractRewardGenerator(ResourceInfo info) : base(info) { }

    public ResourceDictionary Generate(int playerLevel, bool touristsUnlocked,
        List<BusinessBuff> buffs = null)
    {
        ResourceDictionary reward = ResourceDictionary.Create(Info.Cash, Info.Gems, Info.Gold, Info.Stars,
            touristsUnlocked ? Info.Tourists : 0, Parameters.Instance.GetExperienceForAction(playerLevel, Info.WeightedXp), Info.Collectibles, Info.Buildings);

        if (buffs == null)
            return reward;
        
        foreach (var buff in buffs)
        {
            // Each buff works on the reward as the previous buff left it, so the order of buffs
            // can change the result.
            buff.ApplyReward(ref reward, false);
        }

        return reward;
    }
}
