/*
 * Holds one train's state: its city, return time and wagon steps. Create and Decode set the return
 * time, then Shuffle derives a wagon-to-step order from it. Leave and Speedup move the return
 * time. Readiness properties combine the profile's IsReady with the steps' packed and collected
 * states.
 */
using System.Collections.Generic;
using System.Linq;
using NanoUtils;

public sealed class TrainState : IMultiSerializable
{
    private int trainId;
    public string CurrentCity;
    public Dictionary<int, int> StepOrder = new Dictionary<int, int>();

    private TrainProfile trainProfile;

    public bool PlayedSound;

    public List<TrainStep> Steps { get; private set; }
    public long ReturnTime { get; private set; }

    public bool IsActivated
    {
        get { return Profile.IsReady; }
    }

    public int ProfileId
    {
        get { return trainId; }
    }

    public TrainProfile Profile
    {
        // Looked up by trainId once and cached; a null lookup is retried on the next access.
        get { return trainProfile ?? (trainProfile = GameProfile.Instance.GetProfile<TrainProfile>(trainId)); }
    }

    public TrainState()
    {
        Steps = new List<TrainStep>();
    }

    public TrainState(TrainProfile train)
        : this()
    {
        trainId = train.ProfileId;
    }

    public void Create(long time)
    {
        CurrentCity = Profile.Cities.Random();
        ReturnTime = time;
        Shuffle();
    }

    public void Leave(long time)
    {
        ReturnTime = time + Profile.WaitingTime;
        PlayedSound = false;
    }

    public bool CheckForReturn(long time)
    {
        return time >= ReturnTime;
    }

    public void Speedup(long time)
    {
        // Does not reshuffle, so the wagon order stays that of the previous return time.
        ReturnTime = time;
    }

    public int StepIndex(TrainStep step)
    {
        for (int i = 0; i < Steps.Count; i++)
        {
            // Compared by reference, so only the same instance matches; -1 means not found.
            if (Steps[i] == step)
            {
                return i;
            }
        }
        return -1;
    }

    public TrainStep GetStepByWagonOrder(int i)
    {
        int order = StepOrder.SafeGet(i, i);
        return Steps[order];
    }

    private void Shuffle()
    {
        if (Steps != null && Steps.Count > 0)
        {
            StepOrder.Clear();
            bool isEven = ReturnTime%2 == 0;
            // Maps wagon position to step index, rotated by ReturnTime. Example with 3 steps:
            // ReturnTime 7 is odd and starts at 1, giving 0→1, 1→2, 2→0; ReturnTime 8 is even and
            // starts at 2, filling positions backwards, giving 2→2, 1→0, 0→1.
            int step = (int) (ReturnTime%Steps.Count);
            for (int i = 0; i < Steps.Count; ++i)
            {
                StepOrder.Add(isEven ? Steps.Count - 1 - i : i, step);
                step = (step + 1)%Steps.Count;
            }
        }
    }

    // Train is still miles away and won't arrive
    public bool IsWaiting
    {
        get { return NanoTime.CurrentTime < ReturnTime; }
    }

    public bool IsReadyToStart
    {
        // All is true on an empty list, so with no steps only the profile must be ready.
        get { return Profile.IsReady && Steps.All(step => step.IsCollected); }
    }

    // Train ist at the platform: not waiting and all steps of the current train request are fulfilled
    public bool IsReadyToCollect
    {
        get { return Profile.IsReady && IsReadyToLeave && !IsWaiting; }
    }

    // All steps of the current train request are packed and can be collected when the train arrives
    public bool IsReadyToLeave
    {
        // Pack clears Request, so this means every step is packed; also true with no steps.
        get { return Steps.All(step => step.Request == null); }
    }

    public bool JustArrived
    {
        get
        {
            if (!Profile.IsReady)
                return false;

            foreach (TrainStep step in Steps)
            {
                // Each step must be packed with no reward left; a collected step fails.
                if (!step.IsReadyForReward)
                    return false;
            }
            return true;
        }
    }


    #region Save / Load Methods

    public bool Decode(IDecoder coder)
    {
        long returnTime;
        coder.Get("returnTime", out returnTime, 0);
        ReturnTime = returnTime;

        coder.Get("trainId", out trainId, 0);
        coder.Get("currentCity", out CurrentCity, string.Empty);

        Steps = new List<TrainStep>();
        IDecoder steps;
        if (coder.Get("steps", out steps))
            for (int i = 0; i < steps.Count; ++i)
            {
                TrainStep step = new TrainStep();
                steps.Get(i, ref step);
                Steps.Add(step);
            }

        // StepOrder and PlayedSound are not saved; the order is rebuilt from the loaded ReturnTime
        // and step count.
        Shuffle();

        return true;
    }

    public void Encode(IEncoder coder)
    {
        coder.Add("returnTime", ReturnTime);
        coder.Add("trainId", trainId);
        coder.Add("currentCity", CurrentCity);

        IEncoder steps = coder.CreateArray();
        for (int i = 0; i < Steps.Count; ++i)
        {
            steps.Add(Steps[i]);
        }
        coder.Add("steps", steps);
    }

    #endregion
}
