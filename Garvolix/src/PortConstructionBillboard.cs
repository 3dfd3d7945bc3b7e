/*
 * Supplies the port's data to the station construction billboard: duration and end time from the
 * port profile and the port order state, plus state checks and updates. The state is fetched
 * lazily from the tasks state.
 */
using UnityEngine;

public class PortConstructionBillboard : StationConstructionBillboard {
  private CityPortBuildingController cityPort;
  private PortOrderData state;

  protected override float Duration {
    get {
      return cityPort.Profile.Duration;
    }
  }

  protected override long EndTime {
    get {
      // A start of 1000 and a duration of 300 give an end time of 1300.
      return state.PortConstructionStartTime + cityPort.Profile.Duration;
    }
  }

  protected override void UpdateState() {
    state.UpdatePortState(cityPort, true);
  }

  protected override bool BuildingReady(){
    // Ready only after Create has set the port.
    return cityPort != null;
  }

  protected override bool InitState() {
    // Fetched once and cached; false tells the caller no port order state exists yet.
    if (state == null) {
      state = GameState.Instance.TasksState.PortOrder;
    }

    return state != null;
  }

  protected override bool IsInConstruction() {
    return state.IsPortInConstruction;
  }

  protected override bool IsReadyToOpen() {
    return state.IsPortReadyToOpen(cityPort);
  }

  public static PortConstructionBillboard Create(CityPortBuildingController _cityPort) {
    var billboard = Instantiate(Assets.Load<PortConstructionBillboard>("Menus/PortConstructionBillboard"));
    billboard.TrackedObject = _cityPort.gameObject;
    billboard.cityPort = _cityPort;
    billboard.Offset = _cityPort.GetTopPosition();

    return billboard;
  }

  public void OnSpeedupButtonClicked() {
    StateManager.Instance.PortConstructionSpeedup(cityPort, () => {
      // The callback passed to PortConstructionSpeedup disables the speed-up button so later taps
      // do nothing.
      speedupButton.interactable = false;
    });
  }

  public override void RefreshOffset() {
    Offset = cityPort.GetTopPosition();
  }
}
