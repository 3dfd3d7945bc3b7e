/// <summary>
/// Tracks progress through an achievement with several levels: a progress count per level index, a
/// current level and a phase that moves from InProgress to ReadyToCollect and finally to Completed.
/// CheckForCompletion flags a reached target. Complete then either finishes the last level or
/// advances and sets the phase again from the stored progress. Encode and Decode persist the state
/// and look the profile up again by its id.
/// </summary>
public class AchievementData : IMultiSerializable, IEncodable, IDecodable
{
    /// <summary>
    /// Raw index set by Complete and Decode; reads go through Level, which clamps it.
    /// </summary>
    int level;

    public AchievementData()
    {

    }

    public AchievementData(AchievementProfile profile)
    {
        Profile = profile;
        AchievementPhase = AchievementPhase.InProgress;
        level = 0;
        Progress = new System.Collections.Generic.Dictionary<int, int>();
        for (int i = 0, len = Profile.Levels.Count; i < len; i++)
        {
            Progress.Add(i, 0);
        }
    }

    public AchievementProfile Profile { get; private set; }

    public AchievementPhase AchievementPhase { get; set; }

    public int Level
    {
        get
        {
            // A decoded index past the end is clamped to the last level; with no levels this
            // yields -1.
            if (level >= Profile.Levels.Count)
                return Profile.Levels.Count - 1;

            return level;
        }
    }

    public System.Collections.Generic.Dictionary<int, int> Progress { get; private set; }

    public bool IsLevelProgressDone(int level)
    {
        // Indices outside the profile's levels count as done.
        if (level < 0 || level >= Profile.Levels.Count)
            return true;

        return Progress[level] >= Profile.Levels[level].Amount;
    }

    public void CheckForCompletion()
    {
        if (CurrentLevelProgress >= CurrentLevelRequirement && AchievementPhase == AchievementPhase.InProgress)
            AchievementPhase = AchievementPhase.ReadyToCollect;
    }

    public int CurrentLevelProgress
    {
        get
        {
            // Indexes the dictionary directly, so Progress must hold an entry for the current
            // level.
            return Progress[Level];
        }
    }

    public int CurrentLevelRequirement
    {
        get
        {
            return Profile.Levels[Level].Amount;
        }
    }

    public void Complete()
    {
        if (Level == Profile.Levels.Count - 1)
            AchievementPhase = AchievementPhase.Completed;
        else
        {
            level++;
            // Progress gathered earlier may already meet the next target: with amounts 10 and 20
            // and progress {0:15, 1:25}, completing level 0 moves to level 1 and goes straight to
            // ReadyToCollect.
            if (CurrentLevelProgress < CurrentLevelRequirement)
                AchievementPhase = AchievementPhase.InProgress;
            else
                AchievementPhase = AchievementPhase.ReadyToCollect;
        }
    }

    public bool Decode(IDecoder coder)
    {
        int profileId;
        coder.Get("profileId", out profileId, 0);
        // An unknown profile id returns false before any other field is read.
        if (NanoUtils.Utility.IsValidProfileId(profileId))
            Profile = GameProfile.Instance.GetProfile<AchievementProfile>(profileId);
        else
            return false;

        int phaseInt;
        coder.Get("phase", out phaseInt, 0);
        AchievementPhase = (AchievementPhase)phaseInt;
        coder.Get("level", out level, 0);

        System.Collections.Generic.Dictionary<int, int> progress;
        if (coder.Get("progress", out progress))
        {
            Progress = progress;
        }
        else
        {
            Progress = new System.Collections.Generic.Dictionary<int, int>();
        }

        return true;
    }

    public void Encode(IEncoder coder)
    {
        coder.Add("profileId", Profile.ProfileId);
        coder.Add("phase", (int)AchievementPhase);
        // Writes the clamped Level, so an out-of-range raw index is saved as the last one.
        coder.Add("level", Level);
        coder.Add("progress", Progress);
    }
}
