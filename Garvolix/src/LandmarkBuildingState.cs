 /// <summary>
 /// Building state for a landmark that can pay out a periodic reward. It tracks when tourists were
 /// last collected and raises RewardCollected each time collection is marked. The collection time
 /// is saved and restored with the base building data.
 /// </summary>
 public class LandmarkBuildingState : BuildingState {
    public delegate void RewardCollectedHandler();

    protected long lastTimeTouristsCollected;

    public LandmarkBuildingState() {
    }

    public LandmarkBuildingState(int profileId) : base(profileId) {
    }
    public long LastTimeTouristsCollected {
        get {
            return lastTimeTouristsCollected;
        }
    }

    public long NextRewardTime {
        get {
            return lastTimeTouristsCollected + Profile.PeriodicPeriod;
        }
    }

    public bool IsRewardPossible {
        get {
            return Profile.PeriodicReward != null;
        }
    }

    /// <summary>
    /// Needs a periodic reward and strictly more than one period since the last collection: with
    /// the last collection at 100 and a period of 50, it turns true only after time 150.
    /// </summary>
    public bool IsTouristsCollectable {
        get {
            return Profile.PeriodicReward != null &&
                   lastTimeTouristsCollected + Profile.PeriodicPeriod < NanoTime.CurrentTime;
        }
    }    
    
    public event RewardCollectedHandler RewardCollected;

    public void MarkTouristsCollected(long time) {
        lastTimeTouristsCollected = time;

        if (RewardCollected != null)
            RewardCollected();
    }

    public override bool Decode(IDecoder coder) {
        coder.Get("lastTimeTouristsCollected", out lastTimeTouristsCollected, 0);

        return base.Decode(coder);
    }

    public override void Encode(IEncoder coder) {
        coder.Add("lastTimeTouristsCollected", lastTimeTouristsCollected);

        base.Encode(coder);
    }
}
