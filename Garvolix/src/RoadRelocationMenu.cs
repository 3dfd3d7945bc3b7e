/*
 * Runs road editing. Create loads the menu, caches the HUD and the default road profile, and sets
 * up a road construction manager that takes over level taps. The draw and erase buttons switch the
 * manager between construction and destruction, and they restyle both buttons. The menu closes
 * through its own ExitMenu or when the manager raises ExitHandler. Closing releases the manager if
 * it still handles taps, hides the construction panel and leaves the camera's road edit mode.
 */
using NanoUtils;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

using Vec2 = UnityEngine.Vector2;

public class RoadRelocationMenu : BaseMenu
{
 public RoadConstructionManager Manager;

  [SerializeField] private Button drawButton;
  [SerializeField] private Button eraseButton;
  [SerializeField] private Image eraseButtonImage;
  [SerializeField] private Text modeText;

  private HudMainMenu hud;
  private SelectionIndicator indicator;
  private RoadProfile defaultRoadProfile;

  private static readonly Vec2 SourceRoadPosition = new Vec2( 0f, 10f );
  private readonly Vec2 searchSize = new Vec2( 10f,10f );


  public static RoadRelocationMenu Create( RoadController road )
  {
    RoadRelocationMenu menu = Load<RoadRelocationMenu>();
    menu.hud = (HudMainMenu)MenuManager.Instance.HudMenu;
    // This must be set before InitializeSegment, because GetStartingPosition uses the profile when
    // no road is passed.
    menu.defaultRoadProfile = GameProfile.Instance.GetProfile<RoadProfile>( RoadProfile.Default );

    menu.InitializeSegment( road );

    return menu;
  }


  private void InitializeSegment(RoadController rc)
  {
		// With no road, a free spot near the camera is searched for; otherwise the road's own grid
		// position is the starting point.
		Vec2 initialPos = rc == null ? GetStartingPosition() : rc.State.PositionOnGrid;

    // Only a searched position is handed to the camera, converted from grid to world position; for
    // an existing road the camera gets no target.
    if (rc == null)
      CamCinematicController.Instance.ToggleRoadEditMode( true, LevelController.Instance.Grid.GetPosition( initialPos ) );
    else
      CamCinematicController.Instance.ToggleRoadEditMode( true );

		this.hud.ConstructionPanel.ConstructionMenuShown( ConstructionMenuCategory.Road );

    this.Manager = new RoadConstructionManager( LevelController.Instance, RoadConstructionManager.RoadManagerState.Construction );
    this.Manager.SelectRoad( initialPos );
		// Level taps now go to the manager, and ExitMenu compares against this to decide whether
		// the manager still needs Exit.
		LevelTouchController.Instance.TapHandler = this.Manager;
    this.Manager.ExitHandler += OnExitHandler;

    this.OnDrawModeSwitch();

	  // This runs after OnDrawModeSwitch, because SelectButton would otherwise make the erase
	  // button interactable again.
	  if (!GameState.Instance.PlayerState.IsUnlocked( Feature.RoadConstruction ))
		{
			eraseButton.image.material = Utility.GreyscaleUIMaterial;
			this.eraseButtonImage.material = Utility.GreyscaleUIMaterial;
			this.eraseButton.interactable = false;
		}
  }

  private void SelectButton( Button button, bool selected )
  {
    // The active mode's button grows to 1.05 with an overshoot and becomes non-interactable at
    // full alpha. The other button shrinks to 0.8 at alpha 0.6, so only the inactive mode can be
    // clicked.
    button.transform.DOScale( selected ? 1.05f : 0.8f, 0.2f ).SetEase(Ease.OutBack);
    button.interactable = !selected;

    var colorWithNewAlpha = button.image.color;
    colorWithNewAlpha.a = selected ? 1f : 0.6f;
    button.image.color = colorWithNewAlpha;
  }

  private Vec2 GetStartingPosition()
	{
		LevelGrid level = LevelController.Instance.Grid;
		RoadPlaceFinder rpf = new RoadPlaceFinder( level, this.defaultRoadProfile );
		Vec2 closestPointInRegion = GetClosestPointInBuildRegion( level );
		// Searches a square centred on the closest point. For example, the point (30,40) with
		// searchSize (10,10) gives the corner (20,30) and a size of 20x20.
		rpf.FindAvailableSpotsInRegion( closestPointInRegion - this.searchSize, this.searchSize * 2 );

		RoadPlaceFinder.PlaceSortCriterion[] sortCriteria = new RoadPlaceFinder.PlaceSortCriterion[]{
      RoadPlaceFinder.PlaceSortCriterion.Road, RoadPlaceFinder.PlaceSortCriterion.Distance
    };
		rpf.SortFoundPositions( sortCriteria, closestPointInRegion );

		// Takes the best-sorted spot, or falls back to SourceRoadPosition (0,10) when the search
		// found nothing.
		return rpf.foundPositions.Count > 0 ? rpf.foundPositions[0].position : RoadRelocationMenu.SourceRoadPosition;
  }

  private Vec2 GetClosestPointInBuildRegion( LevelGrid grid )
	{
		// The camera rig's XZ position is divided by the tile size to get grid units; for example,
		// (10,_,6) with tile size 2 gives (5,3).
		Vec2 topDownCamPos = Camera.main.transform.parent.position.GetXZ().GetDivided( grid.TileSize );
		Vec2 size = this.defaultRoadProfile.GetSizeForRotation( this.defaultRoadProfile.Region.GetFirstAllowedDirection( 0 ) );

    // Clamps the camera point into the road region, keeping a border of half the road's size for
    // its first allowed direction.
    return this.defaultRoadProfile.Region.Area.ClosestPointWithBorder( topDownCamPos, size * 0.5f );
	}


  public void OnDrawModeSwitch()
  {
    SelectButton( this.drawButton, true );
    SelectButton( this.eraseButton, false );

    this.Manager.SetMode( RoadConstructionManager.RoadManagerState.Construction );
    this.modeText.text = "ROADS - BUILD";
  }

  public void OnEraseModeSwitch()
  {
    SelectButton( this.drawButton, false );
    SelectButton( this.eraseButton, true );

    this.Manager.SetMode( RoadConstructionManager.RoadManagerState.Destruction );
    this.modeText.text = "ROADS - DEMOLISH";
  }

  private void OnExitHandler()
  {
    // Unsubscribes first, so that a repeated exit event from the manager does not close the menu
    // twice.
    this.Manager.ExitHandler -= OnExitHandler;

    ExitMenu();
  }

  public override void ExitMenu()
  {
    // The manager is exited only while it still owns level taps.
    if (LevelTouchController.Instance.TapHandler == this.Manager)
    {
      this.Manager.Exit();
    }
    base.ExitMenu();

    this.hud.ConstructionPanel.ConstructionMenuHidden();

    CamCinematicController.Instance.ToggleRoadEditMode( false );
  }
}
