/*
 * Draws and drives one land-extension plot. Draw builds a frame mesh around the plot's area, picks
 * a material from IsUnlockable and IsReady, tints it with the region color, and shows at most one
 * of the lock, unlock or celebrity markers. Taps on an unlockable standard plot open ExtensionMenu
 * once Expansion is unlocked, while other unlockable plots show floating text naming the first
 * unmet requirement. InitObject must run first, because it stores the state and the visiting flag
 * that every drawing method reads. While the plot is enabled, each CollectiblesChanged event
 * redraws it, since affordability decides both the material and the marker.
 */
using UnityEngine;
using System.Collections.Generic;
using NanoUtils;
using System;


public class ExtensionController : LevelObjectController
{

    [SerializeField] private Material AvailableMaterial;
    [SerializeField] private Material SelectedMaterial;
    [SerializeField] private Material LockedMaterial;
    [SerializeField] private Material UnlockableMaterial;

    [SerializeField] private MeshRenderer meshRenderer;
    [SerializeField] private Transform lockMesh;
    [SerializeField] private Transform unlockMesh;
    [SerializeField] private Transform celebrityMesh;

    public ExtensionState State
    {
        get { return (ExtensionState)base.state; }
        set { base.State = value; }
    }
    public ExtensionProfile Profile
    {
        get { return (ExtensionProfile)base.Profile; }
    }

    private EventSubscription subscription;

    private bool isVisit;

    /// <summary>
    /// Shader property id for _TintColor, looked up on first use by ResetMaterial or Select and
    /// shared by all plots.
    /// </summary>
    private static int shaderTintId;

    /// <summary>
    /// Plots that are not unlockable, which includes every plot during a visit, ignore the tap.
    /// </summary>
    public override void OnTap()
    {
        // Standard plots open the purchase menu; otherwise the most specific unmet requirement
        // is shown as text.
        if (Profile.Style == ExtensionProfile.ExtensionStyle.Standard && IsUnlockable() && GameState.Instance.PlayerState.IsUnlocked(Feature.Expansion))
        {
            MenuManager.Instance.ShowMenu(ExtensionMenu.Create(this), MenuManager.MenuDisplayMode.Single);
        }
        else if (IsUnlockable())
        {
            // Requirements are checked in a fixed order: building count, then level, then the
            // Expansion feature level; if none applies, the default text stays.
            string message = "Extension locked!";
            // Call up a floating text above the expansion the player can't open
            ConditionDictionary requirement = Profile.Requirement;
            BuildingAmountCondition buildingAmountCondition = requirement.GetConditionByType<BuildingAmountCondition>();
            if (buildingAmountCondition != null)
            {
                // Example: a condition of 3 for a building named Shop gives "Build 3 Shops to
                // unlock!".
                message = string.Format(
                    "Build {0} {1}s to unlock!",
                    buildingAmountCondition.buildingAmount,
                    GameProfile.Instance.GetProfile<BuildingProfile>(buildingAmountCondition.buildingId).Name);
            }
            else
            {
                LevelCondition levelCondition = requirement.GetConditionByType<LevelCondition>();
                if (levelCondition != null)
                {
                    message = string.Format(
                        "Level up to level {0} to unlock!",
                        Utility.ParseInt(levelCondition.Parameter));
                }
                else
                {
                    // Find out which level unlocks Extensions.
                    int levelForFeature;
                    // Used only while Expansion itself is still locked and Parameters reports a
                    // level for it.
                    if (!GameState.Instance.PlayerState.IsUnlocked(Feature.Expansion) && Parameters.Instance.GetLevelForFeatureIfApplicable(Feature.Expansion, out levelForFeature))
                    {
                        message = string.Format("Extensions unlock on level {0}!", levelForFeature);
                    }
                }
            }

            CreateFloatingTextAtInputPosition(message);
        }
    }

    private bool IsUnlockable()
    {
        // Visiting makes every plot non-unlockable, which in turn blocks taps and gives every plot
        // the locked material.
        if (isVisit)
        {
            return false;
        }

        ExtensionProfile profile = Profile;
        // A plot with no prerequisite extensions is unlockable at once; otherwise one unlocked
        // extension from its list is enough, e.g. a list {4, 7} with extension 7 unlocked returns
        // true.
        if (profile.UnlockingExtensions.Count == 0)
        {
            return true;
        }

        List<ExtensionProfile> unlockedExtensions = GameState.Instance.LevelState.UnlockedExtensions;
        for (int i = 0; i < unlockedExtensions.Count; i++)
        {
            if (profile.UnlockingExtensions.Contains(unlockedExtensions[i].ProfileId))
            {
                return true;
            }
        }

        return false;
    }

    private bool IsReady()
    {
        // A plot whose generated cost is empty never counts as ready, so it shows the unlockable
        // material and never the unlock marker.
        ResourceDictionary cost = Profile.Cost.Generate();
        return !cost.IsEmpty() && TransactionManager.Instance.CanTake(cost);
    }

    private void CreateFloatingTextAtInputPosition(string message)
    {
        // Show the floating text where the player tapped
        // We can show it at tapped position since a land could only be tapped
        Vector2 inputPosition = Input.touchCount == 1 ? (Input.GetTouch(0).position) : new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        // The point is made relative to the plot by subtracting the grid position of its area
        // origin.
        FloatingTextBillboard.CreateAsBillboard(
            message,
            gameObject,
            LevelController.Instance.Grid.ScreenToLevelPosition(inputPosition) - LevelController.Instance.Grid.GetPosition(Profile.Area.position));
    }

    protected override void ReloadModel()
    {

    }

    private void ResetMaterial()
    {
        Material specificMaterial;
        // Automatic plots without a level condition, and any plot not yet unlockable, get the
        // locked look; the rest show available when affordable and unlockable otherwise.
        bool isAutoWithNoLevelReq = (Profile.Style == ExtensionProfile.ExtensionStyle.Automatic &&
            !Profile.Requirement.HasRequirement<LevelCondition>());
        if (isAutoWithNoLevelReq || !IsUnlockable())
        {
            specificMaterial = LockedMaterial;
        }
        else
        {
            specificMaterial = IsReady() ? AvailableMaterial : UnlockableMaterial;
        }
        Color colorValue = Profile.Region.Color;
        if (colorValue != Color.white)
        {
            if (shaderTintId == 0)
            {
                shaderTintId = Shader.PropertyToID("_TintColor");
            }
            // The tint goes on a copy so the shared material asset stays untouched for the other
            // plots.
            specificMaterial = new Material(specificMaterial) { name = specificMaterial.name + " instance" };
            colorValue.a *= specificMaterial.GetColor(shaderTintId).a * 2f; // Compute the blend's alpha by taking the alphas of both the tint color and the HSL material's color and multiply them; add a magic factor.
            // Example: region alpha 0.5 and material tint alpha 0.5 give 0.5 × 0.5 × 2 = 0.5.
            specificMaterial.SetColor(shaderTintId, colorValue);
        }
        meshRenderer.material = specificMaterial;
    }

    // The top position of the quad that is being drawn
    public override Vector3 GetTopPosition()
    {
        // An area 3 wide and 2 high gives (3, 0, 2), the middle of the frame drawn by DrawBorders,
        // which spans twice the area size.
        return new Vector3(Profile.Area.width, 0, Profile.Area.height);
    }

    // Vertical collider that spans the top-facing poly.
    public override Bounds GetColliderBounds(bool includeInactive = false)
    {
        // Centred like GetTopPosition, twice the area size and with zero height, which matches the
        // footprint of the frame mesh.
        return new Bounds(
                    new Vector3(Profile.Area.width, 0, Profile.Area.height),
                    new Vector3(Profile.Area.width * 2, 0, Profile.Area.height * 2));
    }

    private void DrawBorders()
    {
        // During a visit neither the frame mesh nor the material is set.
        if (isVisit)
        {
            return;
        }

        // Make sure xCount and yCount are numbers that can be divided by 0.5f.
        int xCount = (int)Profile.Area.size.x * 2;
        // Casting before doubling drops fractions, so a size of 2.5 yields 4, not 5.
        int yCount = (int)Profile.Area.size.y * 2;

        Mesh mesh = new Mesh();
        List<Vector3> vertices = new List<Vector3>(8);
        int[] triangles = new int[24];
        List<Vector2> uv = new List<Vector2>(8);

        // Outer corners sit 0.25 outside the rectangle and the inner corners below sit 0.25 inside
        // it, all 0.02 above the ground, which gives a frame 0.5 wide.
        vertices.Add(new Vector3(-0.25f, 0.02f, -0.25f));
        vertices.Add(new Vector3(-0.25f, 0.02f, yCount + 0.25f));
        vertices.Add(new Vector3(xCount + 0.25f, 0.02f, yCount + 0.25f));
        vertices.Add(new Vector3(xCount + 0.25f, 0.02f, -0.25f));

        vertices.Add(new Vector3(0.25f, 0.02f, 0.25f));
        vertices.Add(new Vector3(0.25f, 0.02f, yCount - 0.25f));
        vertices.Add(new Vector3(xCount - 0.25f, 0.02f, yCount - 0.25f));
        vertices.Add(new Vector3(xCount - 0.25f, 0.02f, 0.25f));

        // The UVs reuse the x and z coordinates, so the texture repeats once per unit.
        for (int i = 0; i < 8; i++)
        {
            uv.Add(new Vector2(vertices[i].x, vertices[i].z));
        }

        int counter = 0;
        // Each side of the frame is a quad of two triangles: outer i+1, inner i and outer i, then
        // outer i+1, inner i+1 and inner i; for i = 3 these are (0, 7, 3) and (0, 4, 7), which
        // closes the ring.
        for (int i = 0; i < 4; i++)
        {
            triangles[counter++] = (i + 1) % 4;
            triangles[counter++] = i + 4;
            triangles[counter++] = i + 0;
        }

        for (int i = 0; i < 4; i++)
        {
            triangles[counter++] = (i + 1) % 4;
            // (i + 5) % 4 equals (i + 1) % 4, which wraps inner corner 7 back to 4.
            triangles[counter++] = (i + 5) % 4 + 4;
            triangles[counter++] = i + 4;
        }

        mesh.SetVertices(vertices);
        mesh.SetUVs(0, uv);
        mesh.SetTriangles(triangles, 0);

        gameObject.GetComponent<MeshFilter>().mesh = mesh;

        ResetMaterial();
    }

    private void DrawLock()
    {
        // Automatic plots without a level condition show only the celebrity marker; other plots
        // show the lock, or the unlock marker once unlockable and affordable, so at most one
        // marker is active and none during a visit.
        bool isInteractive = Profile.Style == ExtensionProfile.ExtensionStyle.Automatic;
        bool hasLevelRequirement = Profile.Requirement.HasRequirement<LevelCondition>();

        bool showLocks = !isVisit && (!isInteractive || hasLevelRequirement);
        bool showUnlocks = showLocks && IsUnlockable() && IsReady();

        lockMesh.gameObject.SetActive(showLocks && !showUnlocks);
        unlockMesh.gameObject.SetActive(showLocks && showUnlocks);
        celebrityMesh.gameObject.SetActive(!isVisit && isInteractive && !hasLevelRequirement);
        // Don't show lock when visiting
    }

    private void Draw()
    {
        DrawBorders();
        DrawLock();
    }

    // Show the player that they have been selected
    public void Select()
    {
        // A ready plot keeps its current material and only gets the region tint.
        if (!IsReady())
        {
            meshRenderer.material = SelectedMaterial;
        }

        Color colorValue = Profile.Region.Color;
        if (colorValue != Color.white)
        {
            if (shaderTintId == 0)
            {
                shaderTintId = Shader.PropertyToID("_TintColor");
            }

            // meshRenderer.material gives this renderer its own material instance, so the tint
            // stays on this plot; unlike ResetMaterial, there is no factor of 2 here.
            colorValue.a *= meshRenderer.material.GetColor(shaderTintId).a;
            meshRenderer.material.SetColor(shaderTintId, colorValue);
        }
    }

    // De-select extension lock
    public void Deselect()
    {
        ResetMaterial();
        DrawLock();
    }

    protected override void InitObject(LevelObjectState objState)
    {
        state = objState;

        // The visiting flag is read only here and is not refreshed by later redraws.
        isVisit = GameController.Instance.VisitManager.IsVisiting;

        Draw();

        // All three markers share the plot's centre, the same point GetTopPosition returns.
        lockMesh.localPosition = new Vector3(Profile.Area.width, 0, Profile.Area.height);
        unlockMesh.localPosition = lockMesh.localPosition;
        celebrityMesh.localPosition = lockMesh.localPosition;
    }

    public override void RefreshState()
    {
        Draw();
    }
    private void OnCollectiblesChanged(EventData data)
    {
        RefreshState();
    }
    protected override void OnEnable()
    {
        // A new subscription is made on each enable and removed in OnDisable, so disabled plots do
        // not redraw.
        subscription = EventSubscription.Create(GameEvent.CollectiblesChanged, OnCollectiblesChanged);
        EventManager.Instance.Subscribe(subscription, false);
    }
    protected void OnDisable()
    {
        if (subscription != null)
        {
            EventManager.Instance.Unsubscribe(subscription);
        }
    }
}
