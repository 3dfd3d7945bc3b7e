/*
 * A moodlet requirement met when a specific contract finishes: its only subscription compares the
 * finished event's profile id with the decoded contract id. It stays fulfillable only while that
 * contract is among the level's available contracts.
 */
using System;
using System.Collections.Generic;

public class ContractCompletedMoodlet : MoodletRequirement
{
    public override Dictionary<GameEvent, Func<MoodletDataSource, bool>> GetSubs(MoodletState state)
    {
        return new Dictionary<GameEvent, Func<MoodletDataSource, bool>> {
                    { GameEvent.ContractFinished, OnContractFinished }
                };
    }

    bool OnContractFinished(MoodletDataSource data)
    {
        int finished = data.EventData.Get<int>("profileId", -1);

        return finished == this.contractId;
    }

    protected override bool IsDerivationFulfillable(MoodletDataSource data)
    {
        var contracts = data.GameState.LevelState.GetAllAvailableContracts();

        return contracts.Find(x => x.ProfileId == contractId) != null;
    }

    protected override bool DerivedDecode(IDecoder coder)
    {
        // Base Decode reads the optional region first; if profileId is missing this returns false
        // and the factory discards the moodlet.
        return coder.Get("profileId", out this.contractId, 0);
    }

    int contractId;
}
