/// <summary>
/// Every tap shows the Services feature-lock popup, whatever the building's state.
/// </summary>
public class JobCenterBuildingController : StaticCityBuildingController
{
    protected override void HandleTap()
    {
        MenuManager.Instance.ShowMenu(FeatureLockPopup.Create(Feature.Services), MenuManager.MenuDisplayMode.Single);
    }
}
