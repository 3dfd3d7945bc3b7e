/*
 * A residential building that hosts one celebrity and pays a periodic reward under the same timer
 * rules as business decorations. The profile-id constructor picks the resident immediately through
 * MoveInCelebrity, which reads the level grid. The parameterless constructor leaves the id at 0
 * for Decode to fill. Both constructors set the sell and store override flags.
 */
using System.Linq;
using UnityEngine;
using NanoUtils;
using System.Collections.Generic;

public class CelebrityBuildingState : ResidentialBuildingState
{
    public delegate void RewardCollectedHandler();
    
    private long lastTimeRewardCollected;
    private int residingCelebrityId = 0;              //0 is invalid ID

    public CelebrityBuildingState() : base()
    {
        SetupEditModeOverrides();
    }

    public CelebrityBuildingState(int profileId) : base(profileId)
    {
        SetupEditModeOverrides();
        MoveInCelebrity();
    }

    public override string Name
    {
        get { return Profile.Name; }
    }

    public override int ResidentCharacterId
    {
        get { return residingCelebrityId; }
    }

    public long LastTimeRewardCollected
    {
        get { return lastTimeRewardCollected; }
    }

    public long NextRewardTime
    {
        get { return lastTimeRewardCollected + Profile.PeriodicPeriod; }
    }

    public bool IsRewardPossible
    {
        get { return Profile.PeriodicReward != null; }
    }

    public bool IsRewardCollectable
    {
        get { return IsPowered && IsRewardPossible && lastTimeRewardCollected + Profile.PeriodicPeriod < NanoTime.CurrentTime; }
    }

    public CelebrityProfile ResidingCelebrity
    {
        // Looks up the profile from the current resident id on every access.
        get { return GameProfile.Instance.GetProfile<CelebrityProfile>(residingCelebrityId); }
    }

    public event RewardCollectedHandler RewardCollected;
    
    public void MarkRewardCollected(long time)
    {
        lastTimeRewardCollected = time;
        if (RewardCollected != null)
        {
            RewardCollected();
        }
    }

    public override bool Decode(IDecoder coder)
    {
        coder.Get("lastTimeRewardCollected", out lastTimeRewardCollected, 0L);
        coder.Get("residentCharacterId", out residingCelebrityId, 0);
        return base.Decode(coder);
    }

    public override void Encode(IEncoder coder)
    {
        coder.Add("lastTimeRewardCollected", lastTimeRewardCollected);
        coder.Add("residentCharacterId", residingCelebrityId);
        base.Encode(coder);
    }

    /// <summary>
    /// Sets OverrideSell and OverrideStore to true and both of their values to false. It is called
    /// from both constructors, so new and decoded buildings get the same settings.
    /// </summary>
    private void SetupEditModeOverrides()
    {
        OverrideSell = true;
        OverrideSellValue = false;
        OverrideStore = true;
        OverrideStoreValue = false;
    }

    public void MoveInCelebrity()
    {
        List<LevelObjectController> allCelebrities = LevelController.Instance.Grid.GetAllLevelObjectsWithObjectType(LevelObjectProfile.ObjectType.Celebrity);

        List<Profile> allAvailableCelebrityProfiles = GameProfile.Instance.GetAllProfiles<CelebrityProfile>();

        // Every Celebrity-type object on the grid is read as a CelebrityBuildingState, which
        // matches what BuildingState.Create builds for that type.
        List<int> usedCelebrities = allCelebrities
                                   .Select(b => ((CelebrityBuildingState) b.State).residingCelebrityId)
                                     .Distinct()
                                       .ToList();

        List<int> allAvailableProfileIDs = allAvailableCelebrityProfiles.Select(cp => cp.ProfileId).ToList();

        allAvailableProfileIDs.RemoveAll(c => usedCelebrities.Contains(c));

        // Prefers an unused celebrity: with profiles 5, 6 and 7 and residents 5 and 7, id 6 is
        // chosen. Once every profile is in use, any profile may be picked again.
        residingCelebrityId = allAvailableProfileIDs.Count == 0 ? allAvailableCelebrityProfiles.Random().ProfileId : allAvailableProfileIDs.Random();
    }
}
