/*
 * Places a celebrity's plot on the level grid. Create looks for a free position in the celebrity's
 * allowed region and picks the plot asset that matches the celebrity's house building. It then
 * instantiates that asset and passes the position to Initialize, which places the object, builds
 * its State and syncs the order billboard. Tapping the plot moves the camera to the first airport
 * on the grid, then opens the airport menu for this celebrity.
 */
using NanoUtils;
using UnityEngine;

public class CelebrityPlotController : LevelObjectController
{
    public CelebrityPlotState State { get; set; }

    public CelebrityState Celebrity;
    public int Identifier;

    BuildingProfile targetBuilding;

    [SerializeField]
    GameObject plotNode;

    /// <summary>
    /// Returns null when no free position is found, when the plot id is zero or negative, or when
    /// loading and instantiating gives no controller, so callers must check the result.
    /// </summary>
    public static CelebrityPlotController Create(CelebrityState celebrity)
    {
        Vector2 pos;
        CelebrityPlotController controller = null;
        if (FindEmptyPositionInAllowedRegion(celebrity, out pos))
        {
            int plotId = Parameters.Instance.GetPlotForCelebrityBuilding(celebrity.Profile.HouseId);
            if(plotId > 0)
            {
                controller = Instantiate(Assets.LoadCelebrityPlot(plotId,
                    string.Format ("Buildings/BuildingAssets/{0}-prefab", plotId)));
                if (controller != null)
                {
                    // Identifier and Celebrity are set before Initialize because it reads both for
                    // the object name and the house lookup.
                    controller.Identifier = plotId;
                    controller.Celebrity = celebrity;
                    controller.Initialize(pos);
                }
            }
        }
        return controller;
    }

    protected void Initialize(Vector2 position)
    {
        name = string.Format("[{0}] {1} plot", Identifier, Celebrity.Profile.Name);
        Vector2 sizeOffset = position;
        transform.position = LevelController.Instance.Grid.GetPosition(position);
        transform.SetParent(LevelController.Instance.transform);

        targetBuilding = GameProfile.Instance.GetProfile<BuildingProfile>(Celebrity.Profile.HouseId);
        // The house footprint is scaled by 0.5 on x and 1 on y, so a 4x3 footprint gives a 2x3
        // target size.
        Vector2 targetSize = targetBuilding.SizeOnGrid.GetMultiplied(new Vector2(0.5f, 1));

        State = new CelebrityPlotState(sizeOffset, targetSize);

        meshNode = plotNode;
        // Offsets the mesh by half the target size from the plot origin, which centres it over the
        // target area.
        meshNode.transform.localPosition = LevelController.Instance.Grid.GetPosition(targetSize * 0.5f);

		RefreshOrderBillboard();
    }

    protected override void ReloadModel()
    {
    }

    private void RefreshOrderBillboard()
    {
        CelebrityOrderBillboard order = GetBillboard<CelebrityOrderBillboard>();

        // A billboard is added only when an order exists and none is shown, and an existing one is
        // closed once the order is gone; otherwise nothing changes.
        bool hasOrder = Celebrity != null && Celebrity.OngoingOrder != null;
        bool hasBillboard = order != null;

        if (hasOrder && !hasBillboard)
        {
            MenuManager.Instance.BillboardManager.AddBillboardMenu(CelebrityOrderBillboard.CreateWithPlot(this), 0f);
        }
        else if (!hasOrder && hasBillboard)
        {
            order.Close();
        }
    }

    public override void OnTap()
    {
        AirportBuildingController airport = LevelController.Instance.Grid.GetFirstLevelObjectWithType<AirportBuildingController>();
        if(airport != null)
        {
            // The menu opens from the move callback, so it appears only after the camera arrives;
            // with no airport on the grid the tap does nothing.
            CamCinematicController.Instance.MoveTo(airport.MeshInfo.transform.position, 1, ShowAirportMenuForCelebrity);
        }
    }

    void ShowAirportMenuForCelebrity()
    {
        // cinematic completed, launch the menu
        MenuManager.Instance.ShowMenu (AirportMenu.CreateWithCelebrity (Celebrity), MenuManager.MenuDisplayMode.Instant);
    }
}
