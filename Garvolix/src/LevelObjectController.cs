/*
 * Base behaviour for objects placed on the level grid. It binds to a LevelObjectState, rebuilds
 * its model whenever the profile id changes, and keeps meshes and colliders under a child
 * "MeshNode". CreateLevelObject instantiates the prefab named by the profile and then calls
 * InitObject, which stores the state, refreshes it and subscribes to the state's change and power
 * events; OnDestroy closes attached billboards and unsubscribes. The Colliders list feeds Raycast
 * and the bounds queries that place billboards, text and dust. Subclasses supply ReloadModel and
 * override the tap, power and busy hooks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class LevelObjectController : MonoBehaviour
{
    /// <summary>
    /// Assigning through State refreshes but does not subscribe to the state's events; only
    /// InitObject subscribes, and OnDestroy unsubscribes from whatever state is held at that
    /// moment.
    /// </summary>
    protected LevelObjectState state;
    protected GameObject meshNode;
    protected List<BillboardBaseMenu> billboards;
    
    /// <summary>
    /// Profile id the current model was loaded for. It starts at 0, so the first RefreshState
    /// reloads the model unless the profile's id is itself 0.
    /// </summary>
    protected int ProfileId;

    /// <summary>
    /// Tested by Raycast in addition to Colliders; it may be null, which the truthiness check there
    /// allows.
    /// </summary>
    protected BoxCollider BaseCollider;
    /// <summary>
    /// Hit-test and bounds set. CollectColliders rebuilds it from the mesh node, leaving out
    /// colliders on the traffic layer.
    /// </summary>
    protected List<Collider> Colliders = new List<Collider>();
    protected static NanoLog logger = NanoLog.CreateLogger("LOC", new Color(0.2f, 0.68f, 0.29f), true);

    public LevelObjectState State
    {
        set
        {
            state = value;
            RefreshState();
        }
        get { return state; }
    }

    public LevelObjectProfile Profile
    {
        get { return state.Profile; }
    }

    protected GameObject MeshNode
    {
        get
        { 
            // Reading MeshNode creates an empty child on demand. Methods that read the meshNode
            // field directly, such as SetRotation and AddDefaultColliders, do nothing until the
            // node exists.
            if (meshNode == null)
            {
                meshNode = new GameObject();
                meshNode.transform.SetParent(transform, false);
                meshNode.name = "MeshNode";
            }
            return meshNode;
        }
        set
        {
            if (meshNode != value)
            {
                // Replacing the node destroys the old one together with any meshes and colliders
                // under it. The new node is reparented with worldPositionStays false, so it keeps
                // its local transform values.
                if (meshNode != null)
                {
                    Destroy(meshNode);
                }
                meshNode = value;
                if (meshNode != null)
                {
                    meshNode.transform.SetParent(transform, false);
                    meshNode.name = "MeshNode";
                }
            }
        }
    }

    protected List<BillboardBaseMenu> Billboards
    {
        get { return billboards ?? (billboards = new List<BillboardBaseMenu>()); }
        set { billboards = value; }
    }

    public List<BillboardBaseMenu> BillboardsCopy
    {
        // Returns a snapshot, so callers can iterate while billboards attach or detach.
        get { return new List<BillboardBaseMenu>(Billboards); }
    }

    public virtual bool IsStorable
    {
        get { return false; }
    }

    public virtual bool IsSellable
    {
        get { return false; }
    }

    public virtual bool IsStatic
    {
        get { return false; }
    }

    public virtual bool IsBusy
    {
        get { return false; }
    }

    public virtual bool IsBusyWithConstruction
    {
        get { return false; }
    }

    public virtual bool IsBusyWithInternalWork
    {
        get { return false; }
    }

    #region Constructors

    /// <summary>
    /// InitObject runs after Instantiate, so the clone's OnEnable runs before any state exists.
    /// That is harmless only because OnEnable touches just the null-checked billboard field.
    /// </summary>
    public static LevelObjectController CreateLevelObject(LevelObjectState objState)
    {
        LevelObjectController obj = Instantiate(Assets.Load<LevelObjectController>(objState.Profile.TypePrefabName));
        obj.InitObject(objState);
        return obj;
    }

    protected virtual void InitObject(LevelObjectState objState)
    {
        // RefreshState runs before the event subscriptions, so the initial load happens exactly
        // once, here.
        state = objState;
        RefreshState();
        state.LevelObjectStateChanged += RefreshState;
        state.LevelObjectStatePowerChanged += OnPowerChange;
    }

    public virtual void InitWithMeshNode(GameObject meshObject, int profileId, GameState gameState)
    {
    }

    public virtual void RefreshStaticState(GameState gameState)
    {
    }

    public virtual string GetHierarchyName()
    {
        // Example: ObjectId 12 with profile name Farm gives "[12] Farm".
        return string.Format("[{0}] {1}", State.ObjectId, Profile.Name);
    }

    #endregion

    public virtual void RefreshState()
    {
        // Only a profile change, such as 5 to 6, reloads the model and renames the object. Any
        // other state change does nothing here unless a subclass overrides this.
        if (ProfileId != Profile.ProfileId)
        {
            ProfileId = Profile.ProfileId;
            ReloadModel();
            gameObject.name = GetHierarchyName();
        }
    }

    public virtual void RefreshBillboardOffsets()
    {
        if (billboards != null)
        {
            foreach (BillboardBaseMenu billboard in billboards)
            {
                billboard.RefreshOffset();
            }
        }
    }

    protected abstract void ReloadModel();

    #region Reload mesh (shared part)

    /// <summary>
    /// Each pass takes child 0 and detaches it before calling Destroy. Destroy is deferred to the
    /// end of the frame, so without detaching, childCount would not drop and GetChild(0) would
    /// return the same child every time.
    /// </summary>
    protected void RemoveAllMeshes()
    {
        Transform meshHolder = MeshNode.transform;
        int numChildren = meshHolder.childCount;
        for (int i = 0; i < numChildren; i++)
        {
            GameObject childMesh = meshHolder.GetChild(0).gameObject;
            childMesh.transform.parent = null;
            Destroy(childMesh);
        }
    }

    /// <summary>
    /// Copies each MeshFilter object in resource that has no MeshFilter ancestor inside resource;
    /// nested meshes come along inside their outermost copy instead of being duplicated. A null
    /// resource adds nothing.
    /// </summary>
    protected void AddMeshesFromObject(GameObject resource, Material mat = null, bool castShadows = true)
    {
        if (resource)
        {
            Transform meshHolder = MeshNode.transform;
            foreach (MeshFilter item in resource.GetComponentsInChildren<MeshFilter>())
            {
                Transform parent = item.transform.parent;
                MeshFilter outer = parent != null ? parent.GetComponentInParent<MeshFilter>() : null;
                if (outer != null && outer.transform.IsChildOf(resource.transform))
                {
                    continue;
                }
                GameObject newMesh = Instantiate(item.gameObject).gameObject;
                newMesh.transform.SetParent(meshHolder, false);

                // The override material and shadow mode are set only on the copy's own Renderer,
                // not on renderers nested under it.
                if (mat)
                {
                    var renderer = newMesh.GetComponent<Renderer>();
                    renderer.material = mat;
                    renderer.shadowCastingMode = castShadows
                        ? UnityEngine.Rendering.ShadowCastingMode.On
                        : UnityEngine.Rendering.ShadowCastingMode.Off;
                }
            }
        }
    }

    #endregion

    /// <summary>
    /// Swaps only renderers that have no material or use oldMat, leaving every other material in
    /// place; the shadow mode is applied to all renderers, inactive ones included. Using
    /// sharedMaterial avoids creating a material instance per renderer.
    /// </summary>
    protected void ReplaceMeshesMaterial(Material newMat, Material oldMat, bool castShadows = true)
    {
        Renderer[] rendererList = MeshNode.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer renderer in rendererList)
        {
            if (renderer.sharedMaterial == null || renderer.sharedMaterial == oldMat)
            {
                renderer.sharedMaterial = newMat;
            }

            renderer.shadowCastingMode = castShadows
                ? UnityEngine.Rendering.ShadowCastingMode.On
                : UnityEngine.Rendering.ShadowCastingMode.Off;
        }
    }

    public void ApplyRotation()
    {
        // Rotation counts quarter turns, so 3 gives 270 degrees.
        SetRotation(State.Rotation * 90);
    }

    public virtual void SetRotation(float angle)
    {
        if (meshNode != null)
        {
            // Yaw is applied to the mesh node only. The node is then moved to the footprint
            // centre, keeping its height: a 2x3 footprint on 1x1 tiles gives local (1, y, 1.5).
            meshNode.transform.localEulerAngles = new Vector3(0, angle, 0);
            Vector2 size = state.SizeOnGrid;
            Vector2 cellSize = LevelController.Instance.Grid.TileSize;
            meshNode.transform.localPosition = new Vector3(size.x * 0.5f * cellSize.x, meshNode.transform.localPosition.y, size.y * 0.5f * cellSize.y);
        }
    }

    public virtual void ShowPlacementDust()
    {
        // The dust sits 0.5 below the base, and its box covers twice the footprint. Example: a 2x2
        // footprint gets 200 particles at start size 1.5, since the sum 4 is not above 4; a 3x2
        // footprint gets 250 particles at size 2.
        ParticleSystem newParticle =
            Instantiate(NanoParticles.BuildingDropCloud, transform);
        newParticle.transform.position = transform.position + GetBottomPosition() + new Vector3(0, -0.5f, 0);

        ParticleSystem.ShapeModule shapeModule = newParticle.shape;
        shapeModule.box = new Vector3(state.SizeOnGrid.x * 2, 1, state.SizeOnGrid.y * 2);

        var mainModule = newParticle.main;
        mainModule.startSize = state.SizeOnGrid.x + state.SizeOnGrid.y > 4 ? 2f : 1.5f;

        // A one-element array reads and writes only the first burst of the prefab's emission.
        var bursts = new ParticleSystem.Burst[1];
        newParticle.emission.GetBursts(bursts);
        short burstCount = (short) (50f * (state.SizeOnGrid.x + state.SizeOnGrid.y));
        bursts[0].minCount = burstCount;
        bursts[0].maxCount = burstCount;
        newParticle.emission.SetBursts(bursts);

        // The particle object is removed 0.2 seconds before its main duration ends.
        Destroy(newParticle.gameObject, newParticle.main.duration - 0.2f);
    }

    #region Input

    protected virtual void OnEnable()
    {
        // Billboards re-read their offsets every time the object is re-enabled.
        RefreshBillboardOffsets();
    }

    public virtual void OnTap()
    {
    }

    public virtual void OnLongTap()
    {
    }

    public virtual void OnTutorialTap()
    {
        // Tutorial taps default to the ordinary tap handlers.
        OnTap();
    }

    public virtual void OnTutorialLongTap()
    {
        OnLongTap();
    }

    public virtual void OnVisitTap()
    {
    }

    #endregion

    public virtual void Activate(Action activationCallback)
    {
        // The base invokes the callback at once, so it must not be null.
        activationCallback.Invoke();
    }

    #region Collider Management

    protected void CollectColliders()
    {
        if (Colliders == null)
        {
            Colliders = new List<Collider>();
        }
        else
        {
            Colliders.Clear();
        }

        // Includes inactive children and reads the meshNode field, so the node must already exist.
        Collider[] cols = meshNode.GetComponentsInChildren<Collider>(true);
        foreach (var col in cols)
        {
            if (col.gameObject.layer != GameController.Instance.TrafficLayerID)
            {
                Colliders.Add(col);
            }
        }
    }

    protected void ReloadColliders()
    {
        CollectColliders();

        // With no preset colliders, trigger boxes are generated from the mesh bounds so the object
        // can still be hit.
        if (Colliders.Count == 0)
        {
            logger.W("Building " + Profile.ProfileId + " doesn't have preset colliders...");
            AddDefaultColliders();
        }
        // Runs whenever the collider set is rebuilt, so billboards re-read their offsets
        // afterwards.
        RefreshBillboardOffsets();
    }

    protected virtual void AddDefaultColliders()
    {
        if (meshNode != null)
        {
            // A MeshFilter on the node itself yields a single box. Otherwise each direct child
            // with a MeshFilter gets its own box; deeper descendants are not examined. The boxes
            // use the mesh's local bounds, so they line up with the mesh, and they are triggers.
            MeshFilter meshFilter = meshNode.GetComponent<MeshFilter>();
            if (meshFilter != null)
            {
                Bounds ownerBounds = meshFilter.sharedMesh.bounds;
                BoxCollider ownerBoxCollider = meshFilter.gameObject.AddComponent<BoxCollider>();

                ownerBoxCollider.size = ownerBounds.size;
                ownerBoxCollider.center = ownerBounds.center;
                ownerBoxCollider.isTrigger = true;

                Colliders.Add(ownerBoxCollider);
                return;
            }

            foreach (Transform child in meshNode.transform)
            {
                MeshFilter childMeshFilter = child.GetComponent<MeshFilter>();
                if (childMeshFilter != null)
                {
                    Bounds childBounds = childMeshFilter.sharedMesh.bounds;
                    BoxCollider childBoxCollider = childMeshFilter.gameObject.AddComponent<BoxCollider>();

                    childBoxCollider.size = childBounds.size;
                    childBoxCollider.center = childBounds.center;
                    childBoxCollider.isTrigger = true;

                    Colliders.Add(childBoxCollider);
                }
            }
        }
    }

    public void AddCollider(Collider collider)
    {
        // Duplicates are ignored, and offsets are refreshed only when the list actually changes.
        if (Colliders != null && !Colliders.Contains(collider))
        {
            Colliders.Add(collider);
            RefreshBillboardOffsets();
        }
    }

    public void RemoveCollider(Collider collider)
    {
        if (Colliders.Remove(collider))
        {
            RefreshBillboardOffsets();
        }
    }

    #endregion

    protected void RemoveColliders()
    {
        // Destroys every active Collider under this object, including generated boxes. Destroy is
        // deferred, so the components linger until the end of the frame even though the list is
        // emptied at once.
        Collider[] existingColliders = GetComponentsInChildren<Collider>();
        foreach (Collider col in existingColliders)
        {
            Destroy(col);
        }
        Colliders.Clear();
    }

    /// <summary>
    /// Tests only this object's own colliders, not the physics scene, so layer masks play no part.
    /// It keeps the nearest hit whose point is at or above y = 0. Example: hits at distance 9 (y =
    /// -0.3) and 12 (y = 1) return the one at 12. With no hit, bestHit stays default and the method
    /// returns false.
    /// </summary>
    public bool Raycast(Ray ray, out RaycastHit bestHit, float maxDistance = 200.0f)
    {
        bool hitFound = false;
        bestHit = new RaycastHit();
        foreach (var collider in Colliders)
        {
            RaycastHit tempHit;
            if (collider.Raycast(ray, out tempHit, maxDistance))
            {
                if (tempHit.point.y >= 0 &&
                    (!hitFound || tempHit.distance < bestHit.distance))
                {
                    bestHit = tempHit;
                    hitFound = true;
                }
            }
        }

        RaycastHit baseHit;
        if (BaseCollider && BaseCollider.Raycast(ray, out baseHit, maxDistance))
        {
            if (baseHit.point.y >= 0 &&
                (!hitFound || baseHit.distance < bestHit.distance))
            {
                bestHit = baseHit;
                hitFound = true;
            }
        }

        return (hitFound);
    }

    #region PowerManagement

    public void RefreshPower(LevelGrid grid, bool refreshPowerState = true, bool refreshTrafficConnection = true)
    {
        // The base hook is empty, so this does nothing unless a subclass overrides
        // TryRefreshingPower.
        TryRefreshingPower(grid, refreshPowerState, refreshTrafficConnection);
    }

    protected void OnPowerChange(bool newState)
    {
        // Handler for the state's power event: true leads to OnPowerUp, false to OnPowerDown.
        if (newState)
        {
            OnPowerUp();
        }
        else
        {
            OnPowerDown();
        }
    }

    protected virtual void TryRefreshingPower(LevelGrid grid, bool refreshPowerState, bool refreshTrafficConnection)
    {
    }

    protected virtual void OnPowerUp()
    {
    }

    protected virtual void OnPowerDown()
    {
    }

    #endregion

    public void OnDrawGizmos()
    {
    }

    protected bool DisplayMessageIfDisconnected(bool showMessage = true)
    {
        // Returns true when the state is unpowered, optionally showing a road-connection message
        // at the object's base.
        if (State.IsPowered)
        {
            return false;
        }
        else
        {
            if (showMessage)
            {
                FloatingTextBillboard.CreateAsBillboard(
                    "Not connected to a traffic road!",
                    gameObject,
                    GetBottomPosition());
            }
            return true;
        }
    }

    public virtual Vector3 GetBottomPosition()
    {
        // The mesh node's local position with height zeroed; after SetRotation this is the
        // footprint centre.
        Vector3 position = meshNode.transform.localPosition;
        return new Vector3(position.x, 0, position.z);
    }

    public Vector3 GetOffsetGroundPosition()
    {
        // A point along local Z by the larger side of the profile footprint: 2x4 gives (0, 0, 4).
        return new Vector3(0, 0, Mathf.Max(Profile.SizeOnGrid.x, Profile.SizeOnGrid.y));
    }

    public Vector3 GetOffsetEdgePosition(float angle)
    {
        // The angle, in degrees, is added to the mesh node's yaw. The point on an ellipse with the
        // footprint sides as radii is then rotated by the node's rotation. With yaw 0, angle 0 on
        // a 2x3 footprint gives (2, 0, 0).
        angle = (angle + meshNode.transform.localEulerAngles.y) * Mathf.Deg2Rad;
        return meshNode.transform.localRotation * new Vector3(
                   Mathf.Cos(angle) * Profile.SizeOnGrid.x,
                   0,
                   Mathf.Sin(angle) * Profile.SizeOnGrid.y);
    }

    public virtual Vector3 GetTopPosition()
    {
        return GetTopColliderPosition();
    }

    public Vector3 GetTopColliderPosition(bool isWorldPosition = false)
    {
        Bounds bounds = GetColliderBounds();
        // Bounds are in world space: centre x and z, with the top y reduced by the node's local
        // height. Example: centre (11, 2, 21), top 5, node height 0.5 and object at (10, 0, 20)
        // give (1, 4.5, 1) when not in world space.
        Vector3 position = new Vector3(bounds.center.x, bounds.max.y -
                                                        meshNode.transform.localPosition.y, bounds.center.z);
        if (!isWorldPosition)
        {
            position -= gameObject.transform.position;
        }
        return position;
    }

    public Vector3 GetTopRenderPosition(bool isWorldPosition = false)
    {
        Bounds meshBounds = GetRenderBounds();
        Vector3 position = new Vector3(
            meshBounds.center.x,
            meshBounds.max.y - meshNode.transform.localPosition.y ,
            meshBounds.center.z);
        if (!isWorldPosition)
        {
            position -= gameObject.transform.position;
        }
        return position;
    }

    public virtual Bounds GetColliderBounds(bool includeInactive = false)
    {
        // Starts as a zero-size box at the mesh node's world position, so that point is always
        // included, even with no colliders. Inactive or disabled colliders are skipped unless
        // includeInactive is set.
        Bounds bounds = new Bounds(meshNode.transform.position, Vector3.zero);
        foreach (var col in Colliders)
        {
            if (includeInactive || (col.gameObject.activeInHierarchy && col.enabled))
            {
                bounds.Encapsulate(col.bounds);
            }
        }
        return bounds;
    }

    public Bounds GetRenderBounds(bool includeInactive = false)
    {
        //get mesh bounds by taking a union of all child bounds
        Bounds meshBounds = new Bounds(meshNode.transform.position, Vector3.zero);
        // includeInactive also decides whether renderers on inactive children are found.
        MeshRenderer[] renderers = meshNode.GetComponentsInChildren<MeshRenderer>(includeInactive);
        foreach (var r in renderers)
        {
            meshBounds.Encapsulate(r.bounds);
        }
        return meshBounds;
    }

    #region BillboardManagement

    public void AttachBillboard(BillboardBaseMenu billboard)
    {
        // Duplicates are ignored; priorities are recomputed only when a billboard is added.
        if (!Billboards.Contains(billboard))
        {
            Billboards.Add(billboard);
            RefreshBillboardVisibility();
        }
    }

    public void DetachBillboard(BillboardBaseMenu billboard)
    {
        if (Billboards.Contains(billboard))
        {
            Billboards.Remove(billboard);
            RefreshBillboardVisibility();
        }
    }

    public T GetBillboard<T>() where T : BillboardBaseMenu
    {
        for (int i = 0; i < Billboards.Count; i++)
        {
            // Returns the first billboard assignable to T, so subclasses of T also match.
            T billboard = Billboards[i] as T;
            if (billboard != null)
            {
                return billboard;
            }
        }

        return null;
    }

    public BillboardBaseMenu GetBillboard(string typeName)
    {
        // Type.GetType is called case-insensitively and without throwing, and the name must be
        // resolvable by it. Only an exact type matches. If the name resolves to nothing, t is null
        // and no billboard matches.
        Type t = Type.GetType(typeName, false, true);
        for (int i = 0; i < Billboards.Count; i++)
        {
            BillboardBaseMenu billboard = Billboards[i];
            if (billboard != null && billboard.GetType() == t)
            {
                return billboard;
            }
        }
        return null;
    }

    /// <summary>
    /// Among tracked Standard or Tooltip billboards, the one with the smallest ZOffset is
    /// prioritized and the other tracked ones are not; untracked ones and other types are always
    /// prioritized. Example: tracked A (5), B (3) and C (7) leave only B prioritized. On a tie, the
    /// earlier one wins.
    /// </summary>
    public void RefreshBillboardVisibility()
    {
        if (Billboards.Count < 1)
        {
            return;
        }

        if (Billboards.Count == 1 && Billboards[0].IsPrioritized)
        {
            return;
        }

        // The field is non-null here because the Billboards getter above created it. When nothing
        // matches, topmost is null, but then no billboard reaches the ZOffset comparison.
        BillboardBaseMenu topmostBillboard = billboards.Find(
            x => (x.BillboardType == BillboardType.Standard ||
                  x.BillboardType == BillboardType.Tooltip) &&
                 x.IsTracked);
        foreach (var bill in billboards)
        {
            if (bill == topmostBillboard)
            {
                continue;
            }

            if (bill.BillboardType == BillboardType.Standard ||
                bill.BillboardType == BillboardType.Tooltip)
            {
                if (bill.IsTracked)
                {
                    if (topmostBillboard.ZOffset > bill.ZOffset)
                    {
                        topmostBillboard.IsPrioritized = false;
                        topmostBillboard = bill;
                    }
                    else
                    {
                        bill.IsPrioritized = false;
                    }
                }
                else
                {
                    bill.IsPrioritized = true;
                }
            }
            else
            {
                bill.IsPrioritized = true;
            }
        }

        if (topmostBillboard != null)
        {
            topmostBillboard.IsPrioritized = true;
        }
    }

    #endregion

    public virtual void OnDestroy()
    {
        //close attached billboards on destroy
        List<BillboardBaseMenu> attachedBillboards = new List<BillboardBaseMenu>(Billboards);
        for (int i = 0; i < attachedBillboards.Count; i++)
        {
            if (attachedBillboards[i] != null)
            {
                attachedBillboards[i].Close();
            }
        }

        if (state != null)
        {
            state.LevelObjectStateChanged -= RefreshState;
            state.LevelObjectStatePowerChanged -= OnPowerChange;
        }
    }

    #region Coroutines
    /// <summary>
    /// Executes the function after delay in seconds.
    /// </summary>
    /// <param name="function">Function to be called.</param>
    /// <param name="delay">Delay in seconds.</param>
    public void ExecuteAfterSeconds(Action function, float delay)
    {
        // Uses realtime, so it ignores Time.timeScale. Like any coroutine on this behaviour, it
        // stops if the object is disabled or destroyed.
        StartCoroutine(Coroutine_SecondsDelay(function, delay));
    }

    /// <summary>
    /// Executes the function at the end of the frame.
    /// </summary>
    /// <param name="function">Function to be called.</param>
    protected void ExecuteNextFrame(Action function)
    {
        StartCoroutine(Coroutine_NextFrame(function));
    }

    protected IEnumerator Coroutine_NextFrame(Action function)
    {
        // Runs after this frame has rendered, not on the next frame.
        yield return new WaitForEndOfFrame();
        function.Invoke();
    }

    protected IEnumerator Coroutine_SecondsDelay(Action function, float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        function.Invoke();
    }

    #endregion
}
