/*
 * Builds a debug report of contract costs and logs it as one warning. For each contract profile it
 * sums the gem cost of speeding up that contract and, recursively, every contract that supplies a
 * collectible it consumes, along with their total duration. It then lists collectible profiles
 * that no contract gives as its first reward. Nothing runs when GameController.Instance is null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NanoTest
{
    public static class DataAnalysis
    {
		public static void TestContracts()
        {
            if(GameController.Instance == null)
            {
                return;
            }
            var gp = GameProfile.Instance;
            var param = Parameters.Instance;

            var output = "<b>Analysis Result:</b>\n";
            output += "Contract Id : Collectible Id : Calculated Total Time: Total Instant Gem Cost\n";
            // Starts with every collectible; each contract's reward collectible is removed below,
            // so whatever remains is unassigned.
            var allCollectibles = new List<Profile>(gp.GetAllProfiles<CollectibleProfile>());
            foreach (ContractProfile referenceContract in gp.GetAllProfiles<ContractProfile>())
            {
                var curTime = 0;
                // curTime accumulates the durations of the whole chain through recursion.
                var totalInstantCost = GetSpeedupCostForContract(referenceContract, gp, param, ref curTime);
                // Only the first collectible of the reward is counted, so other rewarded
                // collectibles stay in the unassigned list.
                var collectible = gp.GetProfile<CollectibleProfile>(referenceContract.Reward.GetFirstCollectible());
                allCollectibles.Remove(collectible);
                // The {2, -8} format left-aligns the duration in an eight-character column.
                output += string.Format("{0}  :  {1}  :  {2, -8} : {3} \n", referenceContract.ProfileId, collectible.ProfileId, curTime, totalInstantCost);
            }

            output += "\nCollectibles not assigned to a contract:\n";
            for (int i = 0; i < allCollectibles.Count; i++)
            {
                output += string.Format("{0, 6} ({1})\n", allCollectibles[i].ProfileId, allCollectibles[i].Name);
            }
            Debug.LogWarning(output);
        }

        /// <summary>
        /// Adds this contract's speed-up cost plus that of each contract that yields a collectible
        /// it needs, recursively; a cycle among contracts would recurse without end.
        /// </summary>
        private static int GetSpeedupCostForContract(ContractProfile contract, GameProfile gp, Parameters param, ref int totalDuration)
        {
            var cost = 0;
            // The cost is priced per contract from its own duration, so the total is a sum of
            // separate prices, not the price of the summed duration.
            cost += param.GetSpeedupGemsCostForDuration(contract.Duration);
            totalDuration += contract.Duration;

            foreach (var col in contract.Cost.Info.Collectibles)
            {
                // Each collectible type counts once, whatever quantity the cost asks for.
                var upstreamContract = gp.GetFirstContractForCollectible(col.Key);
                if (upstreamContract == null)
                {
                    Debug.Log("ERROR, collectible does not have contract - base contract id is " + contract.ProfileId);
                    // A missing upstream contract is logged and skipped, leaving its cost and
                    // duration out of both totals.
                    continue;
                }
                cost += GetSpeedupCostForContract(upstreamContract, gp, param, ref totalDuration);
            }
            return cost;
        }

    }
}
