/*
 * Train station construction billboard: supplies the base class with the station profile's
 * duration and an end time of construction start plus that duration, for example 1000 + 600 =
 * 1600. Station state is fetched lazily from the global task state, and Create sets the station
 * and its top offset.
 */
using UnityEngine;

public sealed class TrainConstructionBillboard : StationConstructionBillboard
{
    private TrainStationBuildingController station;
    private TrainStationState state;

    protected override float Duration { get { return station.Profile.Duration; } }
    protected override long EndTime { get { return state.ConstructionStartTime + station.Profile.Duration; } }

    protected override void UpdateState()
    {
        state.UpdateStationState(station, true);
    }

    protected override bool BuildingReady()
    {
        // Stays false until Create has assigned the station, so Init does nothing before then.
        return station != null;
    }

    /// <summary>
    /// Caches the state on first success; later calls reuse it even if the global state changes.
    /// </summary>
    protected override bool InitState()
    {
        if (state == null)
        {
            state = GameState.Instance.TasksState.TrainStation;
        }
        return state != null;
    }

    protected override bool IsInConstruction()
    {
        return state.IsStationInConstruction;
    }

    protected override bool IsReadyToOpen()
    {
        return state.IsStationReadyToOpen(station);
    }

    public static TrainConstructionBillboard Create(TrainStationBuildingController _station)
	{
        TrainConstructionBillboard component = UnityEngine.Object.Instantiate<TrainConstructionBillboard>(Assets.Load<TrainConstructionBillboard>("Menus/TrainConstructionBillboard"));
        component.TrackedObject = _station.gameObject;
        component.station = _station;
		component.Offset = _station.GetTopPosition();

		return component;
	}

	public void OnSpeedupButtonClicked()
    {
    }

    public override void RefreshOffset()
    {
        Offset = station.GetTopPosition();
    }
}
