/*
 * Presents a building on the level grid and keeps the scene in step with its saved state.
 * ReloadModel builds the visuals: mesh prefab, a per-building material copy, a trigger box for
 * traffic, static batching and parking capacity. RefreshState then applies rotation, addons,
 * hue-shift colours and the construction phase. Taps go through Activate, which collects finished
 * construction, shows lock messages, focuses the camera on disconnected buildings, or runs the tap
 * callback. StartEditing must run before TiltMesh, EditAdjust and EditPositionChanged, because
 * they use the edit indicator it creates. Power and road connection come from counting powered
 * roads on the four sides, and while registered for HUD tracking each frame raises viewport
 * enter/exit events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using NanoUtils;

/// <summary>
/// Besides being a level object, the building is selectable and serves vehicles as a traffic
/// endpoint and area, handing out parking spaces and waypoints through the members in the traffic
/// region below.
/// </summary>
public class BuildingController : LevelObjectController, IStandardSelectable, ITrafficEndpoint, ITrafficArea, ITrafficObject
{
    public SelectionIndicator SelectionIndicatorPrefab;
    public EditIndicator EditIndicatorPrefab;
    /// <summary>
    /// When left unassigned in the inspector, RefreshAudioSource creates this source on the mesh
    /// node during ReloadModel.
    /// </summary>
    public LevelAudioSource Audio;

    /// <summary>
    /// Signature of the event raised when the building's top point comes into the viewport while
    /// HUD tracking is on.
    /// </summary>
    public delegate void BuildingEnteredViewport(BuildingController levelObject);

    public delegate void BuildingExitedViewport(BuildingController levelObject);

    /// <summary>
    /// Filled from MeshInfo.Parkings by ReloadParking. Each space's NumberOfSpots is its count of
    /// free spots: ClaimParkingSpace lowers it and UnclaimParkingSpace raises it.
    /// </summary>
    protected List<ParkingSpace> parkingSpots = new List<ParkingSpace>();
    /// <summary>
    /// Non-null while a construction site is shown. When set, edit-mode positioning and SetRotation
    /// move this object along with, or instead of, the mesh.
    /// </summary>
    protected ConstructionSite constructionAnimation;
    private SelectionIndicator currentSelectionIndicator;
    private EditIndicator currentIndicator;
    /// <summary>
    /// True for odd rotations (90 or 270 degrees), where the grid footprint is turned; set by
    /// EditAdjust and reset by FinishEditing.
    /// </summary>
    private bool edit_isRotated;
    /// <summary>
    /// Total spots summed at ReloadParking time; claims and unclaims change the per-space counts
    /// but not this total.
    /// </summary>
    private int numOfParkingSpaces;
    private GameObject trafficColliderGo;
    /// <summary>
    /// Set through SetLoadedFromStorage. When true, the ended-phase site, the opening cinematic and
    /// the balloons are skipped, and the flag is passed on to EndBuildingConstruction.
    /// </summary>
    protected bool isAddedFromStorage;
    protected BuildingFadeModeComponent fadeModeComponent;

    /// <summary>
    /// Result of the last traffic refresh in TryRefreshingPower; a change raises
    /// BuildingConnectionChange, and IsActive reads it.
    /// </summary>
    protected bool isConnected;

    public event BuildingEnteredViewport OnBuildingEnteredViewport;
    public event BuildingExitedViewport OnBuildingExitedViewport;

    public new BuildingState State
    {
        // The base state object is cast on every read, so it must really be a BuildingState.
        get { return (BuildingState) state; }
        set { base.State = value; }
    }

    public BuildingProfile Profile
    {
        get { return (BuildingProfile) state.Profile; }
    }

    public BuildingMesh MeshInfo { get; protected set; }

    /// <summary>
    /// Visibility seen on the previous HUD check; events fire only when the new check differs from
    /// it.
    /// </summary>
    protected bool wasVisible;
    /// <summary>
    /// False until the first HUD check, which always fires one enter or exit event so listeners
    /// start with a known state.
    /// </summary>
    protected bool isFirstTimeVisibilityChecked;

    /// <summary>
    /// Subclasses return true to get the camera cinematic and fireworks after an opening
    /// construction is collected.
    /// </summary>
    protected virtual bool ShouldOpenAfterConstruction
    {
        get { return false; }
    }

    public override bool IsStorable
    {
        get { return true; }
    }

    #region BUSYNESS

    public override bool IsBusy
    {
        get { return IsBusyWithConstruction; }
    }

    // is upgrading or upgrade collect needed?
    public override bool IsBusyWithConstruction
    {
        // True in every construction phase, Collected included, until State.Construction is
        // cleared.
        get { return !(State.Construction == null); }
    }

    #endregion

    /// <summary>
    /// Shows a footprint frame 0.6 larger than the building on each axis. For example, a 2x3
    /// footprint on 1x1 tiles gives a 2.6 x 3.6 frame. The frame starts flat (z scale 0) and grows
    /// to full size over 0.2 s. The mesh, and any construction site, rise to 0.5 units, and all
    /// children move to the edit layer.
    /// </summary>
    public virtual void StartEditing()
    {
        currentIndicator = Instantiate(EditIndicatorPrefab, transform);
        RectTransform rt = currentIndicator.GetComponent<RectTransform>();
        // The frame sits at the mesh's local position, 0.01 above the ground.
        rt.localPosition = meshNode.transform.localPosition.SetY(0.01f);
        rt.sizeDelta = new Vector2(Profile.SizeOnGrid.x * LevelController.Instance.Grid.TileSize.x + 0.6f,
            Profile.SizeOnGrid.y * LevelController.Instance.Grid.TileSize.y + 0.6f);
        rt.localEulerAngles = rt.localEulerAngles.SetY(State.Rotation * 90);
        rt.localScale = new Vector3(1, 1, 0);
        rt.DOScale(Vector3.one, 0.2f);

        // Centres the mesh and frame on the footprint for the current rotation, so an odd rotation
        // starts out correctly placed.
        EditAdjust(State.Rotation);

        if (constructionAnimation != null)
        {
            constructionAnimation.transform.DOLocalMoveY(0.5f, 0.2f);
        }

        meshNode.transform.DOLocalMoveY(0.5f, 0.2f);
        MeshInfo.Material.EnableKeyword("EDIT_MODE_OFF");

        // Disable regular building collider
        NanoUtils.Utility.ChangeLayerRecursively(transform, "Default", "Edit Mode");
    }

    /// <summary>
    /// Needs the indicator made by StartEditing; calling it outside edit mode would dereference a
    /// missing indicator.
    /// </summary>
    public void EditPositionChanged(bool positionValid)
    {
        currentIndicator.SetColor(positionValid);
    }

    /// <summary>
    /// Ends edit mode by dropping the mesh back to the ground, clearing the edit keyword and
    /// restoring the default layer. The placement sound and dust play as well.
    /// </summary>
    public virtual void FinishEditing()
    {
        if (currentIndicator)
        {
            Destroy(currentIndicator.gameObject);
        }

        // Snapping to 0.5 first makes the 0.15 s InCubic drop always start from the lifted height,
        // even if the lift tween was still running.
        meshNode.transform.localPosition = meshNode.transform.localPosition.SetY(0.5f);
        meshNode.transform.DOLocalMoveY(0, 0.15f).SetEase(Ease.InCubic);

        if (constructionAnimation != null)
        {
            // The site takes the mesh's x and z, so any centring EditAdjust did while editing
            // carries over before it drops.
            constructionAnimation.transform.localPosition = meshNode.transform.localPosition.SetY(0.5f);
            constructionAnimation.transform.DOLocalMoveY(0f, 0.15f).SetEase(Ease.InCubic);
        }

        edit_isRotated = false;
        MeshInfo.Material.DisableKeyword("EDIT_MODE_OFF");
        PlayPlacementSound();
        ShowPlacementDust();

        // Enable regular building collider
        NanoUtils.Utility.ChangeLayerRecursively(transform, "Edit Mode", "Default");
    }

    /// <summary>
    /// Called for each move while the building is dragged: a new rotation re-centres the mesh and
    /// indicator on the turned footprint and turns the mesh to it, and the mesh leans toward the
    /// move (at most one tile's worth, to which the direction is clamped) and settles back upright.
    /// </summary>
    public void TiltMesh(ref Vector2 direction, int rotation, int previousRotation)
    {
        // Caps the lean at one unit and writes the capped value back through ref. For example,
        // (3,4) has magnitude 5 and becomes (0.6,0.8).
        if (direction.magnitude > 1f)
        {
            direction = direction.normalized;
        }

        Transform mesh = meshNode.transform;
        // Rotation counts quarter turns, so rotation 3 gives a yaw of 270.
        float yaw = rotation * 90f;
        if (rotation != previousRotation)
        {
            EditAdjust(rotation);
            currentIndicator.transform.localEulerAngles = currentIndicator.transform.localEulerAngles.SetY(yaw);

            float turnedYaw = previousRotation * 90f;
            // Tweens are matched by string id across the whole tween system. Killing the old
            // rotation tween first lets a quick second turn start cleanly from the previous
            // rotation's yaw.
            DOTween.Kill("LevelObject rotation", false);
            DOTween.To(() => turnedYaw, y => { turnedYaw = y; mesh.localEulerAngles = mesh.localEulerAngles.SetY(y); }, yaw, 0.2f)
                .SetId("LevelObject rotation");
        }

        // Grid y is world z; the lean is taken into the mesh's turned frame, 8 degrees at most.
        Vector3 lean = Quaternion.Euler(0, -yaw, 0) * new Vector3(direction.x, 0, direction.y) * 8f;
        // Each call restarts the lean at full strength and eases it to zero over 0.3 s. The lambda
        // keeps the mesh's current y angle, so this tween can run alongside the rotation tween
        // without undoing it. For example, rotation 0 and direction (1,0) give lean (8,0,0), so
        // the mesh starts at z = -8 degrees.
        float share = 1f;
        DOTween.Kill("LevelObject tilt return", false);
        DOTween.To(() => share, t => { share = t; mesh.localEulerAngles = new Vector3(lean.z * t, mesh.localEulerAngles.y, -lean.x * t); }, 0f, 0.3f)
            .SetEase(Ease.OutQuad)
            .SetId("LevelObject tilt return");
    }

    /// <summary>
    /// Stops both edit tweens by id; since ids are global strings, this affects every tween using
    /// these ids, not just this building's.
    /// </summary>
    public void KillMoveAnimationTweens()
    {
        DOTween.Kill("LevelObject rotation", false);
        DOTween.Kill("LevelObject tilt return", false);
    }

    /// <summary>
    /// Swaps the footprint's axes for odd rotations and places the mesh, or the construction site
    /// if one exists, and the edit frame at the footprint's centre. For example, SizeOnGrid (2,3)
    /// with rotation 1 on 1x1 tiles gives (3,2), so the position is (1.5, y, 1). The y values are
    /// kept. Returns the turned footprint.
    /// </summary>
    protected virtual Vector2 EditAdjust(int rotation)
    {
        Transform adjustingTransform = constructionAnimation != null
            ? constructionAnimation.transform
            : meshNode.transform;

        Vector2 adjustedSizeOnGrid = Profile.SizeOnGrid;

        edit_isRotated = !(rotation % 2 == 0);
        if (edit_isRotated)
        {
            adjustedSizeOnGrid = new Vector2(adjustedSizeOnGrid.y, adjustedSizeOnGrid.x);
        }

        adjustingTransform.localPosition = new Vector3(adjustedSizeOnGrid.x * 0.5f *
                                                       LevelController.Instance.Grid.TileSize.x,
            meshNode.transform.localPosition.y, adjustedSizeOnGrid.y * 0.5f *
                                                LevelController.Instance.Grid.TileSize.y);
        currentIndicator.transform.localPosition = new Vector3(adjustedSizeOnGrid.x * 0.5f *
                                                               LevelController.Instance.Grid.TileSize.x,
            currentIndicator.transform.localPosition.y,
            adjustedSizeOnGrid.y * 0.5f * LevelController.Instance.Grid.TileSize.y);

        return adjustedSizeOnGrid;
    }

    #region BILLBOARD METHODS

    /// <summary>
    /// Grows a zero-size box starting at the mesh position to enclose the renderers of the main
    /// part's visible meshes. Addon meshes are added only if the addon's profile id is in
    /// PassedUpgrades, unless includeInactive is true. Objects without a MeshRenderer are skipped.
    /// </summary>
    private Bounds GetBuildingPartBounds(bool includeInactive = false)
    {
        Bounds bounds = new Bounds(meshNode.transform.position, Vector3.zero);

        if (meshNode == null)
        {
            return bounds;
        }

        BuildingMesh meshInfo = MeshInfo;

        for (int i = 0; i < meshInfo.Main.VisibleMeshes.Length; i++)
        {
            MeshRenderer r = meshInfo.Main.VisibleMeshes[i].GetComponent<MeshRenderer>();
            if (r != null)
            {
                bounds.Encapsulate(r.bounds);
            }
        }

        for (int i = 0; i < meshInfo.Addons.Count; i++)
        {
            if (!includeInactive && !State.PassedUpgrades.Contains(meshInfo.Addons[i].ProfileId))
            {
                continue;
            }

            for (int j = 0; j < meshInfo.Addons[i].VisibleMeshes.Length; j++)
            {
                MeshRenderer r = meshInfo.Addons[i].VisibleMeshes[j].GetComponent<MeshRenderer>();
                if (r != null)
                {
                    bounds.Encapsulate(r.bounds);
                }
            }
        }

        return bounds;
    }

    /// <summary>
    /// Returns the centre of the top face of the part bounds, relative to the building's position
    /// unless world coordinates are asked for.
    /// </summary>
    public Vector3 GetTopBuildingPartsPosition(bool isWorldPosition = false, bool includeInactive = false)
    {
        Bounds bounds = GetBuildingPartBounds(includeInactive);

        Vector3 topVertice = new Vector3(bounds.center.x, bounds.max.y, bounds.center.z);

        if (!isWorldPosition)
        {
            topVertice -= this.gameObject.transform.position;
        }

        return topVertice;
    }

    /// <summary>
    /// The billboard anchor is the top of the collider plus the mesh's offset, turned by the mesh's
    /// local rotation so the offset follows the building's rotation. With PinBillboardCenter, x and
    /// z come from the bottom position instead.
    /// </summary>
    public override Vector3 GetTopPosition()
    {
        Vector3 top = GetTopColliderPosition();

        Vector3 billboardOffset = meshNode.transform.localRotation * MeshInfo.PinBillboardOffset;
        if (MeshInfo.PinBillboardCenter)
        {
            Vector3 bottom = GetBottomPosition();
            return new Vector3(bottom.x, top.y, bottom.z) + billboardOffset;
        }

        return top + billboardOffset;
    }
    #endregion

    /// <summary>
    /// Subscribes to construction collection (the handler is removed in OnDestroy), adds the fade
    /// component and sets up the power billboard. The build-reward tweet is queued only outside
    /// visits and only for a non-empty reward.
    /// </summary>
    protected override void InitObject(LevelObjectState objState)
    {
        base.InitObject(objState);

        BuildingState buildingState = ((BuildingState) objState);
        
        buildingState.BuildingConstructionCollected += OnConstructionCollected;

        fadeModeComponent = gameObject.AddComponent<BuildingFadeModeComponent>();
        fadeModeComponent.InitWithBuilding(this);

        RefreshPowerBillboard();

        if (!GameController.Instance.VisitManager.IsVisiting &&
            State.GeneratedBuildReward != null && !State.GeneratedBuildReward.IsEmpty())
        {
            ShowConstructionTweet();
        }
    }

    /// <summary>
    /// Order matters: addons must be active before colours are set, and the construction phase runs
    /// last so site creation sees the final mesh.
    /// </summary>
    public override void RefreshState()
    {
        base.RefreshState();

        ApplyRotation();

        RefreshAddons();

        RefreshColors();

        RefreshConstructionState();
    }

    /// <summary>
    /// Runs in dependency order. RefreshMeshNode sets MeshInfo, which everything after it uses.
    /// OptimizeModel combines only renderers whose shared material is the instance made by
    /// ReloadMaterial, so it must follow ReloadMaterial.
    /// </summary>
    protected override void ReloadModel()
    {
        RefreshMeshNode();
        ReloadMaterial();
        ReloadColliders();
        OptimizeModel();

        RefreshAudioSource();
        ReloadParking();

        MeshInfo.enabled = true;
    }

    /// <summary>
    /// Keeps any construction site turned like the mesh and at the mesh's x and z, but at ground
    /// height.
    /// </summary>
    public override void SetRotation(float angle)
    {
        base.SetRotation(angle);
        if (constructionAnimation != null)
        {
            constructionAnimation.transform.localEulerAngles = meshNode.transform.localEulerAngles;
            constructionAnimation.transform.localPosition = new Vector3(meshNode.transform.localPosition.x, 0,
                meshNode.transform.localPosition.z);
        }
    }

    /// <summary>
    /// Copies the mesh's parking spaces and sums their spot counts. For example, spaces with 2 and
    /// 3 spots give a total of 5.
    /// </summary>
    protected void ReloadParking()
    {
        parkingSpots.Clear();
        parkingSpots.AddRange(MeshInfo.Parkings);

        numOfParkingSpaces = 0;

        foreach (var parkingSpot in parkingSpots)
        {
            numOfParkingSpaces += parkingSpot.NumberOfSpots;
        }

        MeshInfo.enabled = true;
    }

    /// <summary>
    /// Uses the profile's building prefab, or falls back to its plain model. A mesh without
    /// BuildingMesh gets one added with a warning, then fills its missing references from the
    /// profile's addon ids. The traffic collider is added last because it attaches under the new
    /// mesh node.
    /// </summary>
    protected virtual void RefreshMeshNode()
    {
        var prefab = Assets.LoadBuildingPrefab(Profile);
        if (prefab != null)
        {
            MeshNode = Instantiate(prefab);
        }
        else
        {
            LoadDefaultMesh();
        }

        MeshInfo = MeshNode.GetComponent<BuildingMesh>();

        if (MeshInfo == null)
        {
            logger.W("Building " + ProfileId + " is missing a BuildingMesh component, adding component automatically!");
            MeshInfo = MeshNode.AddComponent<BuildingMesh>();
        }

        MeshInfo.AttemptFillingMissingReferences(Profile.AddonIds, ProfileId);

        AddTrafficCollider();
    }

    /// <summary>
    /// Makes a trigger box on the traffic layer under the mesh node, sized to the unturned
    /// footprint and 0.4 high. For example, a 2x2 footprint on 1x1 tiles gives size (2, 0.4, 2).
    /// The box's centre is raised by half its height so the box sits on the ground.
    /// </summary>
    protected void AddTrafficCollider()
    {
        trafficColliderGo = new GameObject("trafficColliderGo");
        trafficColliderGo.layer = GameController.Instance.TrafficLayerID;
        trafficColliderGo.transform.SetParent(MeshNode.transform, false);
        trafficColliderGo.transform.localPosition = Vector3.zero;

        float height = 0.4f;

        BaseCollider = trafficColliderGo.AddComponent<BoxCollider>();
        BaseCollider.size = new Vector3(Profile.SizeOnGrid.x * LevelController.Instance.Grid.TileSize.x, height,
            Profile.SizeOnGrid.y * LevelController.Instance.Grid.TileSize.y);
        BaseCollider.center = new Vector3(0, height / 2f, 0);
        BaseCollider.isTrigger = true;
    }

    /// <summary>
    /// Swaps in a copy of the material, so per-building colour shifts and edit keywords affect only
    /// this building. The old material is passed along so matching meshes can be switched to the
    /// copy.
    /// </summary>
    protected void ReloadMaterial()
    {
        MeshInfo.SetupMaterial(Profile);

        Material material = MeshInfo.Material;
        MeshInfo.Material = new Material(material);
        MeshInfo.Material.name += " instance";

        ReplaceMeshesMaterial(MeshInfo.Material, material, true);
    }

    /// <summary>
    /// Static batching merges meshes so they can no longer move apart, so any Animation or Animator
    /// in the children skips the step.
    /// </summary>
    private void OptimizeModel()
    {
        // Do not optimize buildings that use animation or animator
        if (GetComponentsInChildren<Animation>().Length > 0 || GetComponentsInChildren<Animator>().Length > 0)
        {
            return;
        }

        List<GameObject> meshesToCombine = new List<GameObject>();
        Renderer[] meshRenderers = GetComponentsInChildren<Renderer>();
        foreach (var renderer in meshRenderers)
        {
            if (renderer.sharedMaterial == MeshInfo.Material)
            {
                meshesToCombine.Add(renderer.gameObject);
            }
        }

        StaticBatchingUtility.Combine(meshesToCombine.ToArray(), MeshNode);
    }

    /// <summary>
    /// Keeps an inspector-assigned source and creates one only when none exists.
    /// </summary>
    private void RefreshAudioSource()
    {
        if (Audio == null)
        {
            Audio = LevelAudioSource.CreateAndAttach(meshNode);
        }
    }

    /// <summary>
    /// If the model also fails to load, MeshNode is not set here.
    /// </summary>
    private void LoadDefaultMesh()
    {
        var prefab = Assets.LoadBuildingModel(Profile);
        if (prefab != null)
        {
            MeshNode = Instantiate(prefab);
        }
    }

    /// <summary>
    /// Hides every direct child of the mesh node, then re-enables the main part and each addon
    /// listed in the state.
    /// </summary>
    private void RefreshAddons()
    {
        foreach (Transform child in MeshNode.transform)
        {
            child.gameObject.SetActive(false);
        }

        MeshInfo.ActivateMain();
        foreach (var addon in State.Addons)
        {
            MeshInfo.ActivateAddon(addon, true, ProfileId);
        }

        // The traffic collider is a child of the mesh node, so the loop above hid it; it must be
        // switched back on.
        trafficColliderGo.SetActive(true);

        RefreshBillboardOffsets();
    }

    /// <summary>
    /// Uses the first colour listed for this shift index in the profile. A missing map, index or
    /// empty list logs a warning and returns (0,1,1).
    /// </summary>
    private Vector3 GetBaseColorShift(int shiftNum)
    {
        List<Vector3> baseColors;
        if (Profile.BaseColors != null && Profile.BaseColors.TryGetValue(shiftNum, out baseColors) && baseColors.Count > 0)
        {
            return baseColors[0];
        }

        logger.W("{0} ({1}) is missing base color.", Profile.Name, Profile.ProfileId);

        return new Vector3(0, 1, 1);
    }

    /// <summary>
    /// Only materials whose shader is named "Custom/BuildingHueShift" are recoloured; a shader with
    /// that name that is not the shared object is logged. For shifts 1 and 2, a colour saved in the
    /// state overrides the profile's base colour.
    /// </summary>
    private void RefreshColors()
    {
        if (MeshInfo.Material.shader.name == "Custom/BuildingHueShift")
        {
            if (MeshInfo.Material.shader != BuildingMesh.HueShiftShader)
            {
                logger.I("<color=yellow>[BuildingController]</color> Refreshing color for building: " + ProfileId + ", used shader: " + MeshInfo.Material.shader.name);
            }
            
            // go over shifts
            for (int i = 1;
                i <= 2;
                i++)
            {
                // see if saved color in state, then see if its in base color map
                Vector3 color;
                MeshInfo.SetColorShift(i, State.Colors.TryGetValue(i, out color) ? color : GetBaseColorShift(i));
            }
        }
    }

    /// <summary>
    /// Only Started, Ended and Collected are handled. With no construction at all, any leftover
    /// site is removed.
    /// </summary>
    private void RefreshConstructionState()
    {
        if (State.Construction != null)
        {
            switch (State.Construction.Phase)
            {
                case ConstructionState.ConstructionPhase.Started:
                    InitStateStarted();
                    break;
                case ConstructionState.ConstructionPhase.Ended:
                    InitStateEnded();
                    break;
                case ConstructionState.ConstructionPhase.Collected:
                    InitStateCollected();
                    break;
            }
        }
        else if (constructionAnimation != null)
        {
            StopUpgradingAnimation();
        }
    }

    /// <summary>
    /// Each piece is created only when missing, so repeated refreshes in the Started phase add no
    /// second site or billboard.
    /// </summary>
    protected virtual void InitStateStarted()
    {
        if (constructionAnimation == null)
        {
            ShowUpgradingAnimation(State.Construction.ProgressAnimation);
        }

        if (GetBillboard<UnderConstructionBillboard>() == null)
        {
            MenuManager.Instance.BillboardManager.AddBillboardMenu(UnderConstructionBillboard.Create(this));
        }
    }

    /// <summary>
    /// Since &amp;&amp; binds tighter than ||, a ruined building always shows the ended site. Other
    /// buildings show it only for upgrades with a positive duration that were not added from
    /// storage.
    /// </summary>
    protected virtual void InitStateEnded()
    {
        if (constructionAnimation == null &&
            (State.Construction is RuinedConstructionState ||
             State.Construction.Upgrade.Duration > 0 && !isAddedFromStorage))
        {
            ShowUpgradingAnimation(State.Construction.EndedAnimation);
        }
    }

    
    /// <summary>
    /// Collected leaves the state non-null, so the site is removed here rather than by the null
    /// branch of RefreshConstructionState.
    /// </summary>
    protected virtual void InitStateCollected()
    {
        if (constructionAnimation != null)
        {
            StopUpgradingAnimation();
        }
    }

    /// <summary>
    /// Remove timer is object construction time has passed or level is high enough or other conditions from TapRequirement apply
    /// on profile
    /// </summary>
    /// <returns>bool CanFinishConstruction</returns>
    protected virtual bool CanFinishConstruction()
    {
        return Profile.Requirement.IsFulfilled();
    }

    /// <summary>
    /// Sealed so every tap passes through Activate's construction and connection checks; subclasses
    /// change the result through HandleTap.
    /// </summary>
    public sealed override void OnTap()
    {
        Activate(HandleTap);
    }

    protected virtual void HandleTap()
    {
        ToggleBuildingPopup();
    }

    protected virtual void HandleTutorialTap()
    {
        HandleTap();
    }

    /// <summary>
    /// When the feature is locked, a long tap does nothing.
    /// </summary>
    public override void OnLongTap()
    {
        // Only enable editing if Building Editing is unlocked
        if (GameState.Instance.PlayerState.IsUnlocked(Feature.BuildingEditing))
        {
            MenuManager.Instance.ShowMenu(
                BuildingRelocationMenu.Create(this), MenuManager.MenuDisplayMode.Instant);
        }
    }

    public sealed override void OnTutorialTap()
    {
        Activate(HandleTutorialTap);
    }

    /// <summary>
    /// Visit taps skip Activate, so no construction is collected and no disconnection message
    /// appears. Because &amp;= does not short-circuit, every prioritized billboard still gets
    /// TryStealBuildingTap, even after one has already taken the tap.
    /// </summary>
    public override void OnVisitTap()
    {
        // See if the building came to a tap meantime, mostly used for tweets to not close the popup
        bool result = true;
        foreach (BillboardBaseMenu billboardMenu in BillboardsCopy)
        {
            result &= !(billboardMenu.IsPrioritized && billboardMenu.TryStealBuildingTap());
        }

        if (result)
        {
            ToggleBuildingPopup();
        }
    }

    /// <summary>
    /// A second tap closes an open popup instead of stacking another.
    /// </summary>
    private void ToggleBuildingPopup()
    {
        BuildingPopup buildingPopup = GetBillboard<BuildingPopup>();
        if (buildingPopup != null)
        {
            buildingPopup.Close();
        }
        else
        {
            MenuManager.Instance.BillboardManager.AddBillboardMenu(BuildingPopup.CreateWithBuilding(this));
        }
    }

    /// <summary>
    /// Returns true when the feature is unlocked. Otherwise it shows the required level if the
    /// parameters know one, or a generic hint, and returns false.
    /// </summary>
    protected bool CheckForFeatureLock(Feature feature)
    {
        if (GameState.Instance.PlayerState.IsUnlocked(feature))
        {
            return true;
        }

        int requiredLevel;
        if (Parameters.Instance.GetLevelForFeatureIfApplicable(feature, out requiredLevel))
        {
            FloatingTextBillboard.CreateAsBillboard("Reach level " + requiredLevel + " to unlock!",
                gameObject, GetTopPosition());
        }
        else
        {
            FloatingTextBillboard.CreateAsBillboard("Play more to unlock!", gameObject, GetTopPosition());
        }
        return false;
    }

    /// <summary>
    /// Fireworks play for any opening construction on a building that opens; the cinematic and
    /// balloons only when it was not added from storage. Zoning is applied before the refresh. The
    /// generic finished sound plays only if the cinematic did not run.
    /// </summary>
    protected virtual void OnConstructionCollected()
    {
        bool animatedAfterConstruction = false;
        
        if (State.Construction.IsOpeningConstruction && ShouldOpenAfterConstruction)
        {
            if (!isAddedFromStorage)
            {
                AnimateAfterConstruction();

                // Animation will play different sound
                animatedAfterConstruction = true;
            }

            ShowPlacementFireworks();
        }

        if (!isAddedFromStorage)
        {
            ShowOpeningBalloons();
        }

        State.ApplyZoning();

        // Refreshing state will remove constructionAnimation, so any functions that use constructionAnimation variable
        // have to be executed before refreshing state!
        RefreshConstructionState();

        if (!animatedAfterConstruction)
        {
            SoundManager.Instance.PlaySoundEffect("mycity_residential_finished");
        }
    }

    /// <summary>
    /// Skips buildings that already have a tweet and shows the new one a second later.
    /// </summary>
    public void ShowConstructionTweet()
    {
        if (!TweetManager.Instance.BuildingHasTweet(State))
        {
            NanoScheduler.ScheduleIn(ActuallyShowConstructionTweet, 1f);
        }
    }

    private void ActuallyShowConstructionTweet()
    {
        // The state may have been cleared during the one-second delay.
        if (State != null)
        {
            TweetManager.Instance.ShowTweet(new BuildRewardTweet(State));
        }
    }

    /// <summary>
    /// Unlike StopUpgradingAnimation, this removes the site with different flags and leaves the
    /// fade component as it is.
    /// </summary>
    public virtual void ConstructionHasEnded()
    {
        if (constructionAnimation != null)
        {
            constructionAnimation.Remove(false, false, true);
            constructionAnimation = null;
        }
    }

    /// <summary> Collect rewards and end construction </summary>
    protected virtual void CollectConstruction()
    {
        // The upgrade is read before the call, so the callback uses it even if State.Construction
        // has changed by the time the reward arrives.
        UpgradeProfile upgrade = State.Construction.Upgrade;
        StateManager.Instance.EndBuildingConstruction(this, isAddedFromStorage, LevelController.Instance, reward =>
        {
            if (reward != null)
            {
                PlayConstructionResourcesCollectionAnimation(upgrade, reward);
            }
        });
    }

    /// <summary>
    /// Attached to the mesh node so it follows the building, and destroyed 3 s after its main
    /// duration.
    /// </summary>
    protected void ShowPlacementFireworks()
    {
        ParticleSystem fireworks = Instantiate(NanoParticles.Fireworks);

        fireworks.transform.SetParent(meshNode.transform, false);
        // Height is taken from the billboard top, offset downward by a fixed 10 units.
        fireworks.transform.localPosition = new Vector3(0f, GetTopPosition().y - 10, 0f);
        fireworks.gameObject.name = "Fireworks";

        SoundManager.Instance.PlaySoundEffect("mycity_fireworks");
        ExecuteNextFrame(() => { fireworks.gameObject.SetActive(true); });
        fireworks.Play();
        Destroy(fireworks.gameObject, fireworks.main.duration + 3f);
    }

    /// <summary>
    /// The lifetime adds the largest particle start lifetime, so the last balloons released still
    /// finish before the object is destroyed.
    /// </summary>
    protected void ShowOpeningBalloons()
    {
        ParticleSystem balloons = Instantiate(NanoParticles.Balloons);

        balloons.transform.SetParent(meshNode.transform, false);
        balloons.transform.localPosition = Vector3.zero;
        balloons.gameObject.name = "Balloons";
        
        ExecuteNextFrame(() => { balloons.gameObject.SetActive(true); });
        balloons.Play();
        Destroy(balloons.gameObject, balloons.main.duration + balloons.main.startLifetime.constantMax);
    }

    /// <summary>
    /// The sound is delayed 0.1 s behind the call.
    /// </summary>
    private static void PlayPlacementSound()
    {
        SoundManager.Instance.PlaySoundEffectWithDelay("mycity_place_building", 0.1f);
    }

    #region CONSTRUCTION ANIMATION GROUP

    /// <summary>
    /// Overwrites the reference without removing an existing site; the callers in the phase
    /// handlers only call it when constructionAnimation is null.
    /// </summary>
    protected void ShowUpgradingAnimation(string animationName)
    {
        constructionAnimation = ConstructionSite.Create(Profile, animationName);
        constructionAnimation.Initialize(this);

        if (fadeModeComponent)
        {
            fadeModeComponent.Reset();
        }
    }

    /// <summary>
    /// Resetting fade after removal lets the fade component work on the bare mesh again.
    /// </summary>
    private void StopUpgradingAnimation()
    {
        if (constructionAnimation != null)
        {
            constructionAnimation.Remove(true, true, true);
            constructionAnimation = null;

            if (fadeModeComponent)
            {
                fadeModeComponent.Reset();
            }
        }
    }

    #endregion

    public void SetLoadedFromStorage(bool isLoadedFromStorage = false)
    {
        isAddedFromStorage = isLoadedFromStorage;
    }

    private void AnimateAfterConstruction()
    {
        ConstructionMenu constructionMenu = MenuManager.Instance.GetMenu<ConstructionMenu>();
        if (constructionMenu != null)
        {
            constructionMenu.ExitMenu();
        }

        CamCinematicController.Instance.PlayBuildingFinishedAnimation(this);
    }

    /// <summary>
    /// Plays the construction resources collection animation.
    /// </summary>
    /// <param name="currentUpgrade">The upgrade whose resources are being collected.</param>
    /// <param name="reward">The reward returned from the <see cref="ConstructionState"/> class.</param>
    public void PlayConstructionResourcesCollectionAnimation(UpgradeProfile currentUpgrade, ResourceDictionary reward)
    {
        GameResource POPULATION_RESOURCE = GameResource.Population;

        // Residents of the second-to-last passed upgrade, or 0 when fewer than two are recorded.
        var scenicLevel = (State.PassedUpgrades.Count > 1) ? GameProfile.Instance.GetProfile<UpgradeProfile>(State.PassedUpgrades[State.PassedUpgrades.Count - 2]).Residents : 0;
        // Only the growth counts. For example, if the zoning calculation gives 30 for the current
        // upgrade and 12 for the earlier one, 18 population is added.
        int addedPopulation = Parameters.Instance.CalculatePopulationForZoning(currentUpgrade.Residents, State.ZoningEffect) - Parameters.Instance.CalculatePopulationForZoning(scenicLevel, State.ZoningEffect);

        // Add in the population as part of the reward data.
        Dictionary<GameResource, int> resourceMap = reward.GetResourceMap();
        // Population joins the reward only when it grows and the building has power.
        if (addedPopulation > 0 && State.IsPowered)
        {
            resourceMap.Add(POPULATION_RESOURCE, addedPopulation);
        }

        // The factory runs when the delayed play fires. If the state is gone by then, the
        // animation starts at the viewport centre (0.5, 0.5).
        AnimationData.PlayDelayed(() => (State == null)
                ? AnimationData.Create(Vector2.one * 0.5f, resourceMap)
                : AnimationData.Create(Camera.main.WorldToViewportPoint(LevelController.Instance.Grid.GetCentralPosition(State.PositionOnGrid, State.SizeOnGrid)), resourceMap),
            2);
    }

    /// <summary>
    /// Plays the reward animation.
    /// </summary>
    /// <param name="reward">Type of resources should be animated.</param>
    public void PlayRewardAnimation(ResourceDictionary reward)
    {
        // Plays right away from the screen point of the footprint's centre; needs a live state and
        // a main camera.
        AnimationData.Create(Camera.main.WorldToViewportPoint(LevelController.Instance.Grid.GetCentralPosition(State.PositionOnGrid, State.SizeOnGrid)), reward.GetResourceMap()).Play();
    }

    #region IStandardSelectable

    /// <summary>
    /// Like the edit frame: footprint plus 0.6 and growing from flat over 0.2 s. It sits at the
    /// mesh's position as is, with no lift or re-centring.
    /// </summary>
    public void ShowSelectionIndicator()
    {
        currentSelectionIndicator = Instantiate(SelectionIndicatorPrefab);
        RectTransform rt = currentSelectionIndicator.GetComponent<RectTransform>();
        rt.SetParent(transform, false);
        rt.localPosition = meshNode.transform.localPosition;
        rt.sizeDelta = new Vector2(Profile.SizeOnGrid.x * LevelController.Instance.Grid.TileSize.x + 0.6f,
            Profile.SizeOnGrid.y * LevelController.Instance.Grid.TileSize.y + 0.6f);
        rt.localEulerAngles = rt.localEulerAngles.SetY(State.Rotation * 90);
        rt.localScale = new Vector3(1, 1, 0);
        rt.DOScale(Vector3.one, 0.2f);
    }

    public void HideSelectionIndicator()
    {
        // Hiding when nothing is shown does nothing.
        if (currentSelectionIndicator)
        {
            Destroy(currentSelectionIndicator.gameObject);
        }
    }

    #endregion


    #region AREA GROUP

    /// <summary>
    /// Shapes a dust burst to the building. The box spans the footprint scaled by 1.75 and twice
    /// the collider's top height. The burst count is 16 times footprint area times height. For
    /// example, a 2x2 footprint with height 3 gives n = 48 and 192 particles, stored as a short.
    /// </summary>
    public void ShowOpenDust()
    {
        ParticleSystem buildingOpenCloud = Instantiate(NanoParticles.BuildingOpenCloud, transform);
        buildingOpenCloud.transform.position = transform.position + GetBottomPosition();
        
        ParticleSystem.ShapeModule shapeModule = buildingOpenCloud.shape;
        shapeModule.box = new Vector3(state.SizeOnGrid.x * 1.75f, GetTopColliderPosition().y * 2f, state.SizeOnGrid.y * 1.75f);

        float n = 4 * state.SizeOnGrid.x * state.SizeOnGrid.y * GetTopColliderPosition().y;
        
        var bursts = new ParticleSystem.Burst[1];

        buildingOpenCloud.emission.GetBursts(bursts);

        short cloudCount = (short) (n * 4);
        
        bursts[0].minCount = cloudCount;
        bursts[0].maxCount = cloudCount;
        
        buildingOpenCloud.emission.SetBursts(bursts);
        
        // The object is destroyed 0.2 s before the system's main duration ends.
        Destroy(buildingOpenCloud.gameObject, buildingOpenCloud.main.duration - 0.2f);
    }

    #endregion

    /// <summary>
    /// Counts powered road tiles along each side of the state footprint. Index 0 is the row just
    /// past the top edge (y + size.y), 1 the column past the right edge, 2 the row below (y - 1)
    /// and 3 the column left of it (x - 1). Only RoadController tiles with power count.
    /// </summary>
    protected override void TryRefreshingPower(LevelGrid grid,
        bool refreshPowerState = true, bool refreshTrafficConnection = true)
    {
        int[] connects = new int[4];

        for (int x = 0; x < state.SizeOnGrid.x; x++)
        {
            RoadController road = grid.GetLevelObjectOnGridPosition(
                state.PositionOnGrid.x + x, state.PositionOnGrid.y - 1) as RoadController;
            if (road != null && road.State.IsPowered)
            {
                connects[2]++;
            }

            road = grid.GetLevelObjectOnGridPosition(
                state.PositionOnGrid.x + x, state.PositionOnGrid.y + state.SizeOnGrid.y) as RoadController;
            if (road != null && road.State.IsPowered)
            {
                connects[0]++;
            }
        }

        for (int y = 0; y < state.SizeOnGrid.y; y++)
        {
            RoadController road = grid.GetLevelObjectOnGridPosition(
                state.PositionOnGrid.x - 1, state.PositionOnGrid.y + y) as RoadController;
            if (road != null && road.State.IsPowered)
            {
                connects[3]++;
            }

            road = grid.GetLevelObjectOnGridPosition(
                state.PositionOnGrid.x + state.SizeOnGrid.x, state.PositionOnGrid.y + y) as RoadController;
            if (road != null && road.State.IsPowered)
            {
                connects[1]++;
            }
        }

        if (refreshTrafficConnection)
        {
            bool oldConnection = isConnected;
            // The side facing the building's rotation must hold at least as many powered roads as
            // the profile's x size. For example, a 3-wide building at rotation 0 needs all 3 tiles
            // in the row above it.
            isConnected = connects[state.Rotation] >= Profile.SizeOnGrid.x;

            if (oldConnection != isConnected)
            {
                EventData eventData = EventData.Create(GameEvent.BuildingConnectionChange);
                eventData.Add("building", this);
                EventManager.Instance.CallEvent(eventData);
            }
        }

        if (refreshPowerState)
        {
            bool oldState = State.IsPowered;
            // Auto-powering, an always-powered profile, or any single powered road on any side is
            // enough.
            State.IsPowered = LevelController.Instance.AutoPowering || Profile.IsAlwaysPowered ||
                              connects.Sum() > 0;

            // Events fire only on a change, so repeated refreshes stay silent.
            if (oldState != State.IsPowered)
            {
                EventData eventData = EventData.Create(GameEvent.BuildingPowerStateChange);
                eventData.Add("building", this);
                EventManager.Instance.CallEvent(eventData);
            }

            RefreshPowerBillboard();
        }
    }

    /// <summary>
    /// Keeps at most one open power billboard. When power returns, an open billboard is closed.
    /// When power is lost, a billboard is added if none exists or the existing one is already
    /// closing.
    /// </summary>
    protected void RefreshPowerBillboard()
    {
        PowerBillboard powerBillboard = GetBillboard<PowerBillboard>();

        // If there is no more reason to show power billboard, just close it
        if (State.IsPowered && powerBillboard != null && !powerBillboard.IsClosing)
        {
            powerBillboard.Close();
        }
        else if (!State.IsPowered && (powerBillboard == null || powerBillboard.IsClosing))
        {
            MenuManager.Instance.BillboardManager.AddBillboardMenu(PowerBillboard.Create(this));
        }
    }

    /// <summary>
    /// Return whether the building is active or not. 
    /// </summary>
    /// <returns></returns>
    public virtual bool IsActive()
    {
        // Needs a road connection and no construction in any phase, Collected included.
        return isConnected && State.Construction == null;
    }

    #region ITrafficEndpoint & ITrafficArea

    public Vector2 GetPositionOnGrid()
    {
        return State.PositionOnGrid;
    }

    public float GetRotation()
    {
        // Read from the mesh's transform, so mid-tween values during editing show through.
        return MeshInfo.transform.localEulerAngles.y;
    }

    /// <summary>
    /// A missing MeshInfo is logged and treated as two-way.
    /// </summary>
    public TrafficEndpointType GetEndpointType()
    {
        if (MeshInfo != null)
        {
            return MeshInfo.EndpointType;
        }

        logger.W("BuildingController.GetEndpointType called but MeshInfo is null on building " + ProfileId);
        return TrafficEndpointType.Twoway;
    }

    public TrafficTypeProfile GetTrafficType()
    {
        return Profile.TrafficTypeProfile;
    }

    /// <summary>
    /// Returns an empty list for a space that is not one of the mesh's. Otherwise the mesh's local
    /// waypoints to that space are turned into world points.
    /// </summary>
    public List<Vector3> GetEnterWaypoints(Vector2 enterPositionOnGrid, ParkingSpace toParkingSpace)
    {
        List<Vector3> waypoints = new List<Vector3>();
        if (MeshInfo.Parkings.Contains(toParkingSpace))
        {
            var parkingWaypoints = MeshInfo.WayToParking(MeshInfo.Parkings.IndexOf(toParkingSpace));

            foreach (Vector3 parkingWaypoint in parkingWaypoints)
            {
                waypoints.Add(MeshInfo.transform.TransformPoint(parkingWaypoint));
            }
        }

        return waypoints;
    }

    /// <summary>
    /// Same pattern as the enter path, using the waypoints that lead out of the space.
    /// </summary>
    public List<Vector3> GetExitWaypoints(Vector2 exitPositionOnGrid, ParkingSpace fromParkingSpace)
    {
        List<Vector3> waypoints = new List<Vector3>();
        if (MeshInfo.Parkings.Contains(fromParkingSpace))
        {
            var parkingWaypoints = MeshInfo.WayFromParking(MeshInfo.Parkings.IndexOf(fromParkingSpace));

            foreach (Vector3 parkingWaypoint in parkingWaypoints)
            {
                waypoints.Add(MeshInfo.transform.TransformPoint(parkingWaypoint));
            }
        }

        return waypoints;
    }

    /// <summary>
    /// At most one grid cell: the entry point of the given space, moved to world space and snapped
    /// to the grid.
    /// </summary>
    public List<Vector2> GetEnterPositionsOnGrid(ParkingSpace parkingSpace)
    {
        List<Vector2> posList = new List<Vector2>();
        if (MeshInfo.Parkings.Contains(parkingSpace))
        {
            Vector3 parkWorldPos = MeshInfo.transform.TransformPoint(
                MeshInfo.EntryPointForParking(MeshInfo.Parkings.IndexOf(parkingSpace)));
            posList.Add(LevelController.Instance.Grid.GetGridPosition(parkWorldPos));
        }

        return posList;
    }

    public List<Vector2> GetExitPositionsOnGrid(ParkingSpace parkingSpace)
    {
        List<Vector2> posList = new List<Vector2>();
        if (MeshInfo.Parkings.Contains(parkingSpace))
        {
            Vector3 parkWorldPos = MeshInfo.transform.TransformPoint(
                MeshInfo.ExitPointForParking(MeshInfo.Parkings.IndexOf(parkingSpace)));
            posList.Add(LevelController.Instance.Grid.GetGridPosition(parkWorldPos));
        }

        return posList;
    }

    /// <summary>
    /// The capacity summed at reload, not the number of spots still free.
    /// </summary>
    public int GetNumberOfParkingPlaces()
    {
        return numOfParkingSpaces;
    }

    /// <summary>
    /// A preferred space is taken if it belongs to this building and has a free spot. Otherwise the
    /// scan starts at a random index and wraps around. For example, with 3 spaces and a start of 2,
    /// it checks 2, 0, then 1. Returns null when every space is full or there are none, and takes a
    /// spot only on success.
    /// </summary>
    public ParkingSpace ClaimParkingSpace(ParkingSpace parkingSpace = null)
    {
        ParkingSpace resultParkingSpace = null;

        if ((parkingSpace != null) && parkingSpots.Contains(parkingSpace) && (parkingSpace.NumberOfSpots > 0))
        {
            resultParkingSpace = parkingSpace;
        }
        else if (parkingSpots.Count > 0)
        {
            int startIndex = UnityEngine.Random.Range(0, parkingSpots.Count);
            int i = startIndex;

            do
            {
                ParkingSpace p = parkingSpots[i];
                if (p.NumberOfSpots > 0)
                {
                    resultParkingSpace = p;
                    break;
                }

                i = (i + 1) % parkingSpots.Count;
            } while (i != startIndex);
        }

        if (resultParkingSpace != null)
        {
            resultParkingSpace.NumberOfSpots--;
        }

        return resultParkingSpace;
    }

    public void UnclaimParkingSpace(ParkingSpace parkingSpace)
    {
        // Spaces from other buildings are ignored.
        if (parkingSpots.Contains(parkingSpace))
        {
            parkingSpace.NumberOfSpots++;
        }
    }

    public Vector3 WorldPositionOfParkingSpace(ParkingSpace parkingSpace)
    {
        // Subtracting the mesh transform's local height keeps the point on the ground while the
        // mesh is lifted or dropping in edit mode.
        return MeshInfo.transform.TransformPoint(parkingSpace) -
               new Vector3(0, MeshInfo.transform.localPosition.y, 0);
    }

    public float VehicleAreaEnter(VehicleController vehicle, Vector2 fromPositionOnGrid)
    {
        // Returns the same 1.5 for every vehicle and direction.
        return 1.5f;
    }

    public bool HasParkings()
    {
        return MeshInfo.Parkings != null && MeshInfo.Parkings.Count > 0;
    }

    #endregion ITrafficEndpoint & ITrafficArea
    
    public override void OnDestroy()
    {
        base.OnDestroy();
        // Pairs with the subscription in InitObject, so the state no longer calls into a destroyed
        // controller.
        State.BuildingConstructionCollected -= OnConstructionCollected;
    }

    /// <summary>
    /// Any construction blocks the normal tap. In the Ended phase it is collected when the
    /// requirement holds, or a lock message is shown; Started and Collected do nothing. With no
    /// construction, a disconnected building focuses the camera. Otherwise prioritized billboards
    /// may take the tap before the callback runs.
    /// </summary>
    public override void Activate(Action activationCallback)
    {
        MenuManager.Instance.BillboardManager.ClearTooltip();

        // Collection in this case is not manual as in CC, classic feels better used this way.
        if (State != null && State.Construction != null)
        {
            if (State.Construction.Phase == ConstructionState.ConstructionPhase.Ended)
            {
                if (CanFinishConstruction())
                {
                    CollectConstruction();
                }
                else
                {
                    // A level condition above zero gives a level-specific message; anything else
                    // gives a generic hint.
                    int requiredLevel = Profile.Requirement.GetConditionByType<LevelCondition>(ConditionType.Level);
                    
                    if (requiredLevel > 0)
                    {
                        FloatingTextBillboard.CreateAsBillboard("Reach level " + requiredLevel + " to open this building!",
                            gameObject, GetTopPosition());
                    }
                    else
                    {
                        FloatingTextBillboard.CreateAsBillboard("Play more to open this building!",
                            gameObject, GetTopPosition());
                    }
                }
            }
        }
        else
        {
            if (!DisplayMessageIfDisconnected(false))
            {
                // See if the building came to a tap meantime, mostly used for tweets to not close the popup
                bool result = true;
                foreach (BillboardBaseMenu billboardMenu in BillboardsCopy)
                {
                    result &= !(billboardMenu.IsPrioritized && billboardMenu.TryStealBuildingTap());
                }

                if (result)
                {
                    activationCallback.Invoke();
                }
            }
            else
            {
                ActivationFocus();
            }
        }
    }

    private void ActivationFocus()
    {
        // Saves the current pivot distance before the focus moves the camera.
        CamCinematicController.Instance.RegisteredZoom = LevelTouchController.Instance.CameraController.PivotDistance;
        CamCinematicController.Instance.FocusOnBuilding(this, false, false, 1f, () =>
        {
            // Stop zoom to this building and display no-road message
            LevelTouchController.Instance.ReleaseAllLevelTouches();

            // Shows the message for real once the focus finishes, after touches are released so
            // the drag does not carry on.
            DisplayMessageIfDisconnected(true);
        }, 0.6f);
    }

    public void ActivateFromReference()
    {
        // Uses the same gating as a real tap; subclasses can tell these apart by overriding
        // HandleVirtualTap.
        Activate(HandleVirtualTap);
    }

    protected virtual void HandleVirtualTap()
    {
        HandleTap();
    }

    private void Update()
    {
        // Untracked buildings do no per-frame viewport work.
        if (isRegisteredForHudTracking)
        {
            RendererBoundsVisibilityCheck();
        }
    }

    /// <summary>
    /// This method is alternative for RendererVisibilityCheck method below.
    ///
    /// Because we will have most of the buildings of the city to be tracked at once, the Hud menu needs to filter out the pins' positions
    /// from objects that are attached to, but not visible at the moment.
    ///
    /// The method below checks whether the top position of the building lies inside the viewport, leaving a small margin at its edges.
    ///
    /// Currently used for hud tracking of buildings in city to show pins/balloons on top of houses/restaurants.
    /// </summary>
    private void RendererBoundsVisibilityCheck()
    {
        if (meshNode == null)
        {
            return;
        }

        // A margin of 0.05 treats the outer 5% of each viewport edge as off-screen.
        float margin = 0.05f;

        bool visible = IsCenterVisibleInViewport(margin);

        if (!isFirstTimeVisibilityChecked)
        {
            if (visible)
            {
                OnEnterViewport();
            }
            else
            {
                OnExitViewport();
            }
            isFirstTimeVisibilityChecked = true;
        }
        else
        if (visible && !wasVisible)
        {
            OnEnterViewport();
        }
        else
        if (!visible && wasVisible)
        {
            OnExitViewport();
        }

        wasVisible = visible;
    }

    /// <summary>
    /// Projects the two render-bound corners and sorts each axis, since projection can reverse
    /// their order. The box counts as visible unless it lies entirely past one of the margin
    /// strips.
    /// </summary>
    private bool AreBoundsVisibleInViewport(float margin)
    {
        Bounds bounds = GetRenderBounds();

        Vector3 boundsMax = Camera.main.WorldToViewportPoint(bounds.max);
        Vector3 boundsMin = Camera.main.WorldToViewportPoint(bounds.min);

        float xMax = Mathf.Max(boundsMax.x, boundsMin.x);
        float yMax = Mathf.Max(boundsMax.y, boundsMin.y);
        float zMax = Mathf.Max(boundsMax.z, boundsMin.z);
        float xMin = Mathf.Min(boundsMax.x, boundsMin.x);
        float yMin = Mathf.Min(boundsMax.y, boundsMin.y);
        float zMin = Mathf.Min(boundsMax.z, boundsMin.z);

        Vector3 top = new Vector3(xMax, yMax, zMax);
        Vector3 bottom = new Vector3(xMin, yMin, zMin);

        bool visible = !(bottom.x > 1 - margin || top.x < margin || bottom.y > 1 - margin || top.y < margin);

        return visible;
    }

    private bool IsCenterVisibleInViewport(float margin)
    {
        // GetTopPosition is relative to the building, so the transform position is added to get a
        // world point.
        Vector3 center = transform.position + GetTopPosition();
        Vector3 pos = Camera.main.WorldToViewportPoint(center);

        // For example, a point at x = 0.97 is outside 1 - 0.05 and counts as hidden.
        bool visible = pos.x > margin && pos.x < 1 - margin && pos.y > margin && pos.y < 1 - margin;

        return visible;
    }

    /// <summary>
    /// Re-sends the last known visibility without checking again, so listeners can resync.
    /// </summary>
    protected void RefreshViewportVisibility()
    {
        if (wasVisible)
        {
            OnEnterViewport();
        }
        else
        {
            OnExitViewport();
        }
    }

    protected virtual void OnExitViewport()
    {
        // Fire event locally and it will be eventually propagated to hudMenu that is listening to
        // all buildings if they are entering or exiting its viewport
        if (OnBuildingExitedViewport != null)
        {
            OnBuildingExitedViewport(this);
        }
    }

    protected virtual void OnEnterViewport()
    {
        // Fire event locally and it will be eventually propagated to hudMenu that is listening to
        // all buildings if they are entering or exiting its viewport
        if (OnBuildingEnteredViewport != null)
        {
            OnBuildingEnteredViewport(this);
        }
    }

    /// <summary>
    /// Renderer check for visibility in viewport.
    /// What is more optimal, Render.IsVisible, Camera.OnPreCull or Plane.GetDistanceToPoint + Bounds.SqDistance ???
    /// </summary>
    private void RendererVisibilityCheck()
    {
        if (meshNode == null)
        {
            return;
        }

        // Only the first renderer under the mesh node is checked.
        Renderer r = meshNode.GetComponentsInChildren<Renderer>().FirstOrDefault();

        // Objects under current mesh node do not have a meshrenderer, return as soon as possible and do not use
        // this method that requires renderer component in any case
        if (r == null)
        {
            return;
        }

        // Unity's isVisible is true if any camera renders this renderer. Here the result only
        // updates wasVisible and raises no events.
        bool visible = r.isVisible;

        wasVisible = visible;
    }

    /// <summary>
    /// Set and cleared by the register and unregister methods; Update runs the viewport check only
    /// while it is true.
    /// </summary>
    protected bool isRegisteredForHudTracking;

    /// <summary>
    /// Registers with the HUD first and then starts the per-frame viewport checks; unregistering
    /// reverses both.
    /// </summary>
    public void RegisterForHudTracking(GameObject hudPinPrefab)
    {
        GameController.Instance.MenuManager.HudMenu.RegisterTrackedBuilding(this, hudPinPrefab);
        isRegisteredForHudTracking = true;
    }

    public void UnregisterForHudTracking()
    {
        GameController.Instance.MenuManager.HudMenu.UnregisterTrackedBuilding(this);
        isRegisteredForHudTracking = false;
    }
}
