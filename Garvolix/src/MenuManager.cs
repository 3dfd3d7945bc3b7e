/*
 * Owns the main UI canvas layers and a MenuHolder that keeps a stack of shown menus and a queue of
 * waiting ones. ShowMenu pushes, queues or destroys a menu depending on display mode, stack state
 * and movie mode. The static BaseMenu.CloseMenu event routes to MenuClosed, which removes the
 * menu, pulls in the next queued one once the stack empties, and sets HUD visibility from the top
 * menu's HUDState flags. Initialize builds the HUD, billboards and tap handler, and hooks level
 * touches so a lone drag-closable menu closes on tap or drag. Resource icon animations fly toward
 * HUD sink points kept in SpecialLayer space, with a per-resource count of running animations.
 */
using DG.Tweening;
using Garvolix;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuManager : MonoBehaviour
{

  #region Variables
  public RectTransform BillboardLayer;
  public RectTransform HUDLayer;
  public RectTransform MenuLayer;
  public RectTransform SpecialLayer;
  public RectTransform FloatingLayer;
  public CharacterLayer CharacterLayer;

  public GameObject MenuBlockingLayer;
  public GameObject GeneralBlockingLayer;
  public Canvas MainUICanvas;
  public DeviceOrientationReporter OrientationReporter;


  public BillboardManager BillboardManager {
    get;
    private set;
  }
  public HudBaseMenu HudMenu {
    get;
    private set;
  }

  /// <summary>
  /// Peek on the holder; MenuClosed and ToggleMovieMode treat a null result as an empty stack.
  /// </summary>
  public BaseMenu TopMenu {
    get { return menus.Peek(); }
  }

  public bool IsSingleMenuActive {
    get { return menus.StackCount == 1; }
  }

  public bool HasMenusActive {
    get { return menus.StackCount != 0; }
  }

  public enum MenuDisplayMode {
    Instant,
    Queued,
    Single
  }

  /// <summary>
  /// Per-resource count of icon animations that have begun but not ended. IconAnimationBegan adds
  /// one; IconAnimationEnded subtracts one but never goes below zero.
  /// </summary>
  public Dictionary<GameResource, int> ActiveAnimations = new Dictionary<GameResource, int>();

  /// <summary>
  /// Sink points stored in SpecialLayer local space, so trailed icons parented under SpecialLayer
  /// can fly to them directly.
  /// </summary>
  private Dictionary<GameResource, Vector3> resourceIconPositions = new Dictionary<GameResource, Vector3>();
  private readonly MenuHolder menus = new MenuHolder();

  public delegate void MovieModeToggled(bool toggle);
  public event MovieModeToggled OnMovieModeToggled;
  public bool MovieMode {
    get; private set;
  }

  private ILevelTapHandler currentTapHandler;
  #endregion

  [SerializeField]
  private Animator miscAnimator;

  static MenuManager instance = null;
  /// <summary>
  /// Resolves through GameController, not through the static field set in Awake.
  /// </summary>
  public static MenuManager Instance {
    get {
      return GameController.Instance.MenuManager;
    }
  }

  public bool IsIphoneXCompatibilityMode = false;

  /// <summary>
  /// Compatibility mode is forced off here, so the orientation reporter is always disabled by this
  /// method.
  /// </summary>
  public void Init(Camera cam) {
    gameObject.name = "Main UI Canvas";
    MainUICanvas.worldCamera = cam;
    IsIphoneXCompatibilityMode = false;
    CharacterLayer.Init(IsIphoneXCompatibilityMode);
    if (!IsIphoneXCompatibilityMode) {
      OrientationReporter.enabled = false;
    }
  }

  void Awake() {
    if (instance == null) {
      instance = this;
    }
  }

  public void Clean() {
    BaseMenu.CloseMenu -= MenuClosed;
    menus.Reset();
  }

  void OnEnable() {
    BaseMenu.CloseMenu += MenuClosed;
  }

  void OnDisable() {
    BaseMenu.CloseMenu -= MenuClosed;
  }

  /// <summary>
  /// Converts each HUD sink from world space into SpecialLayer space. It reads HudMenu, so it must
  /// run after the HUD exists; InitHUD calls it right after creating one. Clearing first lets Add
  /// run again without duplicate-key errors.
  /// </summary>
  public void LoadIconPositions() {
    resourceIconPositions.Clear();
    resourceIconPositions.Add(GameResource.Cash, SpecialLayer.InverseTransformPoint(HudMenu.CashSink));
    resourceIconPositions.Add(GameResource.Gems, SpecialLayer.InverseTransformPoint(HudMenu.GemsSink));
    resourceIconPositions.Add(GameResource.Gold, SpecialLayer.InverseTransformPoint(HudMenu.GoldSink));
    resourceIconPositions.Add(GameResource.Population, SpecialLayer.InverseTransformPoint(HudMenu.ResidentsSink));
    resourceIconPositions.Add(GameResource.Tourists, SpecialLayer.InverseTransformPoint(HudMenu.TouristsSink));
    resourceIconPositions.Add(GameResource.Experience, SpecialLayer.InverseTransformPoint(HudMenu.ExperienceSink));
    resourceIconPositions.Add(GameResource.EmptyCollectible, SpecialLayer.InverseTransformPoint(HudMenu.CollectiblesSink));
  }

  /// <summary>
  /// Overwrites an existing sink or adds a new one, so callers can redirect any resource's icons.
  /// </summary>
  public void ChangeSinkLocation(GameResource resource, Vector3 sink) {
    if (resourceIconPositions.ContainsKey(resource)) {
      resourceIconPositions[resource] = SpecialLayer.InverseTransformPoint(sink);
    } else {
      resourceIconPositions.Add(resource, SpecialLayer.InverseTransformPoint(sink));
    }
  }

  public void BlockMenuTouches() {
    SetMenuTouches(false);
  }

  public void AllowMenuTouches() {
    SetMenuTouches(true);
  }

  public void SetMenuTouches(bool allowed) {
    MenuBlockingLayer.SetActive(!allowed);
  }

  public void BlockAllTouches() {
    SetAllTouches(false);
  }

  public bool AreTouchesBlocked() {
    return GeneralBlockingLayer.activeSelf;
  }

  public void AllowAllTouches() {
    SetAllTouches(true);
  }

  /// <summary>
  /// The general layer and the menu layer are always set together: blocking all touches also blocks
  /// menus, and allowing all re-allows menus.
  /// </summary>
  public void SetAllTouches(bool allowed) {
    GeneralBlockingLayer.SetActive(!allowed);
    SetMenuTouches(allowed);
  }

  /// <summary>
  /// Counters are seeded with 0 only when the dictionary is empty, so running counts survive a
  /// later Initialize. Reset removes the three touch handlers added here.
  /// </summary>
  public void Initialize(GameState gs, bool isVisit) {
    if (ActiveAnimations.Count == 0) {
      foreach (GameResource item in GameResource.Values) {
        ActiveAnimations.Add(item, 0);
      }
    }
    InitHUD(gs, isVisit);
    InitBillboards(isVisit);
    InitTouchHandler(isVisit);

    LevelTouchController.Instance.LevelTap += FilterLevelTouches;
    LevelTouchController.Instance.LevelDragBegan += FilterLevelTouches;
    LevelTouchController.Instance.LevelLongTap += FilterLongTouch;
  }

  public void Reset() {
    LevelTouchController.Instance.LevelTap -= FilterLevelTouches;
    LevelTouchController.Instance.LevelDragBegan -= FilterLevelTouches;
    LevelTouchController.Instance.LevelLongTap -= FilterLongTouch;

    if (this.BillboardManager != null) {
      this.BillboardManager.Reset();
    }

    menus.Reset();
  }
  void InitBillboards(bool isVisit) {
    if (this.BillboardManager != null) {
      this.BillboardManager.DestroySelf();
    }
    this.BillboardManager = BillboardManager.Create(BillboardLayer, isVisit);
    this.BillboardManager.name = "Billboard Manager" + (isVisit ? "(visit)" : string.Empty);
  }
  void InitHUD(GameState gs, bool isVisit) {
    if (HudMenu != null) {
      HudMenu.DestroySelf();
    }
    HudMenu = HudBaseMenu.Create(gs, isVisit);
    HudMenu.name = "Current HUD";
    HudMenu.transform.SetParent(HUDLayer, false);
    HudMenu.Initialize();
    LoadIconPositions();



  }

  /// <summary>
  /// Remembers the last non-visit handler so that leaving a visit restores it; StandardTapHandler
  /// is used when none was ever recorded.
  /// </summary>
  void InitTouchHandler(bool isVisit) {
    if (!(LevelTouchController.Instance.TapHandler is VisitTapHandler)) {
      currentTapHandler = LevelTouchController.Instance.TapHandler;
    }
    LevelTouchController.Instance.TapHandler = isVisit ? new VisitTapHandler() : currentTapHandler ?? new StandardTapHandler();
  }

  /// <summary>
  /// Instant always pushes; Single and Queued push only onto an empty stack. Otherwise a Queued
  /// menu waits in the queue and a Single menu is destroyed. In movie mode nothing is pushed:
  /// Queued menus wait and others are destroyed.
  /// </summary>
  public void ShowMenu(BaseMenu menu, MenuDisplayMode mode = MenuDisplayMode.Single) {
    if (menu == null) {
      Debug.LogWarning("[MenuController] Attempted to display a menu that was null!");
      return;
    }

    if ((TopMenu != null) && TopMenu.AutoClose) {
      TopMenu.ExitMenu();
    }

    // Any menu of the same type already held is removed before this one is added.
    if (menu.IsUnique) {
      menus.SearchAndDestroy(menu.GetType());
    }

    if (!MovieMode && ((mode == MenuDisplayMode.Instant) || (mode != MenuDisplayMode.Instant && menus.IsStackEmpty))) {
      menus.Push(menu);
      // The pushed menu stays inactive until either the camera focus callback or the end-of-frame
      // coroutine activates it.
      menu.gameObject.SetActive(false);
      menu.name = menu.GetType().ToString();
      BillboardManager.ClearTooltip(); // Don't want a billboard tooltip showing up while a menu is displaying. It will know what to show once the menu is closed
      if (!ApplyTargetingIfPossible(menu)) {
        StartCoroutine(ShowMenuWithFrameDelay(menu));
      }

      SetHUDState();
    } else if (mode == MenuDisplayMode.Queued) {
      menus.Enqueue(menu);
      menu.gameObject.SetActive(false);
    } else {
      menu.DestroySelf();
    }
  }

  /// <summary>
  /// Touches are released before the wait. The later null check matters because the menu can be
  /// destroyed during that frame.
  /// </summary>
  static IEnumerator ShowMenuWithFrameDelay(BaseMenu menu) {
    if (menu.ShouldKillTouches) {
      LevelTouchController.Instance.ReleaseAllLevelTouches();
    }
    yield return new WaitForEndOfFrame();
    if (menu != null) {
      menu.gameObject.SetActive(true);
    }
  }

  /// <summary>
  /// Only a BuildingMenu with a target qualifies. The current pivot distance is saved as
  /// RegisteredZoom, the camera focuses on the building, and the menu is activated in the
  /// completion callback. Returning true makes ShowMenu skip the frame-delay coroutine.
  /// </summary>
  static bool ApplyTargetingIfPossible(BaseMenu candidate) {
    // Right now we only target for BuildingMenu, but that might change in the future
    BuildingMenu asBuildingMenu = candidate as BuildingMenu;
    if (asBuildingMenu != null) {
      BuildingController target = asBuildingMenu.Target;
      if (target != null) {
        CamCinematicController.Instance.RegisteredZoom = LevelTouchController.Instance.CameraController.PivotDistance;
        CamCinematicController.Instance.FocusOnBuilding(target, false, false, 1, () => {
          LevelTouchController.Instance.ReleaseAllLevelTouches();
          asBuildingMenu.gameObject.SetActive(true);
        }, 0.6f);
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// The dequeued menu goes back through ShowMenu as Queued, so if the stack is not empty or movie
  /// mode is on, it returns to the queue instead of showing.
  /// </summary>
  void ShowNextQueued() {
    if (!menus.IsQueueEmpty) {
      ShowMenu(menus.Dequeue(), MenuDisplayMode.Queued);
    }
  }

  /// <summary>
  /// Closes arriving when the stack is already empty, such as after Reset, are ignored. Because
  /// ShowNextQueued pushes synchronously, MenuStackClear fires only when no queued menu took the
  /// closed one's place.
  /// </summary>
  void MenuClosed(BaseMenu menu) {
    if (menus.IsStackEmpty) {
      return;
    }
    menus.RemoveFromStack(menu);

    if (menus.IsStackEmpty) {
      ShowNextQueued();
    }

    if (TopMenu == null) {
      EventManager.Instance.CallEvent(GameEvent.MenuStackClear);
    }

    SetHUDState();
  }

  /// <summary>
  /// Matches a child name under MenuLayer; ShowMenu names pushed menus with their type's full name.
  /// </summary>
  public bool IsMenuOpen(string menuName) {
    return (MenuLayer.Find(menuName) != null);
  }

  public T GetMenu<T>() where T : BaseMenu {
    return MenuLayer.GetComponentInChildren<T>();
  }

  public bool ContainsNonHudMenu() {
    return menus.Contains((menu) => menu.StateOfHUD == HUDState.AlwaysHide);
  }

  /// <summary>
  /// StateOfHUD is a flag set, and each half of the HUD stays visible only if its bit is present. A
  /// top menu with only ShowBottom hides the upper HUD and keeps the lower one.
  /// </summary>
  void SetHUDState() {
    if (HudMenu == null || !HudMenu.gameObject.activeSelf || MovieMode) {
      return;
    }
    if (menus.IsStackEmpty) {
      HudMenu.SetUpperHUDHidden(false);
      HudMenu.SetLowerHUDHidden(false);
    } else {
      HudMenu.SetUpperHUDHidden((menus.Peek().StateOfHUD & HUDState.ShowTop) != HUDState.ShowTop);
      HudMenu.SetLowerHUDHidden((menus.Peek().StateOfHUD & HUDState.ShowBottom) != HUDState.ShowBottom);
    }
  }

  /// <summary>
  /// Turning on hides the HUD, menu layer and billboards and blocks all touches. Turning off
  /// reactivates the menu layer at once when no menu is open, or at the end of the frame when one
  /// is.
  /// </summary>
  public void ToggleMovieMode(bool isOn) {
    MovieMode = isOn;
    miscAnimator.SetBool("MovieMode", isOn);
    SetAllTouches(!isOn);
    BillboardManager.BillboardsVisible = !isOn;
    if (isOn) {
      HudMenu.SetUpperHUDHidden(true);
      HudMenu.SetLowerHUDHidden(true);
      MenuLayer.gameObject.SetActive(false);
    } else {
      if (TopMenu == null) {
        ShowNextQueued();
        MenuLayer.gameObject.SetActive(true);
      } else {
        ExecuteNextFrame(() => {
          MenuLayer.gameObject.SetActive(true);
        });
      }

      SetHUDState();
    }
    if (OnMovieModeToggled != null) {
      OnMovieModeToggled(isOn);
    }
  }

  public void ExecuteNextFrame(Action function) {
    StartCoroutine(Coroutine_NextFrame(function));
  }

  static IEnumerator Coroutine_NextFrame(Action function) {
    yield return new WaitForEndOfFrame();
    function();
  }

  /// <summary>
  /// MenuClosed is called for every top menu, so the stack shrinks on each pass. When the last one
  /// goes, a queued menu may be pushed and is then exited in turn, so the loop also drains the
  /// queue.
  /// </summary>
  public void ClearMenus() {
    while (!menus.IsStackEmpty) {
      BaseMenu top = menus.Peek();
      top.ExitMenu();
      MenuClosed(top);
    }
  }

  /// <summary>
  /// With exactly one menu open and that menu closes on drag, the level tap or drag is consumed,
  /// RegisteredZoom is reset to 0, and the menu exits.
  /// </summary>
  protected void FilterLevelTouches(UnityEngine.EventSystems.PointerEventData data) {
    if (menus.StackCount == 1 && menus.Peek().ClosesOnDrag) {
      data.Use();
      if (TopMenu != null) {
        CamCinematicController.Instance.RegisteredZoom = 0;
        TopMenu.ExitMenu();
      }
    }
  }

  /// <summary>
  /// Returns false in the same single drag-closable menu case and true otherwise.
  /// </summary>
  protected bool FilterLongTouch() {
    if (menus.StackCount == 1 && menus.Peek().ClosesOnDrag) {
      return false;
    }
    return true;
  }

  #region Animations
  /// <summary>
  /// The AnimationData arrays are parallel and indexed alongside Resources. addAnimation is false
  /// when the delayed overload has already counted these resources.
  /// </summary>
  public void PlayIconAnimation(AnimationData data, bool addAnimation = true) {
    for (int i = 0; i < data.Resources.Length; i++) {
      TrailedIcon icon = Instantiate(data.Resources[i].Trail, SpecialLayer);
      icon.Init(data.Resources[i], data.NewValues[i], data.ByValues[i], data.Delays[i], data.StartingPositions[i], data.EndPositions[i]);
      icon.BeginAnimation();
      if (addAnimation) {
        IconAnimationBegan(data.Resources[i]);
      }
    }
  }

  /// <summary>
  /// getData is called twice: once now to count the resources, so ActiveAnimations covers the
  /// delay, and again after the delay for fresh values.
  /// </summary>
  public void PlayIconAnimation(Func<AnimationData> getData, float delay) {
    if (getData != null) {
      AnimationData data = getData();
      for (int i = 0; i < data.Resources.Length; i++) {
        IconAnimationBegan(data.Resources[i]);
      }
      StartCoroutine(PlayIconAnimationDelayed(getData, delay));
    }
  }

  protected IEnumerator PlayIconAnimationDelayed(Func<AnimationData> getData, float delay) {
    yield return new WaitForSeconds(delay);
    AnimationData data = getData();
    PlayIconAnimation(data, false);
  }

  /// <summary>
  /// Looks in the stored sinks first. A building resource goes to its construction-panel category
  /// sink in the main HUD, or to BuildingSink in other HUDs, converted into SpecialLayer space.
  /// Anything else falls back to the EmptyCollectible sink.
  /// </summary>
  public Vector3 PositionOfResource(GameResource res) {
    Vector3 sinkPos;
    if (resourceIconPositions.ContainsKey(res)) {
      sinkPos = resourceIconPositions[res];
    } else if (res.IsBuilding) {
      HudMainMenu hudMainMenu = HudMenu as HudMainMenu;
      sinkPos = hudMainMenu != null ? hudMainMenu.ConstructionPanel.GetSink(ConstructionMenuCategoryUtil.ToMenuCategory(GameProfile.Instance.GetProfile<BuildingProfile>(res.ID).Type)) : HudMenu.BuildingSink;
      sinkPos = SpecialLayer.InverseTransformPoint(sinkPos);
    } else {
      sinkPos = resourceIconPositions[GameResource.EmptyCollectible];
    }
    return sinkPos;
  }

  public void IconAnimationBegan(GameResource res) {
    if (ActiveAnimations.ContainsKey(res)) {
      ActiveAnimations[res]++;
    } else {
      ActiveAnimations.Add(res, 1);
    }
  }

  /// <summary>
  /// Each finished icon also gives a queued menu a chance to show while no menu is open.
  /// </summary>
  public void IconAnimationEnded(GameResource res) {
    if (ActiveAnimations[res] > 0) {
      ActiveAnimations[res]--;
    }
    if (menus.IsStackEmpty) {
      ShowNextQueued();
    }
  }
  #endregion
}
