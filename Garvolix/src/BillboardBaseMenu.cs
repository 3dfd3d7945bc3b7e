/*
 * Keeps a screen-space UI panel pinned over a world object. Each TrackObject call projects the
 * tracked object's position plus Offset through the shared scene camera and writes the result into
 * the panel's anchors and depth. When the panel is registered with the HUD, the same call tests
 * whether its first child pin lies in the UI camera's viewport and raises enter or exit events.
 * Whether the panel shows depends on a per-billboard displayed flag together with the billboard
 * manager's global switch. Closing either clears the animator's Opened flag and waits for the
 * object to be disabled, or destroys the panel at once; destroying removes it from the manager and
 * detaches it from the object's controller.
 */
using UnityEngine;

public abstract class BillboardBaseMenu : BaseUIElement
{
    public delegate void BillboardEnteredViewport(BillboardBaseMenu billboard);

    public delegate void BillboardExitedViewport(BillboardBaseMenu billboard);

    /// <summary>
    /// Shared by every billboard; the first Awake fills it from Camera.main and later ones reuse
    /// it.
    /// </summary>
    protected static Camera Camera;
    private GameObject _trackedObject;
    public BillboardType BillboardType;
    [HideInInspector]
    public RectTransform RectTransform;
    public GameObject HudPinPrefab;
    private RectTransform _pinRectTransform;
    /// <summary>
    /// Result of the previous viewport check, compared with _isInsideViewport so that events fire
    /// only on a change.
    /// </summary>
    private bool _wasInsideViewport;
    private bool _isInsideViewport;
    /// <summary>
    /// Set by the first HUD visibility check and never cleared here, so registering again does not
    /// repeat the initial event.
    /// </summary>
    private bool _firstTimeVisibilityChecked;
    protected bool isRegisteredForHudTracking;
    private bool _isTracked;
    private bool _isDisplayed;
    [HideInInspector]
    public bool IsClosing;
    [HideInInspector]
    public Vector3 Offset;

    public abstract void RefreshOffset();

    public event BillboardEnteredViewport OnBillboardEnteredViewport;
    public event BillboardExitedViewport OnBillboardExitedViewport;

    /// <summary>
    /// Whether the object is being tracked by some other system requiring the panel to be visible.
    /// </summary>
    public bool IsTracked
    {
        get { return _isTracked; }
        set
        {
            _isTracked = value;
            // A building's controller recomputes visibility itself; any other tracked object is
            // marked displayed directly, without a SetVisible call.
            if (_trackedObject != null)
            {
                var lvlController = _trackedObject.GetComponent<LevelObjectController>();
                if (lvlController != null)
                {
                    lvlController.RefreshBillboardVisibility();
                }
                else // non-building tracked
                {
                    _isDisplayed = true;
                }
            }
        }
    }

    public virtual bool IsVisit { get { return false; } }

    /// <summary>
    /// The builder's game state will force the panel visibility.
    /// </summary>
    public bool IsPrioritized
    {
        get { return _isDisplayed; }
        set
        {
            // Only a change re-applies visibility, and the panel is shown only when this flag and
            // the manager's global BillboardsVisible are both true.
            if (_isDisplayed != value)
            {
                _isDisplayed = value;
                SetVisible(_isDisplayed && MenuManager.Instance.BillboardManager.BillboardsVisible);
            }
        }
    }
    
    public virtual int ZOffset { get { return 0; } }

    public void Awake()
    {
        RectTransform = transform as RectTransform;
        // The pin is taken to be the first child; the viewport test reads its corners.
        _pinRectTransform = transform.GetChild(0) as RectTransform;
        if(Camera == null)
        {
            Camera = Camera.main;
        }
    }

    public GameObject TrackedObject
    {
        get { return _trackedObject; }
        set
        {
            // Attaches to the new object's LevelObjectController, if it has one, then detaches
            // from the previous object's, and stores the value last; assigning null only detaches.
            if (value != null)
            {
                var lvlController = value.GetComponent<LevelObjectController>();
                if (lvlController != null)
                {
                    lvlController.AttachBillboard(this);
                }
            }
            if (_trackedObject != null)
            {
                var lvlController = _trackedObject.GetComponent<LevelObjectController>();
                if (lvlController != null)
                {
                    lvlController.DetachBillboard(this);
                }
            }
            _trackedObject = value;
        }
    }

    public virtual bool TrackObject()
    {
        // Returns false and leaves the panel untouched when there is no tracked object, no parent
        // or no camera.
        if (TrackedObject != null && transform.parent != null && Camera != null)
        {
            // The viewport point has x and y from 0 to 1 across the screen and z as the distance
            // from the camera in world units; using it for both anchors pins the rect to that
            // screen point.
            var pos = Camera.WorldToViewportPoint(TrackedObject.transform.position + Offset);
            ((RectTransform) transform).anchorMin = pos;
            ((RectTransform) transform).anchorMax = pos;
            // Depth is the camera distance plus ZOffset hundredths, e.g. a distance of 12 and a
            // ZOffset of 50 give a z of 12.5.
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, pos.z + (((float)ZOffset) / 100));
            
            // Viewport events are raised only while the billboard is registered for HUD tracking.
            if(isRegisteredForHudTracking)
            {
                _isInsideViewport = CheckBillboardVisibilityInViewport();
                if(!_firstTimeVisibilityChecked)
                {
                    if(_isInsideViewport)
                    {
                        OnEnterViewport();
                    }
                    else
                    {
                        OnExitViewport();
                    }
                    
                    _firstTimeVisibilityChecked = true;
                }
                else if(_isInsideViewport && !_wasInsideViewport)
                {
                    OnEnterViewport();
                }
                else if(!_isInsideViewport && _wasInsideViewport)
                {
                    OnExitViewport();
                }
                _wasInsideViewport = _isInsideViewport;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Projects the pin's world corners through the UI camera into viewport space and reports the
    /// pin as outside only when the tested values fall wholly beyond one side of the 0 to 1 range.
    /// </summary>
    private bool CheckBillboardVisibilityInViewport()
    {
        RectTransform pin = _pinRectTransform;
        Vector3[] corners = new Vector3[4];
        pin.GetWorldCorners(corners);
        Vector3[] pinCorners = new Vector3[2];
        // Calculate corners
        pinCorners[0] = GameController.Instance.UICamera.WorldToViewportPoint(corners[1]);
        pinCorners[1] = GameController.Instance.UICamera.WorldToViewportPoint(corners[3]);
        
        Vector3 bottomLeft = pinCorners[0];
        Vector3 topRight = pinCorners[1];

        if (topRight.x < 0 || // if the right side is to the left of the view's left edge
            bottomLeft.x > 1 || // if the left side is to the right of the view's right edge
            topRight.y < 0 || // if the top side is below the view's bottom edge
            bottomLeft.y > 1) // if the bottom side is above the view's top edge
        {
            return false;
        }
        else
        {
            return true;
        }
    
    }

    protected virtual void OnExitViewport()
    {
        if (OnBillboardExitedViewport != null)
        {
            OnBillboardExitedViewport(this);
        }
    }

    protected virtual void OnEnterViewport()
    {
        if (OnBillboardEnteredViewport != null)
        {
            OnBillboardEnteredViewport(this);
        }
    }

    /// <summary>
    /// While this flag is set, TrackObject runs the viewport checks that raise the enter and exit
    /// events.
    /// </summary>
    public void RegisterForHudTracking()
    {
        GameController.Instance.MenuManager.HudMenu.RegisterTrackedBillboard(this);
        isRegisteredForHudTracking = true;
    }

    public void UnregisterForHudTracking()
    {
        GameController.Instance.MenuManager.HudMenu.UnregisterTrackedBillboard(this);
        isRegisteredForHudTracking = false;
    }

    public virtual void Close()
    {
        // If the animator has an Opened parameter, closing only clears it and sets IsClosing, and
        // OnDisable destroys the panel later; otherwise the panel is destroyed now.
        var animator = GetComponent<Animator>();
        if (animator != null && 
            animator.isInitialized && 
            NanoUtils.Utility.ContainsParam(animator, "Opened"))
        {
            animator.SetBool("Opened", false);
            IsClosing = true;
        }
        else
        {
            DestroySelf();
        }
    }

    protected virtual void OnDisable()
    {
        if (IsClosing)
        {
            // it was fading out and now things are inactive
            DestroySelf();
        }
    }

    public override void DestroySelf()
    {
        // Clearing TrackedObject detaches the billboard from the object's LevelObjectController
        // before the base class destroys it.
        MenuManager.Instance.BillboardManager.RemoveBillboardMenu(this);
        TrackedObject = null;
        base.DestroySelf();
    }

    public virtual void SetVisible(bool isVisible)
    {
        // A hidden tooltip is closed rather than deactivated; in every other case the object is
        // active only when visibility is requested and IsPrioritized is true.
        if (!isVisible && BillboardType == BillboardType.Tooltip)
        {
            Invoke("Close", 0.01f);  // The significantly small value is important to avoid bugs that can happen being both, tootip and standard simultaneously
        }
        else
        {
            gameObject.SetActive(isVisible && IsPrioritized);
        }
    }

    /// <summary>
    /// Attempt to consume a tap that would otherwise be received by a building
    /// </summary>
    /// <returns>True if the tap can be stolen</returns>
    public virtual bool TryStealBuildingTap()
    {
        return false;
    }

    protected static T Load<T>() where T : BillboardBaseMenu
    {
        // The prefab path is Menus/ plus the type's name, e.g. Menus/CostBillboard for
        // Load<CostBillboard>().
        return Instantiate(Assets.Load<T>("Menus/" + typeof (T)));
    }
}
