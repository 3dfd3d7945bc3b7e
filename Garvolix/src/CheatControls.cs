using System;
using NanoUtils;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Profiling;
using Facebook.Unity;

public class CheatControls : MonoBehaviour {

	public UnityEngine.UI.Text framerateLabel;
	public UnityEngine.UI.Text memoryLabel;
	private static NanoLog logger = NanoLog.CreateLogger ("Cheats", new Color (1.0f, 0.38f, 0.13f), true);
	private long primitiveFrameCount = 0;

	// Time offset
	public UnityEngine.UI.Text timeOffsetLabel;
	public UnityEngine.UI.Text displayedTimeLabel;

	public RectTransform cheatMenu;

	// Tabs (For Artists)
	[Header ("Tabs")]
	public GameObject cheatTab;
	public GameObject debugLogTab;
	public GameObject buildInfoTab;
	public GameObject parserTab;

	public Button cheatTabButton;
	public Button debugLogTabButton;
	public Button buildInfoTabButton;
	public Button parserTabButton;

	[Header ("Cheat Buttons")]
	public List<Button> offlineButtons;

	public UnityEngine.UI.Image collectibleImage;
	public UnityEngine.UI.Image resourceImage;

	[Header ("Dev Console")]
	public DevConsoleView devConsole;

	[Header ("Build Info")]
	public BuildInfoView buildInfo;

	[Header ("Parser")]
	public ParserView parser;

	[Header ("Issues")]
	public UnityEngine.UI.Image connectionRejected;
	public UnityEngine.UI.Text connectionRejectedLabel;

	public UnityEngine.UI.Text lowMemoryErrorLabel;
	int timesReceivedLowMemory = 0;

	private List<ELVIVEX.Request> rejectedRequests = new List<ELVIVEX.Request> ();

	private Button lastTabButton;
	private GameObject lastTab;

	public static GameObject Create(Transform parentTransform)
	{
		return MonoBehaviour.Instantiate( Assets.Load( "Prefabs/Cheat Canvas" ), parentTransform ) as GameObject;
	}

	public void Start(){
		// Hides the parent canvas on start, so the panel stays hidden until something activates it
		// again.
		transform.parent.gameObject.SetActive(false);
	}

	void DisableOfflineButtonsIfNecessary(){

		// When the server is enabled, the offline-only buttons are hidden.
		if (GameController.Instance.Config.ServerEnabled) {
			for(int i = 0; i < offlineButtons.Count; i++){
				offlineButtons[i].gameObject.SetActive(false);
			}
		}
	}

	void Update()
	{
		primitiveFrameCount++;
	}

	void UpdateFPS () {
		// Reserved memory is in bytes; two integer divisions by 1024 give whole megabytes, rounded
		// down.
		memoryLabel.text = string.Format("Objects: {0} Memory: {1}MB", NumberOfObjectsInScene (), Profiler.GetTotalReservedMemoryLong()/1024/1024);
		// The count is frames since the last UpdateFPS call, so it reads as frames per second only
		// if UpdateFPS runs once a second; it is reset right after display.
		framerateLabel.text = string.Format ("{0} FPS", primitiveFrameCount);
		primitiveFrameCount = 0;
	}

	private static int NumberOfObjectsInScene() {
		int count = 0 ;
		foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects()) {
			// Passing true counts inactive objects as well, and every Transform, root included,
			// counts as one object.
			count += root.GetComponentsInChildren<Transform>(true).Length;
		}
		return count ;
	}

	/// <summary>
	/// Refreshes the time offset string.
	/// </summary>
	void RefreshTimeOffset(){
		if (GameState.Instance != null) {
			timeOffsetLabel.text = string.Format("<color=yellow><b>{0}</b></color> is the current time offset", NanoTime.TimeToVerboseString(GameState.Instance.UserState.TimeOffset, true));
		}
	}

	public void OpenCheatMenu()
	{
		// Y of -1050 is the open position and 0 (in CloseCheatMenu) the closed one; both values
		// must change together if the menu layout moves.
		cheatMenu.anchoredPosition = NanoUtils.Utility.SetY(cheatMenu.anchoredPosition, -1050);
		RefreshTimeOffset ();
	}

	public void CloseCheatMenu()
	{
		cheatMenu.anchoredPosition = NanoUtils.Utility.SetY (cheatMenu.anchoredPosition, 0);
	}

	protected void InitializeTabs()
	{
		//Tab turn off
		TabTurnOff (debugLogTabButton, debugLogTab);
		TabTurnOff (buildInfoTabButton, buildInfoTab);
		TabTurnOff (parserTabButton, parserTab);
		SwapTab (cheatTabButton, cheatTab);
	}

	public void OnCheatTabClicked()
	{
		SwapTab (cheatTabButton, cheatTab);
	}

	public void OnDebugLogTabClicked()
	{
		SwapTab (debugLogTabButton, debugLogTab);
	}

	public void OnBuildInfoTabClicked()
	{
		SwapTab (buildInfoTabButton, buildInfoTab);
	}

	public void OnParserTabClicked()
	{
		SwapTab (parserTabButton, parserTab);
	}

	protected void TabTurnOff(Button tabButton, GameObject tabNode)
	{
		tabButton.interactable = true;
		tabNode.SetActive(false);
	}

	protected void SwapTab(Button tabButton, GameObject tabNode)
	{
		tabButton.interactable = false;
		tabNode.SetActive(true);
		if (lastTabButton != null) 
		{
			lastTabButton.interactable = true;
		}
		if(lastTab != null)
		{
			lastTab.SetActive (false);
		}

		lastTabButton = tabButton;
		lastTab = tabNode;
	}
	//Cheat menu stuff
	/// <summary>
	/// Raises the play intro video clicked event.
	/// </summary>
	public void OnPlayIntroVideoClicked()
	{
		CloseCheatMenu ();

		GameController.Instance.PlayIntroVideo ();
		CamCinematicController.Instance.RunFirstIntroAnimation ();
	}

	/// <summary>
	/// Raises the rate game clicked event.
	/// </summary>
	public void OnRateGameClicked()
	{
		CloseCheatMenu ();

		Application.OpenURL (RatePopupManager.AppStoreLink);
	}

	//! Clear Everything Cheat
	/// <summary>
	/// Raises the clear extensions clicked event.
	/// </summary>
	public void OnClearExtensionsClicked()
	{
		// Get the total cost
		List<ExtensionProfile> profiles = Utility.Cast<ExtensionProfile>(GameProfile.Instance.GetAllProfiles<ExtensionProfile>());
		ResourceDictionary costResources = ResourceDictionary.Create (0, 0, 0, 0, 0, 0);
		foreach (ExtensionProfile profile in profiles)
		{
			if (!GameState.Instance.LevelState.UnlockedExtensions.Contains(profile))
			{
				costResources.Add (profile.Cost.Generate ());
			}
		}

		StateManager.Instance.GiveResources (costResources);

		// Unlock every extension.
		foreach (ExtensionProfile profile in profiles)
		{
			if (!GameState.Instance.LevelState.UnlockedExtensions.Contains(profile))
			{
				StateManager.Instance.Expand (profile, false);
			}
		}

		// Iterates over a copy because RemoveExtension changes the grid's extension list.
		List<ExtensionController> copyOfExtensions = new List<ExtensionController> (LevelController.Instance.Grid.Extensions);

		foreach (ExtensionController extension in copyOfExtensions) {
			LevelController.Instance.RemoveExtension (extension);
		}

		// The camera bounds are refreshed after the extensions are removed, since the level area
		// has changed.
		LevelTouchController.Instance.CameraController.RefreshPivotBounds(LevelController.Instance.GetCameraPivotBounds());
	}

	/// <summary>
	/// Raises the populate button clicked event.
	/// </summary>
	public void OnPopulateButtonClicked()
	{
		Populate (1f);
	}

	protected void Populate(float percentage)
	{
		// Turn off for the duration of the build
		SoundManager.Instance.SFX_ON = false;

        // Grids are 60 in max size.
        int buildingPopulationSize = (int)(Mathf.Sqrt(percentage) * 60f);

        // Remove all already placed objects
        OnRemoveAllButtonClicked();

        LevelController curLevel = LevelController.Instance;

        // Create Roads
        RoadConstructionManager roadManager = new RoadConstructionManager(curLevel, RoadConstructionManager.RoadManagerState.Construction, false);
        roadManager.SelectRoad(new Vector2(0, 0), true);

        // Build a square of one's, in order to form a strong base
        for (int i = 0; i < buildingPopulationSize - 1; i += 7){
            for(int j = -1; j < buildingPopulationSize -1; ){
                j++;
                for (; j < buildingPopulationSize - 1; j++){
                    if (curLevel.Grid.IsGridPositionEmptyOrObjectType(typeof(RoadController), new Vector2(i, j), Vector2.one)){
                        roadManager.AddRoad(new Vector2(i, j));
                    }else{
                        break;
                    }
                }
            }
        }

        // Build an /|\/ shape in order to connect all lines (since every 7 lines starting from 0 we have a building)
        for (int i = 0; i < buildingPopulationSize - 1; i += 7){
            for (int j = -1; j < buildingPopulationSize - 1;){
                j++;
                for (; j < buildingPopulationSize - 1; j++){
                    if (curLevel.Grid.IsGridPositionEmptyOrObjectType(typeof(RoadController), new Vector2(j, i), Vector2.one)){
                        roadManager.AddRoad(new Vector2(j, i));
                    }else{
                        break;
                    }
                }
            }
        }

        // Roads are committed before buildings are placed so the emptiness checks below see them
        // as occupied.
        roadManager.SaveAndReset();
        roadManager.Exit();

        // Load all default buildings and split them between residential and two sized specias
        List<int> profiledSpecialBuildingsIds = new List<int>();
        List<int> profiledResidentialBuildingsIds = new List<int>();

		Rect defArea = new Rect(0, 0, 60, 60);
		List<Profile> profiledBuildings = GameProfile.Instance.GetAllProfiles<BuildingProfile>();
		foreach (BuildingProfile profile in profiledBuildings)
		{
            GameObject prefab = Assets.LoadBuildingPrefab(profile);
            if (prefab == null)
            {
                // Missing prefabs with IDs strictly between 15500 and 15505 are skipped without a
                // warning; all others are logged.
                if (profile.ProfileId <= 15500 || profile.ProfileId >= 15505)
                {
                    logger.W("Missing building prefab: " + profile.ProfileId);
                }
                continue;
            }

			if (!profile.IsRoot) 
			{
				continue;
			}

            // If the area is outside the defined region, ignore this building.
            if (!profile.Region.Area.Overlaps(defArea))
            {
                continue;
            }

			// Only 2x2 footprints are used as residential fill; every other size goes to the
			// special list.
			if (profile.SizeOnGrid.x == 2 && profile.SizeOnGrid.y == 2) 
			{
				profiledResidentialBuildingsIds.Add (profile.ProfileId);
			} 
			else 
			{
				profiledSpecialBuildingsIds.Add (profile.ProfileId);
			}
		}

        logger.W("Populate: loaded " + profiledSpecialBuildingsIds.Count + " special and " + profiledResidentialBuildingsIds.Count + " residential buildings.");

        // Build 3x3 layout filled with upgraded buildings

        int specialIndex = 0;
        // Blocks start at 1, 8, 15, ... so each 6-cell block sits between two road lines. With
        // size 60 the bound is 54, giving 8 blocks per side.
        for (int i = 1; i < buildingPopulationSize - 6; i += 7){
            for (int j = 1; j < buildingPopulationSize - 6; j += 7){
                // Throws if no special building qualified. The index only advances when a state
                // was created, cycling through the list with the modulo.
                int profileId = profiledSpecialBuildingsIds[specialIndex];
                BuildingState bState = BuildingState.Create(profileId);
                if (bState != null)
                {
                    // Special buildings are placed at the block's corner cell with rotation 2,
                    // before the residential ring is filled.
                    bState.SetTransform(new Vector2(i, j), 2);
                    if(curLevel.Grid.IsGridPositionEmpty(bState.PositionOnGrid, bState.SizeOnGrid))
                    {
                        UpgradeBuilding(0.1f, bState);

                        //Set Building on spot
                        LevelObjectController bController = curLevel.CreateLevelObject(bState);
                        StateManager.Instance.AddLevelObject(bController, curLevel);
                        curLevel.AddLevelObjectToLevel(bController);
                    }
                    specialIndex = (specialIndex + 1) % profiledSpecialBuildingsIds.Count;
                }
                
                // Fills a 3x3 pattern of 2x2 slots at offsets 0, 2 and 4 and skips the centre
                // slot. Slots already taken by the special building fail the emptiness check and
                // are skipped too.
                for (int k = 0; k <= 4; k += 2){
                    for (int v = 0; v <= 4; v += 2){
                        if (k == 2 && v == 2)
                        {
                            continue;
                        }

                        Vector2 residentialPos = new Vector2(Mathf.Floor(i + k), Mathf.Floor(j + v));
                        if (!curLevel.Grid.IsGridPositionEmpty(residentialPos, new Vector2(2, 2)))
                        {
                            continue;
                        }
                        profileId = profiledResidentialBuildingsIds[UnityEngine.Random.Range(0, profiledResidentialBuildingsIds.Count)];
                        bState = BuildingState.Create(profileId);
                        if (bState != null)
                        {
                            UpgradeBuilding(0.1f, bState);
                            // Rotation comes from the slot: middle row (v == 2) gives 3 on the k
                            // == 0 side and 1 on the far side; v == 0 gives 2; v == 4 gives 0.
                            bState.SetTransform(residentialPos, v == 2 ? (k == 0 ? 3 : 1) : (v == 0 ? 2 : 0));
                            //Set Building on spot
                            LevelObjectController bController = curLevel.CreateLevelObject(bState);
                            StateManager.Instance.AddLevelObject(bController, curLevel);
                            curLevel.AddLevelObjectToLevel(bController);
                        }
                    }
                }
            }
        }

        // Start up

        TrafficManager.Instance.Load();
        TrafficManager.Instance.SpawnVehicles();
        LevelController.Instance.RefreshPowerGrid(true, true);
        LevelController.Instance.RecalculateZoningEffect();
        LevelController.Instance.ExitEditingMode();

        GameController.Instance.CityManager.RefreshUpgradeables(true);
        Resources.UnloadUnusedAssets();
    }


    protected void UpgradeBuilding(float chance, BuildingState bState)
    {
        // Each pass continues with probability 1 - chance. With 0.1, a building gets about 9
        // upgrades on average unless it reaches a Final upgrade first.
        while (UnityEngine.Random.value > chance)
        {
            LevelObjectProfile.LevelObjectUpgrade currentUpgrade = bState.GetCurrentUpgradeLevel();
            if (currentUpgrade.Type == LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Final)
            {
                break;
            }

            // Picks one of the available upgrade branches at random. An empty UpgradeIds list
            // throws here.
            int upgradeProfileId = currentUpgrade.UpgradeIds[UnityEngine.Random.Range(0, currentUpgrade.UpgradeIds.Count)];
            UpgradeProfile upgradeProfile = GameProfile.Instance.GetProfile<UpgradeProfile>(upgradeProfileId);
            if (upgradeProfile == null)
            {
                logger.W("Missing upgrade profile: " + upgradeProfileId);
                // A missing profile ends upgrading for this building, keeping the upgrades already
                // applied.
                return;
            }

            switch (currentUpgrade.Type)
            {
                case LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Shape:
                    BuildingProfile bProfile = GameProfile.Instance.GetProfile<BuildingProfile>(upgradeProfileId);
                    GameObject upgradePrefab = Assets.LoadBuildingPrefab(bProfile);
                    if(upgradePrefab == null)
                    {
                        logger.W("Missing shape upgrade prefab: " + bProfile.ProfileId);
                        return;
                    }
                    new ShapeConstructionState(0, upgradeProfile).End(bState);
                    break;

                case LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Addon:
                    new AddonConstructionState(0, upgradeProfile).End(bState);
                    break;
                case LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Color:
                    new ColorConstructionState(0, new Dictionary<int, Vector3>(), upgradeProfile).End(bState);
                    break;
                case LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Empty:
                    new EmptyConstructionState(0, upgradeProfile).End(bState);
                    break;
                default:
                    logger.W("Unknown upgrade type on building: " + bState.ProfileId);
                    break;
            }
            // Construction is ended after every upgrade so the next GetCurrentUpgradeLevel reads
            // the new level.
            bState.EndConstruction();
        }
    }

	/// <summary>
	/// Places the building on the first free spot inside the area.
	/// </summary>
	/// <returns><c>true</c>, if building was placed, <c>false</c> otherwise.</returns>
	/// <param name="rowOfLastPlaced">Row of last placed.</param>
	/// <param name="columnOfLastPlaced">Column of last placed.</param>
	/// <param name="distanceBetweenRows">Distance between rows.</param>
	/// <param name="distanceBetweenColumns">Distance between columns.</param>
	/// <param name="offsetFromStart">Offset from start.</param>
	/// <param name="objState">Object state.</param>
	/// <param name="defArea">Def area.</param>
	protected bool PlaceBuilding(ref int rowOfLastPlaced, ref int columnOfLastPlaced, int distanceBetweenRows, int distanceBetweenColumns, int offsetFromStart, BuildingState objState, Rect defArea)
	{
		if (objState != null) {
			// Scans forward along the row until a free spot is found. On overflow past xMax it
			// wraps to row 1, not 0, and moves to the next column.
			while (!LevelController.Instance.Grid.IsGridPositionEmpty (new Vector2 (rowOfLastPlaced * distanceBetweenRows, columnOfLastPlaced * distanceBetweenColumns + offsetFromStart), objState.SizeOnGrid)) {
				rowOfLastPlaced += 1;
				if (rowOfLastPlaced * distanceBetweenRows + objState.SizeOnGrid.x > defArea.xMax) {
					rowOfLastPlaced = 1;
					columnOfLastPlaced = columnOfLastPlaced + 1;
				}
				// Returns false once the column passes yMax; callers stop placing that group.
				if (columnOfLastPlaced * distanceBetweenColumns + offsetFromStart + objState.SizeOnGrid.y > defArea.yMax) {
					return false;
				}
			}

			objState.PositionOnGrid = new Vector2 (rowOfLastPlaced * distanceBetweenRows, columnOfLastPlaced * distanceBetweenColumns + offsetFromStart);

			//Set Building on spot
			LevelObjectController bController = LevelController.Instance.CreateLevelObject (objState);
			StateManager.Instance.AddLevelObject (bController, LevelController.Instance);
			LevelController.Instance.AddChildLevelObject (bController);
			// Advances past the placed spot so the next call starts after it.
			rowOfLastPlaced = rowOfLastPlaced + 1;
		}
		// A null state counts as success, so callers continue with the next profile.
		return true;
	}

	/// <summary>
	/// Places every building type on the level, grouped by type.
	/// </summary>
	protected void ShowAllBuldings()
	{
		List<BuildingProfile> businessIds = new List<BuildingProfile>();
		List<BuildingProfile> residentialIds = new List<BuildingProfile>();
		List<BuildingProfile> otherIds = new List<BuildingProfile>();

		Rect defArea = new Rect(0, 0, 60, 60);
		List<Profile> profiledBuildings = GameProfile.Instance.GetAllProfiles<BuildingProfile>();
		foreach (BuildingProfile profile in profiledBuildings) 
		{
            GameObject prefab = Assets.LoadBuildingPrefab(profile);
            if (prefab == null)
            {
                logger.W("Missing building prefab: " + profile.ProfileId);
                continue;
            }

			if (!profile.IsRoot || profile.IsHiddenInMenu) 
			{
				continue;
			}

			switch (profile.Type) 
			{
				case LevelObjectProfile.ObjectType.Business:
					businessIds.Add(profile);
					break;
				case LevelObjectProfile.ObjectType.Residential:
					residentialIds.Add(profile);
					break;
				case LevelObjectProfile.ObjectType.City:
					if (!profile.IsHiddenInMenu) 
					{
						otherIds.Add(profile);
					}
					break;
				default:
					otherIds.Add(profile);
					break;
			}
		}

		logger.W("Fashion Show: loaded <b>" + businessIds.Count + "</b> business, <b>" + 
			residentialIds.Count + "</b> residential buildings and <b>" + otherIds.Count + "</b> other buildings.\nNot as pretty anymore though.");

		// Show all the objects for debug
		int offsetBetweenRows = 5;
		int offsetBetweenCols = 5;
		int offsetFromZero = 1;
		int buildingRow = 0;
		int buildingCol = 0;

		// The row counter is passed by ref as offsetFromZero and buildingRow as the fixed offset.
		// Rows and columns are 5 cells apart, and each group starts one column after the last
		// group ended.
		for (int i = 0; i < businessIds.Count; i++)
		{
			if (!PlaceBuilding (ref offsetFromZero, ref buildingCol, offsetBetweenRows, offsetBetweenCols, buildingRow, BuildingState.Create(businessIds[i]), defArea))
			{
				break;
			}
		}
		//Prepare to place residential
		buildingCol += 1;
		// Residential and other groups restart at row 0 and add offsets 2 and 4, so the groups sit
		// at different positions within a column.
		offsetFromZero = 0;
		buildingRow = 2;

		for (int i = 0; i < residentialIds.Count; i++)
		{
			if (!PlaceBuilding (ref offsetFromZero, ref buildingCol, offsetBetweenRows, offsetBetweenCols, buildingRow, BuildingState.Create(residentialIds[i]), defArea))
			{
				break;
			}
		}
		//Prepare to place other buildings
		buildingCol += 1;
		offsetFromZero = 0;
		buildingRow = 4;

		for (int i = 0; i < otherIds.Count; i++)
		{
			if (!PlaceBuilding (ref offsetFromZero, ref buildingCol, offsetBetweenRows, offsetBetweenCols, buildingRow, BuildingState.Create(otherIds[i]), defArea))
			{
				break;
			}
		}


		RoadConstructionManager roadManager = new RoadConstructionManager(LevelController.Instance, RoadConstructionManager.RoadManagerState.Construction, false);
		roadManager.SelectRoad(new Vector2(0, 0), true);
		//Row roads
		for (int i = 0; i < defArea.xMax; i++) {
			// Each line is drawn from the edge at 0 to xMax or yMax and committed only when the
			// manager reports it valid; invalid lines are dropped.
			roadManager.SelectRoad(new Vector2(i, 0), false);
			roadManager.AddRoad (new Vector2(i, defArea.yMax));
			if (roadManager.IsValid()) {
				roadManager.SaveAndReset();
			}
		}

		//Column roads
		for (int i = 0; i < defArea.yMax; i++) {
			roadManager.SelectRoad(new Vector2(0, i), false);
			roadManager.AddRoad (new Vector2(defArea.xMax, i));
			if (roadManager.IsValid()) {
				roadManager.SaveAndReset();
			}
		}

		// Commits a pending valid selection, or resets it so no partial road remains.
		if (roadManager.IsValid()) {
			roadManager.SaveAndReset();
		} else { 
			roadManager.Reset();
		}
		TrafficManager.Instance.Load();
		TrafficManager.Instance.SpawnVehicles();

		GameController.Instance.CityManager.RefreshUpgradeables(true);
		Resources.UnloadUnusedAssets();
	}

	//! Get Resources
	/// <summary>
	/// Raises the get cash clicked event.
	/// </summary>
	public void OnGetCashClicked(UnityEngine.UI.Text label){
		// Non-numeric or non-positive input gives 0 or less and grants nothing.
		if(Utility.ParseInt(label.text, 0) > 0){
			StateManager.Instance.GiveResources( ResourceDictionary.Create( Utility.ParseInt(label.text, 0), 0, 0, 0, 0, 0 ) );
		}
	}

	/// <summary>
	/// Raises the get gems clicked event.
	/// </summary>
	public void OnGetGemsClicked(UnityEngine.UI.Text label){
		if(Utility.ParseInt(label.text, 0) > 0){
			StateManager.Instance.GiveResources( ResourceDictionary.Create( 0, Utility.ParseInt(label.text, 0), 0, 0, 0, 0 ) );
		}
	}

	/// <summary>
	/// Raises the get gold clicked event.
	/// </summary>
	public void OnGetGoldClicked(UnityEngine.UI.Text label){
		if(Utility.ParseInt(label.text, 0) > 0){
			StateManager.Instance.GiveResources( ResourceDictionary.Create( 0, 0, Utility.ParseInt(label.text, 0), 0, 0, 0 ) );
		}
	}

	/// <summary>
	/// Raises the get resource clicked event.
	/// </summary>
	public void OnGetResourceClicked(UnityEngine.UI.Text label){
		List<GameResource> resourceSprite = new List<GameResource>{ GameResource.Gold, GameResource.Stars, GameResource.Tourists };
		// The resource image's sprite name holds the index of the current resource, written by the
		// previous and next handlers. A name that does not parse gives 0 (Gold).
		int curResourceNum = Utility.ParseInt (resourceImage.sprite.name.Replace ("-item", string.Empty), 0);
		GameResource curResource = resourceSprite [curResourceNum];

		if(Utility.ParseInt(label.text, 0) > 0){	
			StateManager.Instance.GiveResources( ResourceDictionary.CreateWithGameResource(curResource, Utility.ParseInt(label.text, 0)));
		}
	}

	/// <summary>
	/// Raises the previous resource clicked event.
	/// </summary>
	/// <param name="image">Image.</param>
	public void OnPreviousResourceClicked(Image image)
	{
		List<GameResource> resources = 
			new List<GameResource> {
				GameResource.Gold, 
				GameResource.Stars, 
				GameResource.Tourists
			};

		int resourceNum = Utility.ParseInt(image.sprite.name.Replace ("-item", string.Empty), 0);

		// Adding Count keeps the index non-negative before the modulo: 0 steps back to 2.
		int newResourceNum = (resourceNum - 1 + resources.Count) % resources.Count;

		GameResource tmpResource = resources [newResourceNum];
		// The new index is written into the sprite name so later clicks can read it back.
		tmpResource.Sprite.name = newResourceNum.ToString ();

		image.sprite = tmpResource.Sprite;
	}

	/// <summary>
	/// Raises the next resource clicked event.
	/// </summary>
	/// <param name="image">Image.</param>
	public void OnNextResourceClicked(Image image)
	{
		List<GameResource> resources = new List<GameResource> { GameResource.Gold, GameResource.Stars, GameResource.Tourists };

		int resourceNum = Utility.ParseInt(image.sprite.name.Replace ("-item", string.Empty), 0);

		// Adding Count is not needed here but does no harm: 2 wraps to 0.
		int newResourceNum = (resourceNum + 1 + resources.Count) % resources.Count;

		GameResource tmpResource = resources [newResourceNum];
		tmpResource.Sprite.name = newResourceNum.ToString ();

		image.sprite = tmpResource.Sprite;
	}

	/// <summary>
	/// Raises the get level clicked event.
	/// </summary>
	/// <param name="label">Label.</param>
	public void OnGetLevelClicked(UnityEngine.UI.Text label){
		if(Utility.ParseInt(label.text, 0) < 1){
			return;
		}
		ResourceDictionary resources = ResourceDictionary.Create(0, 0, 0, 0, 0, 0);
		int newLevel = Utility.ParseInt(label.text, 0);
		// Sums the experience of each level from the current one up. With level 5 and input 3 it
		// adds the amounts for levels 5 and 6, then the amount for level 7 minus the experience
		// already held.
		for (int i = 0; i < newLevel - 1; i++) { // -1 as we set to last exp anyway
			resources.Experience += Parameters.Instance.GetExperienceForLevelSingle(GameState.Instance.PlayerState.Level + i);
		}

		resources.Experience += Parameters.Instance.GetExperienceForLevelSingle(GameState.Instance.PlayerState.Level + newLevel - 1) - GameState.Instance.PlayerState.Experience;
		StateManager.Instance.GiveResources (resources);
	}

	/// <summary>
	/// Raises the more resources clicked event.
	/// </summary>
	/// <param name="label">Label.</param>
	public void OnMoreResourcesClicked(Text label)
	{
		int tmp = Utility.ParseInt (label.text, 0);
		// Raises by 10% with a step of at least 1: 0 gives 1, 50 gives 55, 1000 gives 1100.
		label.text = Mathf.RoundToInt(Mathf.Clamp(tmp + Mathf.Clamp(tmp * 0.1f, 1f, int.MaxValue), 0f, int.MaxValue)).ToString();
	}

	/// <summary>
	/// Raises the less resources clicked event.
	/// </summary>
	/// <param name="label">Label.</param>
	public void OnLessResourcesClicked(Text label)
	{
		int tmp = Utility.ParseInt (label.text, 0);
		// Lowers by tmp - tmp/1.1 (about 9.1%) with a step of at least 1, clamped at 0: 100 gives
		// 91 and 0 stays 0.
		label.text = Mathf.RoundToInt(Mathf.Clamp(tmp - Mathf.Clamp(tmp - tmp / 1.1f, 1f, int.MaxValue), 0f, int.MaxValue)).ToString();
	}

	/// <summary>
	/// Sets the displayed time label.
	/// </summary>
	/// <param name="baseLabel">Text Object to Visualize Corresponding Time.</param>
	public void SetDisplayedTimeLabel(Text baseLabel){
		int timeInSeconds = Utility.ParseInt (baseLabel.text, 0);
		displayedTimeLabel.text = NanoTime.TimeToVerboseString(timeInSeconds, true);
	}

	/// <summary>
	/// Raises the previous collectible clicked event.
	/// </summary>
	/// <param name="image">Image.</param>
	public void OnPreviousCollectibleClicked(Image image)
	{
		int collectibleId = Utility.ParseInt (image.sprite.name.Replace ("-item", string.Empty), 0);

		List<Profile> profile = GameProfile.Instance.GetAllProfiles<CollectibleProfile> ();
		// A sprite not found in the list gives index -1, so this lands on the first collectible.
		// The step here is forward, +1.
		int curCollectibleNum = (profile.FindIndex (x => x.ProfileId == collectibleId) + 1) % profile.Count;

		image.sprite = IconUtility.Collectible(profile[curCollectibleNum].ProfileId);
	}

	/// <summary>
	/// Raises the next collectible clicked event.
	/// </summary>
	/// <param name="image">Image.</param>
	public void OnNextCollectibleClicked(Image image)
	{
		int collectibleId = Utility.ParseInt (image.sprite.name.Replace ("-item", string.Empty), 0);

		List<Profile> profile = GameProfile.Instance.GetAllProfiles<CollectibleProfile> ();
		// C# modulo keeps the sign, so -1 or -2 stay negative here and are wrapped below: from
		// index 0 this gives Count - 1.
		int curCollectibleNum = (profile.FindIndex (x => x.ProfileId == collectibleId) - 1) % profile.Count;

		if (curCollectibleNum < 0) 
		{
			curCollectibleNum = profile.Count + curCollectibleNum;
		}

		image.sprite = IconUtility.Collectible(profile[curCollectibleNum].ProfileId);
	}

	/// <summary>
	/// Raises the get collectibles clicked event.
	/// </summary>
	/// <param name="label">Label.</param>
	public void OnGetCollectiblesClicked(UnityEngine.UI.Text label)
	{
		if(Utility.ParseInt(label.text, 0) > 0)
		{
			// The collectible ID is read from the displayed sprite's name with its "-item" suffix
			// removed.
			Dictionary<int, int> collectibles = new Dictionary<int, int>{ { Utility.ParseInt(collectibleImage.sprite.name.Replace ("-item", string.Empty), 0), Utility.ParseInt(label.text, 0) } };
			StateManager.Instance.GiveResources( ResourceDictionary.Create( 0, 0, 0, 0, 0, 0, collectibles ) );
		}
	}

	/// <summary>
	/// Raises the god clicked event.
	/// </summary>
	public void OnGodClicked()
	{
		ResourceDictionary resources = ResourceDictionary.Create(9999999, 9999999, 9999999, 9999999, 0, 0);

		// Reaches the level 99 above the current one, using the same experience sum as
		// OnGetLevelClicked.
		int newLevel = 100;
		// Same as other cheat
		for (int i = 0; i < newLevel - 1; i++) {
			resources.Experience += Parameters.Instance.GetExperienceForLevelSingle(GameState.Instance.PlayerState.Level + i);
		}

		resources.Experience += Parameters.Instance.GetExperienceForLevelSingle(GameState.Instance.PlayerState.Level + newLevel - 1) - GameState.Instance.PlayerState.Experience;

		StateManager.Instance.GiveResources(resources);
		// Storage is maxed before collectibles are granted, so the 100-per-type grant has room.
		OnMaxStorage();
		OnGetCollectiblesButtonClicked();
		// Extensions are unlocked last. OnClearExtensionsClicked grants its own cost first, so it
		// does not draw on the resources just given.
		OnClearExtensionsClicked();
	}

	/// <summary>
	/// Raises the get time clicked event.
	/// </summary>
	/// <param name="label">Label.</param>
	public void OnGetTimeClicked(Text label)
	{
		if(Utility.ParseInt(label.text, 0) < 1){
			return;
		}

		int seconds = Utility.ParseInt (label.text, 0);
		StateManager.Instance.ChangeTime(seconds);
		RefreshTimeOffset();
	}

	/// <summary>
	/// Raises the daily reward refreshed event.
	/// </summary>
	public void OnDailyRewardRefreshed()
	{
		DailyRewardManager.Instance.Update ();
	}

	/// <summary>
	/// Raises the clear download cache event.
	/// </summary>
	public void OnClearDownloadCache()
	{
		// Unload as well, for good measure.
		AssetBundleController.Instance.UnloadAll (unloadAllLoadedObjects: true);

		if (!Caching.CleanCache()) 
		{
			logger.W("Download cache failed to clear!");
		}
	}

	/// <summary>
	/// Raises the skip tutorial event.
	/// </summary>
	public void OnSkipTutorial()
	{
		GuideManager.Instance.SkipTutorial ();
		MenuManager.Instance.ClearMenus ();

		// Each tutorial is marked started before finished, in order from level 1 to 5.
		StateManager.Instance.TutorialStarted ("Tutorial Level 1");
		StateManager.Instance.TutorialFinished ("Tutorial Level 1");

		StateManager.Instance.TutorialStarted ("Tutorial Level 2");
		StateManager.Instance.TutorialFinished ("Tutorial Level 2");

		StateManager.Instance.TutorialStarted ("Tutorial Level 3");
		StateManager.Instance.TutorialFinished ("Tutorial Level 3");

		StateManager.Instance.TutorialStarted ("Tutorial Level 4");
		StateManager.Instance.TutorialFinished ("Tutorial Level 4");

		StateManager.Instance.TutorialStarted ("Tutorial Level 5");
		StateManager.Instance.TutorialFinished ("Tutorial Level 5");

		// Features listed in featureUnlocks keep their normal gating. Only features not in that
		// map are unlocked here, and names that do not parse as a Feature are ignored.
		Dictionary<string, int> featureUnlocks = Parameters.Instance.GetStringIntDictionary("featureUnlocks");
		List<Feature> listOfUnlockedFeatures = new List<Feature>();
		foreach (KeyValuePair<string, int> kvp in featureUnlocks) 
		{
			Feature feature = Utility.EnumFromString<Feature>(kvp.Key, Feature.None);
			if (feature != Feature.None) 
			{
				listOfUnlockedFeatures.Add(feature);
			}
		}

		// Unlock every featue not in our list.
		foreach (Feature feature in Enum.GetValues(typeof(Feature))) 
		{
			if (!listOfUnlockedFeatures.Contains(feature)) 
			{
				StateManager.Instance.SetFeatureLockState(feature, true, false);
			}
		}
	}

	/// <summary>
	/// Raises the increase download queues event.
	/// </summary>
	public void OnIncreaseDownloadQueues()
	{
		AssetBundleController.Instance.IncreseDownloadQueues ();
	}

	/// <summary>
	/// Raises the decrease download queues event.
	/// </summary>
	public void OnDecreaseDownloadQueues()
	{
		AssetBundleController.Instance.DecreaseDownloadQueues ();
	}

	//! Unload Unused
	/// <summary>
	/// Raises the unload unused assets button event.
	/// </summary>
	public void OnUnloadUnusedAssets()
	{
		Resources.UnloadUnusedAssets ();
	}

	/// <summary>
	/// Raises the toggle smooth mode event.
	/// </summary>
	public void OnToggleSmoothMode()
	{
		// Any rate other than 30, including the platform default, switches to 30; only 30 switches
		// to 60.
		if (Application.targetFrameRate != 30)
		{
			Application.targetFrameRate = 30;
		}
		else
		{
			Application.targetFrameRate = 60;
		}
	}

	/// <summary>
	/// Raises the remove cheats event.
	/// </summary>
	public void OnRemoveCheats()
	{
		// Destroys the whole cheat canvas, so the panel cannot be used again unless it is
		// re-created with Create.
		Destroy (transform.parent.gameObject);

	}

	/// <summary>
	/// Raises the toggle pins event.
	/// </summary>
	public void OnTogglePins()
	{
		MenuManager.Instance.BillboardManager.BillboardsVisible = !MenuManager.Instance.BillboardManager.BillboardsVisible;
	}

	public void OnRemoveAllButtonClicked()
	{
		LevelController level = LevelController.Instance;

		//Puts everything on the level into the ground
		List<LevelObjectController> objects = 
			new List<LevelObjectController>( level.gameObject.GetComponentsInChildren<LevelObjectController> () );

		foreach (LevelObjectController lvo in objects)
		{
			// Static city buildings and roads are never removed. The && binds tighter than ||, so
			// the test is (building and not static) or (road and not static).
			if (lvo is BuildingController && !(lvo is StaticCityBuildingController) || 
				lvo is RoadController && !(lvo is StaticCityRoadController))
			{
				// The road at (0, 10) is kept and only loses its down, right and up neighbours.
				// Non-road objects at that cell are left in place.
				if (lvo.State.PositionOnGrid == (new Vector2 (0, 10)))
				{
					RoadController road = lvo as RoadController;
					if (road)
					{
						road.State.RemoveNeighbour (LevelObjectState.Direction.DOWN);
						road.State.RemoveNeighbour (LevelObjectState.Direction.RIGHT);
						road.State.RemoveNeighbour (LevelObjectState.Direction.UP);
					}
				}
				else
				{
					StateManager.Instance.RemoveLevelObject(lvo, false, level);
					level.RemoveLevelObjectFromLevel(lvo);
				}
			}
		}

		TrafficManager.Instance.Load();
		Resources.UnloadUnusedAssets();
	}

	//! Fashion Show
	/// <summary>
	/// Raises the fashion show clicked event.
	/// </summary>
	public void OnFashionShowClicked()
	{
		// Order matters: the level is cleared, then all extensions are unlocked so the 60x60 area
		// is open, then buildings are placed.
		OnRemoveAllButtonClicked();
		OnClearExtensionsClicked();
		ShowAllBuldings ();
	}

	//! Day Night Toggle
	/// <summary>
	/// Raises the day night button clicked event.
	/// </summary>
	public void OnDayNightButtonClicked()
	{
		if (DayNightController.Instance.IsDay)
		{
			DayNightController.Instance.MakeMidnight();
		}
		else
		{
			DayNightController.Instance.MakeNoon();
		}
	}

	//! Destroy it with fire!!!
	/// <summary>
	/// Raises the destroy sun clicked event.
	/// </summary>
	public void OnDestroySunClicked()
	{
		DayNightController.Instance.DestroyTheSun();
	}

	//! Stop Time of Day
	/// <summary>
	/// Raises the stop time of day button clicked event.
	/// </summary>
	public void OnStopTimeOfDayButtonClicked()
	{
		DayNightController.Instance.debugStopTimeOfDay = !DayNightController.Instance.debugStopTimeOfDay;
	}

	/// <summary>
	/// Raises the save game clicked event.
	/// </summary>
	public void OnSaveGameClicked()
	{
		SaveGameController.SaveLocalSaveGame(GameController.Instance.GameState, "SaveGame");
	}

	/// <summary>
	/// Raises the delete save clicked event.
	/// </summary>
	public void OnDeleteSaveClicked()
	{
		DeleteSave();
	}

	private static void DeleteSave()
	{
		// Prefs and the save file are deleted and Facebook logs out before the reload, so the
		// reloaded game starts from nothing.
		NanoPrefs.DeleteAll();
		SaveGameController.DeleteSave("SaveGame");
		FacebookManager.Logout();
		GameController.Instance.ReloadGame();
	}

	/// <summary>
	/// Toggles between the released and the default camera zoom limits.
	/// </summary>
	public void OnZoomReleaseButtonClicked()
	{
		var cameraController = LevelTouchController.Instance.CameraController;
		// If either limit differs from the released 2 to 200 range, it is set to 2 to 200;
		// otherwise it returns to 30 to 70.
		if (cameraController.pivotDistanceMin > 2f || cameraController.pivotDistanceMax < 200f)
		{
			cameraController.pivotDistanceMin = 2f;
			cameraController.pivotDistanceMax = 200f;
		}
		else
		{
			cameraController.pivotDistanceMin = 30f;
			cameraController.pivotDistanceMax = 70f;
		}
	}

	/// <summary>
	/// Raises the speedup construction animation toggle event.
	/// </summary>
	public void OnSpeedupConstructionAnimationToggle()
	{
		GameController.Instance.Config.SpeedUpConstructionAnimation = !GameController.Instance.Config.SpeedUpConstructionAnimation;
	}

	//! Crash Test Dummy
	/// <summary>
	/// Raises the crash clicked event.
	/// </summary>
	public void OnCrashClicked()
	{
		throw new Exception("This exception is totally cool and induced by the cheat menu.");
	}

	/// <summary>
	/// Raises the cause sync error clicked event.
	/// </summary>
	public void OnCauseSyncErrorClicked()
	{
		// Raises a construction-started event without starting any construction, so the client and
		// server states disagree.
		EventManager.Instance.CallEvent (EventData.Create (GameEvent.BuildingConstructionStarted, StateManager.Instance));
	}

	//! Max Storage
	/// <summary>
	/// Gives the cost of every storage upgrade and upgrades the storage to the maximum.
	/// </summary>
	public void OnMaxStorage()
	{
		if (GameState.Instance.CityState.StorageLevel.IsUpgradeable)
		{
			List<CollectibleStorageLevelProfile> profiles = Utility.Cast<CollectibleStorageLevelProfile>(GameProfile.Instance.GetAllProfiles<CollectibleStorageLevelProfile>());
			ResourceDictionary costResources = ResourceDictionary.Create(0, 0, 0, 0, 0, 0);
			foreach (CollectibleStorageLevelProfile profile in profiles)
			{
				if (profile.IsUpgradeable)
				{
					costResources.Add(profile.Cost);
				}
			}

			StateManager.Instance.GiveResources(costResources);
			// Runs only when the storage can still be upgraded, after the summed cost of every
			// upgradeable level has been granted.
			UpgradeStorage();
		}
	}

	private void UpgradeStorage()
	{
		if (GameState.Instance.CityState.StorageLevel.IsUpgradeable)
		{
			// Passes itself as the completion callback, so it upgrades one level at a time until
			// IsUpgradeable is false.
			StateManager.Instance.UpgradeStorageLevel(UpgradeStorage, null);
		}
	}

	/// <summary>
	/// Raises the app on board clicked event.
	/// </summary>
	public void OnAppOnBoardClicked()
	{
		GameController.Instance.AppOnBoardController.ShowAppOnBoard();
	}

	/// <summary>
	/// Raises the get collectibles button clicked event.
	/// </summary>
	public void OnGetCollectiblesButtonClicked()
	{
		List<Profile> collectibleProfiles = GameProfile.Instance.GetAllProfiles<CollectibleProfile>();
		Dictionary<int, int> collectibles = new Dictionary<int, int>();

		foreach(Profile prof in collectibleProfiles)
		{
			// Gives 100 of every collectible type. Duplicate profile IDs would throw on Add.
			collectibles.Add (prof.ProfileId, 100);
		}

		StateManager.Instance.GiveResources(ResourceDictionary.Create(0, 0, 0, 0, 0, 0, collectibles));
	}

	/// <summary>
	/// Raises the empty storage button clicked event.
	/// </summary>
	public void OnEmptyStorageClicked()
	{
		// Emptying the storage now is an automated process. Let the system do the job, just call it here.
		StateManager.Instance.ClearStorage();		
	}

	/// <summary>
	/// Raises the unlock clicked event.
	/// </summary>
	public void OnUnlockClicked()
	{
		// Unlock every feature.
		foreach (Feature feature in Enum.GetValues(typeof(Feature))) 
		{
			StateManager.Instance.SetFeatureLockState(feature, true, false);
		}
	}

	/// <summary>
	/// Raises the make all upgradeable event.
	/// </summary>
	public void OnMakeAllUpgradeable()
	{
		List<ResidentialBuildingState> bStates = GameController.Instance.GameState.LevelState.GetAllLevelObjectsWithType<ResidentialBuildingState>();
		for (int i = 0; i < bStates.Count; i++)
		{
			// Every residential building is queued as upgradeable, and the billboards are
			// refreshed after each one.
			GameController.Instance.GameState.LevelState.AddUpgradeable(LevelState.UpgradeableType.OldestUnupgraded, bStates[i]);
			GameController.Instance.CityManager.RefreshUpgradeablesBillboards();
		}
	}

	/// <summary>
	/// Raises the open fyber test suite event.
	/// </summary>
	public void OnOpenFyberTestSuite(){
		IntegrationAnalyzer.ShowTestSuite ();
	}

	/// <summary>
	/// Raises the fyber watch video event.
	/// </summary>
	public void OnFyberWatchVideo(){

		if (FyberController.Instance.IsRewardedVideoReady ()) {
			FyberController.Instance.ShowVideo (FyberRewardType.MarketRefresh);
		} else {
			// Shows no toast while another toast is already visible.
			if (!NanoToaster.IsToastShown ()) {
				NanoToaster.MakeAToast ("Fyber rewarded video not ready!", ToastDuration.Long);
			}
		}
	}

	/// <summary>
	/// Raises the app on board watch video event.
	/// </summary>
	public void OnAppOnBoardWatchVideo(){
		AppOnBoardController appOnBoardController = GameController.Instance.AppOnBoardController;

		if (appOnBoardController != null) {
			appOnBoardController.ShowAppOnBoard ();
		}
	}

	/// <summary>
	/// Schedules a local notification for debug.
	/// </summary>
	public void ScheduleDebugLocalNotification(){
	}

	/// <summary>
	/// Logout button for debugging purposes.
	/// </summary>
	public void OnFacebookLogout(){

		FacebookManager.Logout ();
	}
}
