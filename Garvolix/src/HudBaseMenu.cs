/*
 * Forms the abstract base for the in-game HUD, with Create picking the visit or main variant and
 * recording the game state and the iPhone X compatibility flag. Subclasses supply a world position
 * for each resource type and implement the hide and resource-update behaviour. Initialize runs
 * subclass setup, optionally listens for orientation changes and subscribes to EventManager.
 * OnDestroy undoes these steps in reverse order. ShakeIcon gives subclasses a restartable punch
 * animation for resource icons.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class HudBaseMenu : BaseUIElement, IEventListener
{
    [Header("iPhone X Adjustments")]
    [SerializeField]
    private RectTransform[] rightOffsetItems;
    [SerializeField]
    private RectTransform[] leftOffsetItems;
    private bool isDeviceOrientationSpecificBehaviourRequired;

    public abstract Vector3 CashSink { get; protected set; }
    public abstract Vector3 GemsSink { get; protected set; }
    public abstract Vector3 GoldSink { get; protected set; }
    public abstract Vector3 ResidentsSink { get; protected set; }
    public abstract Vector3 TouristsSink { get; protected set; }
    public abstract Vector3 ExperienceSink { get; protected set; }
    public abstract Vector3 CollectiblesSink { get; protected set; }
    public abstract Vector3 BuildingSink { get; protected set; }

    protected GameState gameState;

    protected bool iPhoneXcompatibility;

    public static HudBaseMenu Create(GameState gs, bool isVisit)
    {
        HudBaseMenu menu;

        if (isVisit)
            menu = HudVisitMenu.Create();
        else
            menu = HudMainMenu.Create();

        menu.gameState = gs;
        // The flag is captured once here, and both Initialize and OnDestroy read it, so the
        // orientation handler is attached and removed under the same condition.
        menu.iPhoneXcompatibility = MenuManager.Instance.IsIphoneXCompatibilityMode;

        return menu;
    }

    public abstract void SetLowerHUDHidden(bool hidden);
    public abstract void SetUpperHUDHidden(bool hidden);

    //make sure the value parameter is optional, by default it contains -1, meaning it uses the current state
    public abstract void UpdateResource (GameResource resource, int toValue = -1);

    protected static T Load<T>() where T : HudBaseMenu
    {
        // The prefab path comes from the type name; for HudMainMenu it is "Menus/HudMainMenu".
        return GameObject.Instantiate(Assets.Load<T>("Menus/" + typeof(T), null));
    }

    public void Initialize()
    {
        OnInitialize();

        if (iPhoneXcompatibility)
        {
            // The handler is attached to a static event, so OnDestroy must detach it, or a
            // destroyed menu would still receive orientation changes.
            DeviceOrientationReporter.OrientationChanged += SpecialSetupForOrientation;
            // The last known orientation is applied at once so the offsets are correct before the
            // first change event arrives.
            SpecialSetupForOrientation(MenuManager.Instance.OrientationReporter.LastRelevantOrientation);
        }

        EventManager.Instance.Subscribe(this);
    }

    protected void OnDestroy()
    {
        EventManager.Instance.Unsubscribe(this);
        if (iPhoneXcompatibility)
        {
            DeviceOrientationReporter.OrientationChanged -= SpecialSetupForOrientation;
        }

        OnUninitialize();
    }

    protected virtual void OnInitialize() { }
    protected virtual void OnUninitialize() { }

    protected void ShakeIcon(Image icon)
    {
        //stop any previous tweens that relate to that icon
        DOTween.Kill(icon);
        icon.transform.localScale = Vector3.one;

        //punch animation
        icon.transform.DOPunchScale(Vector3.one * 0.3f,
            duration: 0.3f, vibrato: 1, elasticity: 1).SetId(icon);
    }

    private void SpecialSetupForOrientation(DeviceOrientation orientation)
    {
        // LandscapeLeft moves the left items to x = 80, LandscapeRight moves the right items to x
        // = -80, and any other orientation puts both groups back at x = 0; y is never changed.
        float leftOffset = orientation == DeviceOrientation.LandscapeLeft ? 80 : 0;
        float rightOffset = orientation == DeviceOrientation.LandscapeRight ? -80 : 0;

        foreach (var item in leftOffsetItems)
        {
            // Null entries in the inspector arrays are skipped instead of throwing.
            if (item == null)
                continue;

            item.anchoredPosition = new Vector2(leftOffset, item.anchoredPosition.y);
        }

        foreach (var item in rightOffsetItems)
        {
            if (item == null)
                continue;

            item.anchoredPosition = new Vector2(rightOffset, item.anchoredPosition.y);
        }
    }

    public virtual List<EventSubscription> GetSubscriptions()
    {
        // By default the HUD subscribes to no events; subclasses override this to add
        // subscriptions.
        return new List<EventSubscription>();
    }

    public virtual void RegisterTrackedBillboard(BillboardBaseMenu billboard) { }
    public virtual void UnregisterTrackedBillboard(BillboardBaseMenu billboard) { }
    public virtual void RegisterTrackedBuilding(BuildingController building, GameObject hudPinPrefab) { }
    public virtual void UnregisterTrackedBuilding(BuildingController building) { }
}
