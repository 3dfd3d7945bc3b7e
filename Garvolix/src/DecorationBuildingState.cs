/// <summary>
/// Building state with no data or behaviour beyond the base building state.
/// </summary>
public class DecorationBuildingState : BuildingState {
    public DecorationBuildingState() {
    }

    public DecorationBuildingState(int profileId) : base(profileId) {
    }
}
