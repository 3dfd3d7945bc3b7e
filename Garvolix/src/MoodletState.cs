/// <summary>
/// Saved state of one moodlet: its profile, when it started, and the reward that marks it satisfied
/// once set. Create starts an unsatisfied moodlet, and Decode reports failure when the saved
/// profile id does not resolve to a profile.
/// </summary>
public class MoodletState : IMultiSerializable {
    public MoodletProfile Profile { get; private set; }
    public ResourceDictionary Reward;
    public long TimeStarted;

    public MoodletState() {
    }

    public bool IsSatisfied {
        get { return Reward != null; }
    }

    public static MoodletState Create(MoodletProfile profile, long time) {
        return new MoodletState {
                Profile = profile,
                TimeStarted = time
        };
    }

    public bool Decode(IDecoder coder) {
        int profileId;
        coder.Get("profileId", out profileId, 0);
        Profile = GameProfile.Instance.GetProfile<MoodletProfile>(profileId);
        coder.Get("reward", ref Reward);
        coder.Get("timeStarted", out TimeStarted, 0);

        return Profile != null;
    }

    public void Encode(IEncoder coder) {
        coder.Add("profileId", Profile.ProfileId);
        coder.Add("reward", Reward);
        coder.Add("timeStarted", TimeStarted);
    }
}
