using System.Collections.Generic;

/// <summary>
/// State of train station and delivery
/// </summary>
public sealed class TrainStationState : IMultiSerializable {
    public Dictionary<int, TrainState> Trains = new Dictionary<int, TrainState>();

    public TrainStationState() {
    }

    /// <summary>
    /// Information about current station state
    /// </summary>
    public StationConstructionState StationState { get; private set; }

    /// <summary>
    /// When station started construction
    /// </summary>
    public long ConstructionStartTime { get; private set; }

    /// <summary>
    /// Adds a state for every train profile not already present and keeps states that are already
    /// there, so calling it after Decode does not overwrite loaded trains.
    /// </summary>
    public void Init(GameProfile gameProfile) {
        foreach (Profile p in gameProfile.GetAllProfiles<TrainProfile>()) {
            TrainProfile tp = (TrainProfile) p;
            if (tp != null)
                if (!Trains.ContainsKey(p.ProfileId)) {
                    Trains.Add(tp.ProfileId, new TrainState(tp));
                }
        }
    }

    public bool IsStationInConstruction {
        get {
            // ReadyToOpen still counts as construction until OpenStation is called.
            return StationState == StationConstructionState.InProgress || StationState == StationConstructionState.ReadyToOpen;
        }
    }

    public bool IsStationOpened {
        get {
            return StationState == StationConstructionState.Opened;
        }
    }

    /// <summary>
    /// Starts station construction
    /// </summary>
    /// <param name="time">Start time</param>
    public void StartStationConstruction(long time) {
        StationState = StationConstructionState.InProgress;
        ConstructionStartTime = time;
    }

    /// <summary>
    /// Skips the remaining time and does not touch the start time.
    /// </summary>
    public void SpeedupConstruction() {
        StationState = StationConstructionState.ReadyToOpen;
    }

    /// <summary>
    /// Makes station usable
    /// </summary>
    public void OpenStation() {
        StationState = StationConstructionState.Opened;
    }

    /// <summary>
    /// Checks whether station is ready to be marked as opened.
    /// </summary>
    /// <param name="station">Station controller (used to get construction duration)</param>
    /// <returns>True if time passed for completely build and station isn't opened yet, otherwise False</returns>
    public bool IsStationReadyToOpen(TrainStationBuildingController station) {
        UpdateStationState(station, false);

        return StationState == StationConstructionState.ReadyToOpen;
    }

    /// <summary>
    /// Updates station state
    /// </summary>
    /// <param name="station">Station controller (used to get construction duration)</param>
    /// <param name="refresh">If true, station controller will be refreshed</param>
    public void UpdateStationState(TrainStationBuildingController station, bool refresh = true) {
        // Moves only from InProgress, once the current time reaches start plus profile duration,
        // e.g. 100 + 50 is ready at 150.
        if (StationState == StationConstructionState.InProgress &&
            NanoTime.CurrentTime >= ConstructionStartTime + station.Profile.Duration)
            StationState = StationConstructionState.ReadyToOpen;
        if (refresh)
            station.Refresh();
    }

    /// <summary>
    /// Loading station state
    /// </summary>
    /// <param name="coder">Decoder to use</param>
    /// <returns>True if sucess, otherwise False</returns>
    public bool Decode(IDecoder coder) {
        int value;
        coder.Get("stationState", out value, 0);
        // A missing key reads as 0, the first value of StationConstructionState.
        StationState = (StationConstructionState)value;

        long time;
        coder.Get("constructionStartTime", out time, 0L);
        ConstructionStartTime = time;

        // Cleared before loading so that only saved trains remain.
        Trains.Clear();

        IDecoder trainsDecoder;
        if (coder.Get("trains", out trainsDecoder)) {
            for (int i = 0; i < trainsDecoder.Count; i++) {
                string key;
                if (trainsDecoder.GetKey(i, out key)) {
                    // Keys are profile ids written as decimal strings by Encode; a key that is not
                    // a number throws here.
                    int profileId = int.Parse(key);
                    TrainProfile profile = GameProfile.Instance.GetProfile<TrainProfile>(profileId);
                    // Trains whose profile no longer exists are dropped from the loaded state.
                    if (profile == null)
                        continue;

                    TrainState state = null;
                    trainsDecoder.Get(key, ref state);
                    Trains.Add(profileId, state);
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Saving station state
    /// </summary>
    /// <param name="coder">Encoder to use</param>
    public void Encode(IEncoder coder) {
        coder.Add("stationState", (int)StationState);
        coder.Add("constructionStartTime", ConstructionStartTime);

        IEncoder trainStates = coder.CreateEmpty();
        // Keys are stored as strings, and Decode parses them back to ints.
        foreach (var train in Trains)
            trainStates.Add(train.Key.ToString(), train.Value);

        coder.Add("trains", trainStates);
    }
}
