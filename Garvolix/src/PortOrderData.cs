/*
 * Holds one port order: cost, reward, destination, a shuffle deadline, the city port's
 * construction phase and the steps of a running order. Create builds an unseen order. Port
 * construction reaches ReadyToOpen by the timed check in UpdatePortState or directly by
 * SpeedupPortConstruction. IsActive and IsReadyToComplete derive from Steps. Encode and Decode
 * share string keys, so renaming a key in one needs the same change in the other.
 */
using NanoUtils;
using System.Collections.Generic;
using UnityEngine;

public sealed class PortOrderData : IMultiSerializable
{
    public enum Type
    {
        Standard,
        Gold,
        Token
    }

    public ResourceDictionary Cost;
    public ResourceDictionary Reward;
    public int ProfileId;
    public long ShuffleEndTime;
    public string Destination;
    /// <summary>
    /// Encode and Decode skip IsSeen, so a loaded order keeps this true; only Create sets false.
    /// </summary>
    public bool IsSeen = true;

    public bool IsShuffling
    {
        // True while the shuffle deadline is still ahead; a saved deadline of 0 makes it false.
        get { return ShuffleEndTime > NanoTime.CurrentTime; }
    }

    public static PortOrderData Create(ResourceDictionary cost, ResourceDictionary reward, int profileId, string destination, long shuffleEndTime)
    {
        return new PortOrderData
        {
            Cost = cost,
            Reward = reward,
            ProfileId = profileId,
            Destination = destination,
            ShuffleEndTime = shuffleEndTime,
            IsSeen = false
        };
    }

    #region Port construction and order steps
    /// <summary>
    /// Construction phase of the city port, kept on the port order state (TasksState.PortOrder) as
    /// the train station keeps its own.
    /// </summary>
    public StationConstructionState PortState { get; private set; }

    public long PortConstructionStartTime { get; private set; }

    /// <summary>
    /// The steps of the running order; none while no order runs.
    /// </summary>
    public List<PortStep> Steps = new List<PortStep>();

    public long EndTime;

    public bool IsActive
    {
        get { return Steps.Count > 0; }
    }

    /// <summary>
    /// Every step of the running order has been collected.
    /// </summary>
    public bool IsReadyToComplete
    {
        get
        {
            // An empty Steps list means no running order, so it never counts as ready.
            if (!IsActive)
                return false;
            foreach (PortStep step in Steps)
            {
                if (!step.IsCompleted)
                    return false;
            }
            return true;
        }
    }

    public bool IsPortInConstruction
    {
        // ReadyToOpen still counts as construction until the port is opened.
        get { return PortState == StationConstructionState.InProgress || PortState == StationConstructionState.ReadyToOpen; }
    }

    public bool IsPortOpened
    {
        get { return PortState == StationConstructionState.Opened; }
    }

    public void SpeedupPortConstruction()
    {
        // Skips the timed wait; UpdatePortState leaves any state other than InProgress unchanged.
        PortState = StationConstructionState.ReadyToOpen;
    }

    public bool IsPortReadyToOpen(CityPortBuildingController cityPort)
    {
        // Runs the timed check with refresh off, so asking leaves the pin visibility untouched.
        UpdatePortState(cityPort, false);
        return PortState == StationConstructionState.ReadyToOpen;
    }

    /// <summary>
    /// Moves from InProgress to ReadyToOpen once the profile duration has passed since the start.
    /// </summary>
    public void UpdatePortState(CityPortBuildingController cityPort, bool refresh = true)
    {
        // Example: started at 1000 with a profile duration of 300, the port stays InProgress until
        // the current time reaches 1300.
        if (PortState == StationConstructionState.InProgress &&
            NanoTime.CurrentTime >= PortConstructionStartTime + cityPort.Profile.Duration)
            PortState = StationConstructionState.ReadyToOpen;
        if (refresh)
            cityPort.UpdatePinVisibility();
    }
    #endregion

    public bool Decode(IDecoder coder)
    {
        coder.Get("cost", ref Cost);
        coder.Get("reward", ref Reward);
        coder.Get("profileId", out ProfileId, 0);
        coder.Get("destination", out Destination, string.Empty);
        coder.Get("shuffleEndTime", out ShuffleEndTime, 0);
        int portState;
        coder.Get("portState", out portState, 0);
        // Saved as an int, so the numeric values of StationConstructionState members must stay
        // stable for old saves.
        PortState = (StationConstructionState) portState;
        long startTime;
        coder.Get("portConstructionStartTime", out startTime, 0L);
        PortConstructionStartTime = startTime;
        coder.Get("endTime", out EndTime, 0L);
        List<PortStep> steps;
        // Without saved steps the list from the field initializer stays, leaving the order
        // inactive.
        if (coder.Get("steps", out steps))
        {
            Steps = steps;
        }
        return true;
    }

    public void Encode(IEncoder coder)
    {
        coder.Add("cost", Cost);
        coder.Add("reward", Reward);
        coder.Add("profileId", ProfileId);
        coder.Add("destination", Destination);
        coder.Add("shuffleEndTime", ShuffleEndTime);
        coder.Add("portState", (int) PortState);
        coder.Add("portConstructionStartTime", PortConstructionStartTime);
        coder.Add("endTime", EndTime);
        IEncoder steps = coder.CreateArray();
        foreach (PortStep step in Steps)
        {
            steps.Add(step);
        }
        coder.Add("steps", steps);
    }
}
