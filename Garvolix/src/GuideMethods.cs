/*
 * Runs the individual steps of a scripted in-game tutorial: each private method that returns bool
 * and takes a caller and a parameter set is looked up by name through reflection in LoadMethods
 * and handed out as a GuideMethod delegate. A step returns true when it is finished at once, and
 * returns false when it has arranged for caller.ActionCompleted to be called later from an event
 * subscription, camera callback, coroutine, scheduler condition or button click. The steps share
 * one singleton's state: the current arrow, building billboard, shadow mask, pointer billboard and
 * a table of pending event subscriptions keyed by each call's UniqueGuideCallID.
 * HandleUniversalParameters at the start of most steps unlinks the mask and can tear down these
 * visuals, while CleanUp(int) also drops the call's subscription.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NanoUtils;
using Garvolix;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the tutorial step implementations together with the on-screen guide objects they create,
/// so one step can add an arrow, mask or pointer and a later step can remove it.
/// </summary>
public class GuideMethods
{
    #region FIELDS

    /// <summary>
    /// Backing field for the lazily created singleton returned by Instance.
    /// </summary>
    private static GuideMethods gm;
    /// <summary>
    /// Arrow template loaded in LoadMethods; ShowArrowWithParameters instantiates it, so
    /// LoadMethods has to run before any arrow-showing step.
    /// </summary>
    private TutorialArrow guideArrowPrefab;
    /// <summary>
    /// The single arrow currently shown; ShowArrowWithParameters clears it before creating a new
    /// one, so there is at most one arrow tracked here at a time.
    /// </summary>
    private TutorialArrow guideArrow;
    /// <summary>
    /// The building billboard made by ShowArrowOnBuilding, kept so CleanUpArrows and the next
    /// ShowArrowOnBuilding call can close it.
    /// </summary>
    private GuideBillboard guideBillboard;
    /// <summary>
    /// One shared darkening mask, created on first use by ActivateShadowMask and relinked to new
    /// targets afterwards rather than recreated.
    /// </summary>
    private ShadowMask shadowMask;
    
    /// <summary>
    /// Pending event subscriptions keyed by a guide call's UniqueGuideCallID; AddSubscription
    /// replaces any entry with the same key and CleanUpSubscriptions removes it again.
    /// </summary>
    private readonly Dictionary<int, EventSubscription> subscriptions = new Dictionary<int, EventSubscription>();
    /// <summary>
    /// Name-to-delegate table that LoadMethods rebuilds and returns; the keys are the method names,
    /// so renaming a step method changes the name tutorial data must use.
    /// </summary>
    private readonly Dictionary<string, GuideMethod> methodDictionary = new Dictionary<string, GuideMethod>();
    /// <summary>
    /// Pointer billboard set by ActivateRoadAreaPointer and ActivateLongTapPointer, closed by
    /// CleanUp or by the cleanUp flag in HandleUniversalParameters.
    /// </summary>
    private AbstractTutorialBillboard pointerBillboard;
    /// <summary>
    /// Destroyed and cleared by CleanUp and HandleUniversalParameters when set.
    /// </summary>
    private RectTransform longTap;

    #endregion

    #region PROPERTIES

    /// <summary>
    /// Creates the instance on first access with ?? and returns the same object afterwards.
    /// </summary>
    public static GuideMethods Instance
    {
        get { return gm ?? (gm = new GuideMethods()); }
    }

    #endregion

    #region METHODS

    /// <summary>
    /// Builds the step table by reflecting over this class's non-public instance methods and
    /// binding each one to this instance, then loads the arrow prefab. Any private method with a
    /// bool return and exactly two parameters is picked up, so such a helper added later would
    /// become a step too. Dictionary.Add throws on a duplicate key, which would happen if two
    /// qualifying methods shared a name.
    /// </summary>
    public Dictionary<string, GuideMethod> LoadMethods()
    {
        MethodInfo[] methods = typeof(GuideMethods).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance);
        
        // Clearing first lets LoadMethods run more than once without Add failing on names already
        // present.
        methodDictionary.Clear();
        foreach (MethodInfo m in methods)
        {
            // Filters on return type and parameter count only; CreateDelegate then looks the
            // method up by name for the GuideMethod signature, so a qualifying method with other
            // parameter types would fail to bind.
            if (m.ReturnType == typeof(bool) && m.GetParameters().Length == 2)
            {
                methodDictionary.Add(m.Name, (GuideMethod)Delegate.CreateDelegate(typeof(GuideMethod), this, m.Name));
            }
        }

        // The prefab is loaded here rather than in the constructor, so arrows only work after this
        // call.
        guideArrowPrefab = Assets.Load<TutorialArrow>("Prefabs/Tutorial Arrow");
        if (guideArrowPrefab != null)
        {
            // Renaming the loaded asset keeps a stable name on the prefab object.
            guideArrowPrefab.name = "Tutorial Arrow";
        }
        return methodDictionary;
    }

    /// <summary>
    /// Registers a one-off listener and records it under the guide call's id. CleanUpSubscriptions
    /// runs before Add because Dictionary.Add throws when the key already exists; a second
    /// subscription for the same call therefore unsubscribes and replaces the first.
    /// </summary>
    private void AddSubscription(GameEvent gameEvent, Action<EventData> action, int uniqueId)
    {
        EventSubscription subscription = EventSubscription.Create(gameEvent, action);
        EventManager.Instance.Subscribe(subscription, oneOff: true);
        CleanUpSubscriptions(uniqueId);
        subscriptions.Add(uniqueId, subscription);
    }

    /// <summary>
    /// Full teardown for one guide call: its event subscription, the arrow and building billboard,
    /// the shadow mask, the pointer billboard and the long-tap object. Fields are nulled after
    /// closing so the next step starts fresh and a second call does nothing more.
    /// </summary>
    public void CleanUp(int uniqueId)
    {
        CleanUpSubscriptions(uniqueId);
        CleanUpArrows();
        if (shadowMask != null)
        {
            shadowMask.Annihilate();
            shadowMask = null;
        }

        if (pointerBillboard != null)
        {
            pointerBillboard.Close();
            pointerBillboard = null;
        }

        if (longTap != null)
        {
            UnityEngine.Object.Destroy(longTap.gameObject);
            longTap = null;
        }
    }

    /// <summary>
    /// Unsubscribes from the EventManager before removing the entry, so the listener stops firing;
    /// an id with no entry is ignored.
    /// </summary>
    private void CleanUpSubscriptions(int uniqueId)
    {
        if (subscriptions.ContainsKey(uniqueId))
        {
            EventManager.Instance.Unsubscribe(subscriptions[uniqueId]);
            subscriptions.Remove(uniqueId);
        }
    }

    /// <summary>
    /// Each object decides through CloseIfShouldntStayOnScreen whether it really closes, but the
    /// reference is dropped either way, so this class stops tracking it from here on.
    /// </summary>
    private void CleanUpArrows()
    {
        if (guideArrow != null)
        {
            guideArrow.CloseIfShouldntStayOnScreen();
            guideArrow = null;
        }

        if (guideBillboard != null)
        {
            guideBillboard.CloseIfShouldntStayOnScreen();
            guideBillboard = null;
        }
    }

    #region Primitive Methods    
    /// <summary>
    /// Points the arrow at a scene object found by its hierarchy path, optionally darkening around
    /// it. A missing object only logs a warning and the step still returns true, so the tutorial
    /// carries on without the arrow.
    /// </summary>
    private bool ShowArrow(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);
        // The {gameVersion} token is replaced by Application.version, so one tutorial path can
        // reach objects whose names contain the build version.
        string path = parameters.Get("path", string.Empty).Replace("{gameVersion}", Application.version);
        GameObject gameObject = GameObject.Find(path);
        if (gameObject != null)
        {
            ShowArrowWithParameters(gameObject.transform, parameters);
            // The mask only attaches when the found transform is a RectTransform; see
            // ActivateShadowMask.
            if (parameters.Get("withMask", false))
            {
                ActivateShadowMask(gameObject.transform, parameters);
            }
        }
        else
        {
            Debug.LogWarningFormat("Could not find object at path: {0}", path);
        }
        return true;
    }

    /// <summary>
    /// Shows a guide billboard over a level object located by FindLevelObject, and can make it
    /// close itself on a named game event. No matching object means no billboard, and the step
    /// still finishes at once.
    /// </summary>
    private bool ShowArrowOnBuilding(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);

        LevelObjectController buildingController = FindLevelObject(parameters);
        if (buildingController != null)
        {
            // Closes the previous building billboard first so only one is on screen and tracked.
            if (guideBillboard != null) guideBillboard.Close();
            guideBillboard = GuideBillboard.Create(buildingController, parameters);
            MenuManager.Instance.BillboardManager.AddBillboardMenu(guideBillboard);
            // closeOnEvent is a nested parameter set whose "event" entry names a GameEvent; a name
            // that doesn't parse gives GameEvent.None and no subscription is made.
            if (parameters.ContainsKey("closeOnEvent"))
            {
                GuideParameters closeOnEvent = parameters.Get<GuideParameters>("closeOnEvent", null);
                if (closeOnEvent != null)
                {
                    GameEvent gameEvent = Utility.EnumFromString(closeOnEvent.Get("event", string.Empty), GameEvent.None);
                    if (gameEvent != GameEvent.None)
                    {
                        guideBillboard.SubscribeTo(gameEvent, closeOnEvent);
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Points the arrow at one of a building's billboards chosen by the "billboardType" string, and
    /// only when the building has at least one billboard.
    /// </summary>
    private bool ShowArrowOnBillboard(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);

        LevelObjectController buildingController = FindLevelObject(parameters);
        if (buildingController != null)
        {
            // The cast assumes FindLevelObject returned a BuildingController for these parameters.
            BuildingController bc = (BuildingController)buildingController;
            if (bc.BillboardsCopy.Count > 0)
            {
                var billboard = bc.GetBillboard(parameters.Get<string>("billboardType"));
                ShowArrowWithParameters(billboard.transform, parameters);
            }
        }
        return true;
    }

    /// <summary>
    /// Points the arrow at a residential building's moodlet billboard when its state currently has
    /// a moodlet.
    /// </summary>
    private bool ShowArrowOnMoodlet(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);

        LevelObjectController buildingController = FindLevelObject(parameters);
        if (buildingController != null)
        {
            ResidentialBuildingController rc = (ResidentialBuildingController)buildingController;
            if (rc.State.Moodlet != null)
            {
                ShowArrowWithParameters(rc.GetBillboard<MoodletBillboard>().transform, parameters);
            }
            
        }
        return true;
    }

    /// <summary>
    /// Removes the arrow and building billboard without touching the mask or subscriptions, and
    /// skips HandleUniversalParameters.
    /// </summary>
    private bool HideArrow(GuidePrimitive caller, GuideParameters parameters)
    {
        CleanUpArrows();
        return true;
    }
    
    /// <summary>
    /// Opens a menu named in "name" and waits until a MenuOpened event reports that name.
    /// "PlayMenu" is handled directly through the HUD; any other name must resolve with
    /// Type.GetType and expose a public static creation method, by default "Create". The name
    /// doubles as the key for IsMenuOpen and the value compared with the event's "name", so all
    /// three must agree. Every failure, and an already open menu, returns true so the guide moves
    /// on.
    /// </summary>
    private bool OpenMenu(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);

        string menuName = parameters.Get("name", string.Empty);
        if (!string.IsNullOrEmpty(menuName))
        {
            // The play menu is toggled on the HUD rather than created, so this branch completes at
            // once without waiting for an event.
            if (menuName == "PlayMenu")
            {
                HudMainMenu menu = MenuManager.Instance.HudMenu as HudMainMenu;
                if (menu != null)
                {
                    menu.SetPlayerMenuOpened(true);
                    return true;
                }
            }
            else
            {
                Type menuType = Type.GetType(menuName);
                if (menuType != null)
                {
                    if (!MenuManager.Instance.IsMenuOpen(menuName))
                    {
                        String funcName = parameters.Get("createMethod", "Create");
                        var createMethod = menuType.GetMethod(funcName, BindingFlags.Public | BindingFlags.Static);
                        if(createMethod != null)
                        {
                            // Invoke with null arguments requires a parameterless method; one with
                            // parameters makes Invoke throw.
                            var result = createMethod.Invoke(null, null);
                            var menu = result as BaseMenu;
                            if (menu != null)
                            {
                                // The "mode" string defaults to Queued; a string that doesn't
                                // parse falls back to Single rather than Queued.
                                MenuManager.Instance.ShowMenu(menu,
                                    Utility.EnumFromString(parameters.Get("mode", MenuManager.MenuDisplayMode.Queued.ToString()),
                                        MenuManager.MenuDisplayMode.Single));
                                // Completion is tied to this call's id, so a later step that
                                // reuses the id or calls CleanUp drops this listener.
                                AddSubscription(GameEvent.MenuOpened, (data) =>
                                {
                                    if (data.Get<string>("name") == menuName)
                                    {
                                        caller.ActionCompleted(caller);
                                    }
                                }, parameters.UniqueGuideCallID);
                                return false;
                            }
                        }
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Sends residential buildings to OpenUpgradeMenu and business buildings to OpenContractsMenu;
    /// any other type or no building finishes at once. Neither path calls HandleUniversalParameters
    /// before its work.
    /// </summary>
    private bool OpenBuildingMenu(GuidePrimitive caller, GuideParameters parameters)
    {
        BuildingController buildingController = FindLevelObject(parameters) as BuildingController;
        if (buildingController == null)
        {
            return true;
        }

        switch (buildingController.Profile.Type)
        {
            case LevelObjectProfile.ObjectType.Residential:
                return OpenUpgradeMenu(caller, parameters);
            case LevelObjectProfile.ObjectType.Business:
                return OpenContractsMenu(caller, parameters);
            default:
                return true;
        }
    }

    /// <summary>
    /// Opens the contracts menu matching a ready business building and waits for it to report open.
    /// A building still under construction or unpowered instead gets a camera move, after which its
    /// under-construction billboard is tapped or, without one, a guide billboard is shown; that
    /// path returns true and doesn't wait for the camera.
    /// </summary>
    private bool OpenContractsMenu(GuidePrimitive caller, GuideParameters parameters)
    {
        BuildingController businessBuildingController = FindLevelObject(parameters) as BuildingController;
        if (businessBuildingController == null)
        {
            return true;
        }

        if (businessBuildingController.State.Construction == null && businessBuildingController.State.IsPowered)
        {
            BusinessType businessType = businessBuildingController.Profile.BusinessType;
            Type menuType = businessType.GetMenuType();
            // An already open menu of this type counts as done; the check uses the menu type's
            // full name, the same string compared later with the event's "name".
            if (MenuManager.Instance.IsMenuOpen(menuType.ToString()))
            {
                return true;
            }
            switch (businessType)
            {
                case BusinessType.Business:
                    BusinessBuildingController businessController = businessBuildingController as BusinessBuildingController;
                    MenuManager.Instance.ShowMenu(BusinessContractsMenu.Create(businessController), MenuManager.MenuDisplayMode.Instant);
                    break;
                case BusinessType.Factory:
                    FactoryBuildingController factoryController = businessBuildingController as FactoryBuildingController;
                    MenuManager.Instance.ShowMenu(FactoryContractsMenu.Create(factoryController), MenuManager.MenuDisplayMode.Instant);
                    break;
                case BusinessType.MaterialShop:
                    MaterialShopBuildingController warehouseController = businessBuildingController as MaterialShopBuildingController;
                    MenuManager.Instance.ShowMenu(WarehouseContractsMenu.Create(warehouseController), MenuManager.MenuDisplayMode.Instant);
                    break;
                default:
                    // A business type with no menu here throws rather than opening nothing.
                    throw new ArgumentOutOfRangeException();
            }

            AddSubscription(GameEvent.MenuOpened, (data) =>
            {
                if (data.Get<string>("name") == menuType.ToString())
                {
                    caller.ActionCompleted(caller);
                }
            }, parameters.UniqueGuideCallID);
            return false;
        }

        UnderConstructionBillboard ucb = businessBuildingController.GetBillboard<UnderConstructionBillboard>();
        // The callback runs after the camera focus, so ucb is read before the move and used
        // afterwards.
        CamCinematicController.Instance.FocusOnBuilding(businessBuildingController, false, false, 1,
            () =>
            {
                if (ucb != null)
                {
                    ucb.OnDuringConstructionClicked();
                }
                else
                {
                    ShowArrowOnBuilding(caller, parameters);
                }
            },0.6f);
        return true;
    }

    /// <summary>
    /// Opens the upgrade or contracts menu for the found building and waits for MenuOpened.
    /// Business buildings share OpenContractsMenu's construction and power check but always open
    /// BusinessContractsMenu. Residential buildings under construction or unpowered get a camera
    /// move and a tap on their construction billboard; ones missing from the level's upgradeable
    /// list only get a floating message. These fallbacks return true; only a menu actually shown
    /// makes the step wait.
    /// </summary>
    private bool OpenUpgradeMenu(GuidePrimitive caller, GuideParameters parameters)
    {
        LevelObjectController building = FindLevelObject(parameters);
        if (building == null)
        {
            return true;
        }

        var businessBuildingController = building as BusinessBuildingController;
        if (businessBuildingController != null)
        {
            if (businessBuildingController.State.Construction == null && businessBuildingController.State.IsPowered)
            {
                MenuManager.Instance.ShowMenu(BusinessContractsMenu.Create(businessBuildingController), MenuManager.MenuDisplayMode.Instant);
                AddSubscription(GameEvent.MenuOpened, (data) =>
                {
                    if (data.Get<string>("name") == typeof(BusinessContractsMenu).ToString())
                    {
                        caller.ActionCompleted(caller);
                    }
                }, parameters.UniqueGuideCallID);
                return false;
            }

            UnderConstructionBillboard ucb = businessBuildingController.GetBillboard<UnderConstructionBillboard>();
            CamCinematicController.Instance.FocusOnBuilding(businessBuildingController, false, false, 1,
                () =>
                {
                    if (ucb != null)
                    {
                        ucb.OnDuringConstructionClicked();
                    }
                    else
                    {
                        ShowArrowOnBuilding(caller, parameters);
                    }
                }, 0.6f);
            return true;
        }

        var resBuildingController = building as ResidentialBuildingController;
        if (resBuildingController != null)
        {
            // The under-construction path reads the billboard inside the camera callback, after
            // the move has finished.
            if (resBuildingController.State.Construction != null || !building.State.IsPowered)
            {
                CamCinematicController.Instance.MoveTo(LevelController.Instance.Grid.GetCentralPosition(building.State.PositionOnGrid, building.State.SizeOnGrid), 0.5f,
                    () =>
                    {
                    
                        var ucb = building.GetBillboard<UnderConstructionBillboard>();
                        if (ucb != null)
                        {
                            ucb.OnDuringConstructionClicked();
                        }
                    });
                return true;
            }
			                else if (!GameState.Instance.LevelState.ListOfUpgradeableBuildings.Contains(building.State.ObjectId))
			                {
			                    // The message is parented to the MenuManager transform and the
			                    // step finishes at once.
			                    FloatingTextBillboard.CreateAsChild(
			                        "No upgradeable buildings available.",
			                        MenuManager.Instance.transform);
			                    return true;
			                }

            // Reached only for a powered, finished residential building listed as upgradeable.
            MenuManager.Instance.ShowMenu(ResidentialUpgradeMenu.Create(resBuildingController), MenuManager.MenuDisplayMode.Instant);
            AddSubscription(GameEvent.MenuOpened, (data) =>
            {
                if (data.Get<string>("name") == typeof(ResidentialUpgradeMenu).ToString())
                {
                    caller.ActionCompleted(caller);
                }
            }, parameters.UniqueGuideCallID);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Opens the construction menu at a building, subcategory or category, with the later choices
    /// overriding or filling in for the earlier ones. "building" is applied first; a valid
    /// "menuSubcategory" replaces it; "menuCategory" and then "objectType" are used only while no
    /// menu exists yet. For example building 5 plus menuSubcategory set gives a menu on that
    /// subcategory. With none of them usable no menu opens; the step returns true either way.
    /// </summary>
    private bool OpenConstructionMenu(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);
        ConstructionMenu constructionMenu = null;
        int buildingProfileId = parameters.GetInt("building", 0);
        if (buildingProfileId > 0)
        {
            var buildingProfile = GameProfile.Instance.GetProfile<BuildingProfile>(buildingProfileId);
            constructionMenu = ConstructionMenu.CreateOnBuilding(buildingProfile);
        }

        string menuSubcategoryString = parameters.Get<string>("menuSubcategory", string.Empty);
        if (!string.IsNullOrEmpty(menuSubcategoryString))
        {
            ConstructionMenuSubcategory menuSubcategory = Utility.EnumFromString(menuSubcategoryString, ConstructionMenuSubcategory.None);
            if (menuSubcategory != ConstructionMenuSubcategory.None)
            {
                constructionMenu = ConstructionMenu.CreateOnSubcategory(menuSubcategory);
            }
        }

        if (constructionMenu == null)
        {
            string menuCategoryString = parameters.Get<string>("menuCategory", string.Empty);
            if (!string.IsNullOrEmpty(menuCategoryString))
            {
                ConstructionMenuCategory menuCategory = Utility.EnumFromString(menuCategoryString, ConstructionMenuCategory.None);
                if (menuCategory != ConstructionMenuCategory.None)
                {
                    constructionMenu = ConstructionMenu.CreateOnCategory(menuCategory);
                }
            }  
        }

        if (constructionMenu == null)
        {
            string objectTypeString = parameters.Get<string>("objectType", string.Empty);
            if (!string.IsNullOrEmpty(objectTypeString))
            {
                // An objectType string that doesn't parse becomes Residential, and the subcategory
                // mapped from it is used if it isn't None.
                ConstructionMenuSubcategory menuSubcategory = ConstructionMenuCategoryUtil.ToMenuSubCategory(Utility.EnumFromString(objectTypeString, LevelObjectProfile.ObjectType.Residential));
                if (menuSubcategory != ConstructionMenuSubcategory.None)
                {
                    constructionMenu = ConstructionMenu.CreateOnSubcategory(menuSubcategory);
                }
            }
        }

        if (constructionMenu != null)
        {
            // The arrow and mask are installed as per-cell callbacks, so they appear when the menu
            // shows the relevant cell rather than now.
            if (parameters.Get("withArrow", false))
            {
                constructionMenu.Properties.ShowArrow = cell => ShowArrowWithParameters(cell.transform, parameters);
            }

            if (parameters.Get("withMask", false))
            {
                constructionMenu.Properties.ShowShadow = cell => ActivateShadowMask(cell.transform, parameters);
            }
            constructionMenu.Properties.BlockMenu = parameters.Get("blockMenu", false);
            MenuManager.Instance.ShowMenu(constructionMenu, MenuManager.MenuDisplayMode.Instant);
        }
        return true;
    }

    /// <summary>
    /// Shows the residential line popup for a building profile; profileId 0, also the default,
    /// means no popup.
    /// </summary>
    private bool OpenResidentialLinePopup(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);

        int profileId = parameters.GetInt("profileId", 0);
        if (profileId == 0)
        {
            return true;
        }
        MenuManager.Instance.ShowMenu(ResidentialLinePopup.Create(GameProfile.Instance.GetProfile<BuildingProfile>(profileId)), MenuManager.MenuDisplayMode.Single);
        return true;
    }
    
    /// <summary>
    /// Clears the whole menu stack through MenuManager and finishes at once.
    /// </summary>
    private bool CloseOpenMenus(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);

        MenuManager.Instance.ClearMenus();
        return true;
    }

    /// <summary>
    /// Exits the top menu when no name is given or when the top menu's object name equals "name";
    /// any other top menu is left open.
    /// </summary>
    private bool CloseTopMenu(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);
        string menuName = parameters.Get("name", string.Empty);
        if (MenuManager.Instance.TopMenu != null)
        {
            if (string.IsNullOrEmpty(menuName) || MenuManager.Instance.TopMenu.name == menuName)
            {
                MenuManager.Instance.TopMenu.ExitMenu();
            }
        }
        return true;
    }

    /// <summary>
    /// Calls the daily reward manager's Update once from the guide.
    /// </summary>
    private bool RefreshDailyRewards(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);
        DailyRewardManager.Instance.Update();
        return true;
    }
    
    /// <summary>
    /// When the advisor menu is on top and city events are active, selects the advisor category of
    /// whichever event the dictionary enumerates first. The event's profile supplies the Assigner
    /// that Parameters maps to a category.
    /// </summary>
    private bool ShowIssueInAdvisorMenu(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);

        var topMenu = MenuManager.Instance.TopMenu;
        if (topMenu is AdvisorMenu)
        {
            Dictionary<int, CityEventData> events = GameState.Instance.CityState.CityEvents.ActiveEvents;
            if (events.Count > 0)
            {
                CityEventData firstEvent = events.First().Value;
                ((AdvisorMenu)topMenu).SelectCategory(Parameters.Instance.GetCategoryForAdvisor(GameProfile.Instance.GetProfile<CityEventProfile>(firstEvent.ProfileId).Assigner));
            }
        }
        return true;
    }

    /// <summary>
    /// Sentinel meaning "no position given": Get returns it when "position" is absent, and MoveTo
    /// compares against it to choose between a fixed position and a level object.
    /// </summary>
    private readonly Vector2 TempVector = new Vector2(float.MinValue, float.MinValue);

    /// <summary>
    /// Moves the camera to a grid position or to a level object, taking "duration" seconds with 0.5
    /// as the default. With waitForAnimationEnd the step returns false and completes from the
    /// camera callback; otherwise it returns true at once.
    /// </summary>
    private bool MoveTo(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);

        Vector2 position = parameters.Get("position", TempVector);
        CamCinematicController cam = CamCinematicController.Instance;
        LevelGrid grid = LevelController.Instance.Grid;

        bool waitForAnimationEnd = parameters.Get("waitForAnimationEnd", false);
        float duration = parameters.GetFloat("duration", 0.5f);
        Action onCompleteAction = null;
        if (waitForAnimationEnd)
        {
            onCompleteAction = () => caller.ActionCompleted(caller);
        }
        if (position != TempVector)
        {
            // The position is in grid coordinates; Grid.GetPosition turns it into the camera
            // target.
            cam.MoveTo(LevelController.Instance.Grid.GetPosition(position), duration, onCompleteAction);
            return !waitForAnimationEnd;
        }

        LevelObjectController levelObject = FindLevelObject(parameters);
        if (levelObject != null)
        {
            // "face" uses FocusOnBuilding, which takes only buildings; without it the camera goes
            // to the centre of the object's grid footprint.
            if (parameters.Get("face", false))
            {
                BuildingController buildingController = levelObject as BuildingController;
                if (buildingController != null)
                {
                    cam.FocusOnBuilding(buildingController, true, false, duration, onCompleteAction, 0.6f);
                }
            }
            else
            {
                cam.MoveTo(grid.GetCentralPosition(levelObject.State.PositionOnGrid, levelObject.State.SizeOnGrid), duration, onCompleteAction);
            }
        }
        // No object found means nothing moved, so the step completes at once even when asked to
        // wait.
        return levelObject == null || !waitForAnimationEnd;
    }

    /// <summary>
    /// Waits until MenuManager leaves movie mode; if movie mode is already off the step finishes at
    /// once.
    /// </summary>
    private bool WaitForMovieMode(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);

        bool movieModeOn = MenuManager.Instance.MovieMode;
        if (movieModeOn)
        {
            // The scheduler checks the second lambda and runs the first once it becomes true,
            // which is when movie mode turns off.
            NanoScheduler.ScheduleWhen(() =>
                {
                    caller.ActionCompleted(caller);    
                },
            () =>
                {
                    return !MenuManager.Instance.MovieMode;
                });
        }
        return !movieModeOn;
    }

    /// <summary>
    /// Scrolls the open construction menu to a building and optionally marks its cell with an arrow
    /// and mask. A building id of 0 or less only clears the arrows and returns before
    /// HandleUniversalParameters. Nothing happens unless the top menu is a ConstructionMenu and
    /// GoToBuilding finds the cell.
    /// </summary>
    private bool ShowBuildingInMenu(GuidePrimitive caller, GuideParameters parameters)
    {
        int buildingProfileId = parameters.GetInt("building", 0);
        if (buildingProfileId <= 0)
        {
            CleanUpArrows();
            return true;
        }

        HandleUniversalParameters(parameters);

        ConstructionMenu menu = MenuManager.Instance.TopMenu as ConstructionMenu;
        if (menu != null)
        {
            bool withArrow = parameters.Get("withArrow", false);
            bool blockMenu = parameters.Get("blockMenu", false);
            ConstructionMenuCell cell;
            if (menu.GoToBuilding(buildingProfileId, blockMenu, out cell))
            {
                if (withArrow)
                {
                    ShowArrowWithParameters(cell.transform, parameters);
                }

                if (parameters.Get("withMask", false))
                {
                    ActivateShadowMask(cell.transform, parameters);
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Changes the properties of the open construction menu. "clean" resets them. Otherwise a valid
    /// "building" is selected: with "autoSwap" a new property set is built on the category and
    /// subcategory derived from that building's profile and selects that subcategory, and without
    /// it the existing properties are edited in place. In the in-place branch a false withArrow or
    /// withMask leaves any earlier callback in place.
    /// </summary>
    private bool SetConstructionMenuProperties(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);

        ConstructionMenu menu = MenuManager.Instance.TopMenu as ConstructionMenu;
        bool withArrow = parameters.Get("withArrow", false);
        bool withMask = parameters.Get("withMask", false);
        bool blockMenu = parameters.Get("blockMenu", false);
        bool clean = parameters.Get("clean", false);
        bool autoSwap = parameters.Get("autoSwap", false);
        if (menu != null)
        {
            if (clean)
            {
                menu.Properties.CleanUp();
            }
            else
            {
                int buildingProfileId = parameters.GetInt("building", 0);
                if (buildingProfileId > 0)
                {
                    var buildingProfile = GameProfile.Instance.GetProfile<BuildingProfile>(buildingProfileId);
                    if (buildingProfile != null)
                    {
                        if (autoSwap)
                        {
                            // The building's subcategory decides its category, and the category
                            // supplies the full list of subcategories for the new property set.
                            ConstructionMenuSubcategory subcategory = ConstructionMenuCategoryUtil.GetMenuSubcategory(buildingProfile);
                            ConstructionMenuCategory menuCategory = subcategory.ToMenuCategory();
                            List<ConstructionMenuSubcategory> subcategoriesList = menuCategory.ToMenuSubCategories();
                            var properties = new ConstructionMenu.ConstructionMenuProperties(menuCategory, subcategoriesList)
                            {
                                BlockMenu = blockMenu,
                                SelectedBuilding = buildingProfileId
                            };
                            properties.Select(subcategory);
                            if (withArrow)
                            {
                                properties.ShowArrow = cell => ShowArrowWithParameters(cell.transform, parameters);
                            }
                            if (withMask)
                            {
                                properties.ShowShadow = cell => ActivateShadowMask(cell.transform, parameters);
                            }
                            // Assigning a whole new property set replaces the menu's earlier
                            // settings, including earlier arrow and shadow callbacks.
                            menu.Properties = properties;
                        }
                        else
                        {
                            menu.Properties.SelectedBuilding = buildingProfileId;
                            menu.Properties.BlockMenu = blockMenu;
                            if (withArrow)
                            {
                                menu.Properties.ShowArrow = cell => ShowArrowWithParameters(cell.transform, parameters);
                            }
                            if (withMask)
                            {
                                menu.Properties.ShowShadow = cell => ActivateShadowMask(cell.transform, parameters);
                            }
                        }
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Disables leaving the open construction menu; nothing happens when another menu is on top.
    /// </summary>
    private bool DisableBuildMenuExit(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);

        ConstructionMenu menu = MenuManager.Instance.TopMenu as ConstructionMenu;
        if (menu != null)
        {
            menu.DisableExit();
        }
        return true;
    }

    /// <summary>
    /// Points at a contract's cell in the open business contracts menu and optionally bounces it. A
    /// contract id of 0 returns before HandleUniversalParameters; other contract menu types are
    /// ignored here.
    /// </summary>
    private bool ShowContractInMenu(GuidePrimitive caller, GuideParameters parameters)
    {
        int contractProfileId = parameters.GetInt("contract", 0);
        if (contractProfileId == 0)
        {
            return true;
        }

        HandleUniversalParameters(parameters);
        BusinessContractsMenu menu = MenuManager.Instance.TopMenu as BusinessContractsMenu;
        if (menu != null)
        {
            bool withArrow = parameters.Get("withArrow", false);
            bool withBounce = parameters.Get("withBounce", false);
            if (withArrow)
            {
                Transform contractCellTransform = menu.GetCellForContract(contractProfileId);
                if (contractCellTransform != null)
                {
                    ShowArrowWithParameters(contractCellTransform, parameters); 
                }

                // The mask request sits inside the arrow branch, so withMask takes effect only
                // together with withArrow.
                if (parameters.Get("withMask", false))
                {
                    ActivateShadowMask(contractCellTransform, parameters);
                }
            }
            if (withBounce)
            {
                menu.MarkContract(contractProfileId);
            }
        }
        return true;
    }

    /// <summary>
    /// Starts the contract drag-and-drop hint in whichever contracts menu is on top, checking the
    /// business, warehouse and factory menus in turn. With blockMenu the menu is made
    /// non-interactive while the hint tooltip is unblocked, so only the tooltip can be used.
    /// </summary>
    private bool ContractDragAndDrop(GuidePrimitive caller, GuideParameters parameters)
    {
        int contractProfileId = parameters.GetInt("contract", 0);
        if (contractProfileId == 0)
        {
            return true;
        }
        HandleUniversalParameters(parameters);

        bool blockMenu = parameters.Get("blockMenu", false);

        BusinessContractsMenu businessMenu = MenuManager.Instance.TopMenu as BusinessContractsMenu;
        if (businessMenu != null)
        {
            ContractTutorialTooltip tut = businessMenu.CreateTutorialDragAndDropAnimation(contractProfileId);
            if (blockMenu)
            {
                // Block with withRaycast false sets the menu's group non-interactable but still
                // raycast-catching, plus a clear Image so empty areas also absorb taps.
                UIBlock(businessMenu.gameObject, BlockType.Block, false, true);
                // Unblock sets ignoreParentGroups on the tooltip, so the menu's non-interactable
                // group no longer applies to it.
                UIBlock(tut.gameObject, BlockType.Unblock, false, true);
            }
        }

        WarehouseContractsMenu warehouseMenu = MenuManager.Instance.TopMenu as WarehouseContractsMenu;
        if (warehouseMenu != null)
        {
            ContractTutorialTooltip tut = warehouseMenu.CreateTutorialDragAndDropAnimation(contractProfileId);
            if (blockMenu)
            {
                UIBlock(warehouseMenu.gameObject, BlockType.Block, false, true);
                UIBlock(tut.gameObject, BlockType.Unblock, false, true);
            }
        }

        FactoryContractsMenu factoryMenu = MenuManager.Instance.TopMenu as FactoryContractsMenu;
        if (factoryMenu != null)
        {
            ContractTutorialTooltip tut = factoryMenu.CreateTutorialDragAndDropAnimation(contractProfileId);
            if (blockMenu)
            {
                UIBlock(factoryMenu.gameObject, BlockType.Block, false, true);
                UIBlock(tut.gameObject, BlockType.Unblock, false, true);
            }
        }
        return true;
    }

    /// <summary>
    /// Stops the drag-and-drop hint in whichever of the three contracts menu types is on top.
    /// </summary>
    private bool StopContractDragAndDrop(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);
        BusinessContractsMenu businessMenu = MenuManager.Instance.TopMenu as BusinessContractsMenu;
        if (businessMenu != null)
        {
            businessMenu.KillTutorialDragAndDropAnimation();
        }

        WarehouseContractsMenu warehouseMenu = MenuManager.Instance.TopMenu as WarehouseContractsMenu;
        if (warehouseMenu != null)
        {
            warehouseMenu.KillTutorialDragAndDropAnimation();
        }

        FactoryContractsMenu factoryMenu = MenuManager.Instance.TopMenu as FactoryContractsMenu;
        if (factoryMenu != null)
        {
            factoryMenu.KillTutorialDragAndDropAnimation();
        }

        return true;
    }

    /// <summary>
    /// Starts the long-tap hint on a contract in the factory contracts menu only, blocking the rest
    /// of the menu when blockMenu is set. Contract id 0 returns before HandleUniversalParameters.
    /// </summary>
    private bool ContractLongTap(GuidePrimitive caller, GuideParameters parameters)
    {
        int contractProfileId = parameters.GetInt("contract", 0);
        if (contractProfileId == 0)
        {
            return true;
        }

        HandleUniversalParameters(parameters);

        bool blockMenu = parameters.Get("blockMenu", false);

        FactoryContractsMenu factoryMenu = MenuManager.Instance.TopMenu as FactoryContractsMenu;
        if (factoryMenu != null)
        {
            RectTransform tut = factoryMenu.CreateLongTapAnimation(contractProfileId);
            if (blockMenu)
            {
                UIBlock(factoryMenu.gameObject, BlockType.Block, false, true);
                UIBlock(tut.gameObject, BlockType.Unblock, false, true);
            }
        }
        return true;
    }

    /// <summary>
    /// Stops the factory menu's long-tap hint if that menu is on top.
    /// </summary>
    private bool StopContractLongTap(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);

        FactoryContractsMenu factoryMenu = MenuManager.Instance.TopMenu as FactoryContractsMenu;
        if (factoryMenu != null)
        {
            factoryMenu.KillLongTapAnimation();
        }

        return true;
    }

    /// <summary>
    /// Sets the character layer's partner; character id 0 means no change.
    /// HandleUniversalParameters is not called here.
    /// </summary>
    private bool SetPartner(GuidePrimitive caller, GuideParameters parameters)
    {
        int characterId = parameters.GetInt("character", 0);
        if (characterId != 0)
        {
            MenuManager.Instance.CharacterLayer.SetPartner(characterId);
        }
        return true;
    }

    /// <summary>
    /// Removes the character layer's partner without touching any guide visuals.
    /// </summary>
    private bool RemovePartner(GuidePrimitive caller, GuideParameters parameters)
    {
        MenuManager.Instance.CharacterLayer.RemovePartner();
        return true;
    }

    /// <summary>
    /// Shows a dialogue and waits for its end callback. EMPTY_DIALOGUE, also the default, means
    /// nothing to show and the step completes. When ViewDialogue returns true the step returns
    /// false and waits for the callback; when it returns false the step finishes at once.
    /// </summary>
    private bool ShowDialogue(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);

        int dialogueId = parameters.GetInt("dialogue", DialogueProfile.EMPTY_DIALOGUE);
        if (dialogueId == DialogueProfile.EMPTY_DIALOGUE)
        {
            return true;
        }
        return !DialogueManager.Instance.ViewDialogue(dialogueId, () => caller.ActionCompleted(caller));
    }

    /// <summary>
    /// Limits level taps to one object through the tutorial tap handler, with both short and long
    /// taps allowed by default. With enableBillboard each billboard of the object gets a
    /// CanvasGroup that catches raycasts and ignores parent groups, so it stays tappable while the
    /// rest is restricted.
    /// </summary>
    private bool Focus(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);

        LevelObjectController levelObject = FindLevelObject(parameters);
        GuideManager.Instance.TutorialTapHandler.Focus(levelObject, parameters.GetEnum("mode", TutorialTapHandler.TutorialTapMode.Short | TutorialTapHandler.TutorialTapMode.Long));
        if (parameters.Get<bool>("enableBillboard"))
        {
            foreach (BillboardBaseMenu billboard in levelObject.BillboardsCopy)
            {
                CanvasGroup cg = billboard.GetComponent<CanvasGroup>();
                if (cg == null) cg = billboard.gameObject.AddComponent<CanvasGroup>();
                cg.blocksRaycasts = true;
                cg.ignoreParentGroups = true;
            }
        }
        return true;
    }

    /// <summary>
    /// Removes the tap focus from one object and destroys the CanvasGroups that carry the
    /// blocksRaycasts and ignoreParentGroups pair Focus sets; groups without both flags are kept.
    /// </summary>
    private bool Unfocus(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);

        LevelObjectController levelObject = FindLevelObject(parameters);
        GuideManager.Instance.TutorialTapHandler.Unfocus(levelObject);
        foreach (BillboardBaseMenu billboard in levelObject.BillboardsCopy)
        {
            CanvasGroup cg = billboard.GetComponent<CanvasGroup>();
            if (cg != null && cg.blocksRaycasts && cg.ignoreParentGroups)
            {
                UnityEngine.Object.Destroy(cg);
            }
        }
        return true;
    }

    /// <summary>
    /// Removes all tap focus and, on every object the handler returns, strips the billboard
    /// CanvasGroups matching the pattern Focus adds.
    /// </summary>
    private bool UnfocusAll(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);
        List<LevelObjectController> levelObjects = GuideManager.Instance.TutorialTapHandler.UnfocusAll();
        foreach (var levelObject in levelObjects)
        {
            foreach (BillboardBaseMenu billboard in levelObject.BillboardsCopy)
            {
                CanvasGroup cg = billboard.GetComponent<CanvasGroup>();
                if (cg != null && cg.blocksRaycasts && cg.ignoreParentGroups)
                {
                    UnityEngine.Object.Destroy(cg);
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Makes every billboard of the object tappable the way Focus does, and optionally puts the
    /// arrow on it. The arrow is recreated for each billboard, so with several billboards it ends
    /// on the last one.
    /// </summary>
    private bool EnableBillboard(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);

        LevelObjectController levelObject = FindLevelObject(parameters);
        foreach (BillboardBaseMenu billboard in levelObject.BillboardsCopy)
        {
            CanvasGroup cg = billboard.GetComponent<CanvasGroup>();
            if (cg == null) cg = billboard.gameObject.AddComponent<CanvasGroup>();
            cg.blocksRaycasts = true;
            cg.ignoreParentGroups = true;

            if (parameters.Get("withArrow", false))
            {
                ShowArrowWithParameters(cg.transform, parameters);
            }
        }
        return true;
    }

    /// <summary>
    /// Destroys every CanvasGroup on the object's billboards, including ones not added by the
    /// guide.
    /// </summary>
    private bool DisableBillboard(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);

        LevelObjectController levelObject = FindLevelObject(parameters);
        foreach (BillboardBaseMenu billboard in levelObject.BillboardsCopy)
        {
            CanvasGroup cg = billboard.GetComponent<CanvasGroup>();
            if (cg != null) UnityEngine.Object.Destroy(cg);
        }
        return true;
    }

    /// <summary>
    /// Switches level-object touches off when "blocked" is true and back on otherwise; the default
    /// false allows touches.
    /// </summary>
    private bool LevelObjectTapBlock(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);
        GuideManager.Instance.TutorialTapHandler.SetLevelObjectTouchesAllowed(!parameters.Get("blocked", false));
        return true;
    }

    /// <summary>
    /// Applies up to three UI changes by hierarchy path: "block" locks an object, "unblock" frees
    /// one inside a locked area and may get the arrow and mask, and "release" removes the guide's
    /// CanvasGroup. Each path has {gameVersion} replaced, and a path that finds nothing is skipped.
    /// "raycast" defaults to true and is passed as withRaycast to the public UIBlock.
    /// </summary>
    private bool UIBlock(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);

        string pathBlock = parameters.Get("block", string.Empty).Replace("{gameVersion}", Application.version);
        string pathUnblock = parameters.Get("unblock", string.Empty).Replace("{gameVersion}", Application.version);
        string pathRelease = parameters.Get("release", string.Empty).Replace("{gameVersion}", Application.version);
        bool raycast = parameters.Get("raycast", true);
        bool withImage = parameters.Get("withImage", false);
        GameObject gameObject = GameObject.Find(pathBlock);

        if (gameObject != null)
        {
            UIBlock(gameObject, BlockType.Block, raycast, withImage);
        }

        gameObject = GameObject.Find(pathUnblock);
        if (gameObject != null)
        {
            UIBlock(gameObject, BlockType.Unblock, raycast, withImage);
            if (parameters.Get("withArrow", false))
            {
                ShowArrowWithParameters(gameObject.transform, parameters);
            }

            if (parameters.Get("withMask", false))
            {
                ActivateShadowMask(gameObject.transform, parameters);
            }
        }

        gameObject = GameObject.Find(pathRelease);
        if (gameObject != null)
        {
            UIBlock(gameObject, BlockType.Release, raycast, withImage);
        }
        return true;
    }

    /// <summary>
    /// Hands level touch input to direct control while "blocked" is true and returns it when false.
    /// </summary>
    private bool LevelBlock(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);
        bool blocked = parameters.Get("blocked", false);
        LevelTouchController.Instance.AssumedDirectControl = blocked;
        return true;
    }

    /// <summary>
    /// Waits for a game event whose data matches this step's parameters. unlinkMask false keeps the
    /// shadow mask on its target while waiting; it is unlinked on the match. For menu events the
    /// current menu state is checked first so an event already past doesn't keep the guide waiting.
    /// </summary>
    private bool WaitForEvent(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters, false);
        GameEvent gameEvent = parameters.GetEnum("event", GameEvent.None);
        string profileId = parameters.Get("profileId", string.Empty);
        // A string "profileId" is treated as the name of another parameter holding the real id.
        // For example profileId "target" with target 1234 becomes profileId 1234 before matching.
        if (!string.IsNullOrEmpty(profileId))
        {
            parameters.Replace("profileId", parameters.GetInt(profileId, 0));
        }
        if (gameEvent != GameEvent.None)
        {
            // Every parameter except "event" is compared with the event data entry of the same
            // key; keys the data lacks are ignored. Ints on both sides become doubles, so 5 and
            // 5.0 compare equal. A match drops the subscription, unlinks the mask and completes
            // the step; any mismatch ends the whole walkthrough rather than waiting for another
            // event.
            Action<EventData> actionListener = data =>
            {
                bool areEqual = true;
                foreach (KeyValuePair<string, object> pair in parameters.Dictionary)
                {
                    if (pair.Key == "event") continue;
                    object obj = data.Get<object>(pair.Key);
                    object value = pair.Value;
                    if (obj is int) obj = Convert.ToDouble(obj);
                    if (value is int) value = Convert.ToDouble(value);
                    if (obj != null && !value.Equals(obj))
                    {
                        areEqual = false;
                        break;
                    }
                }
                if (areEqual)
                {
                    CleanUpSubscriptions(parameters.UniqueGuideCallID);
                    if (shadowMask != null)
                    {
                        shadowMask.Unlink();
                    }
                    caller.ActionCompleted(caller);
                }
                else
                {
                    GuideManager.Instance.EndWalkthrough();
                }
            };
            // The deferred path waits until the end of the frame and then rechecks only MenuClosed
            // before subscribing.
            if (parameters.Get("waitForNextFrame", false))
            {
                NanoScheduler.Instance.StartCoroutine(WaitForEventDelayed(gameEvent, actionListener, caller, parameters));
            }
            else
            {
                if (gameEvent == GameEvent.MenuClosed)
                {
                    string menuName = parameters.Get("name", string.Empty);
                    // A MenuClosed wait with no name, or for a menu that isn't open, has nothing
                    // left to wait for and completes at once.
                    if (string.IsNullOrEmpty(menuName) || !MenuManager.Instance.IsMenuOpen(menuName))
                    {
                        return true;
                    }
                }
                else if (gameEvent == GameEvent.MenuStackClear)
                {
                    if (MenuManager.Instance.TopMenu == null)
                    {
                        return true;
                    }
                }
                else if (gameEvent == GameEvent.MenuOpened)
                {
                    string menuName = parameters.Get("name", string.Empty);
                    // A MenuOpened wait for a menu already open completes at once; with no name it
                    // always subscribes.
                    if (!string.IsNullOrEmpty(menuName) && MenuManager.Instance.IsMenuOpen(menuName))
                    {
                        return true;
                    }
                }
                AddSubscription(gameEvent, actionListener, parameters.UniqueGuideCallID);
            }
        }
        return false;
    }

    /// <summary>
    /// Records a checkpoint id and description with the GuideManager; both default to 0 and empty.
    /// </summary>
    private bool Checkpoint(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);
        GuideManager.Instance.RegisterCheckpoint(parameters.GetInt("checkpointId", 0), parameters.Get("description", string.Empty));
        return true;
    }

    /// <summary>
    /// Parses "feature" to the Feature enum, with None for an unknown name, and unlocks it through
    /// StateManager; None is skipped.
    /// </summary>
    private bool Unlock(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);
        Feature feature = parameters.Get<string>("feature").ToEnum(Feature.None);
        if (feature != Feature.None)
        {
            StateManager.Instance.SetFeatureLockState(feature, true, false);
        }
        return true;
    }
    
    /// <summary>
    /// Runs the full CleanUp(int) for this call after "delay" seconds in a coroutine and completes
    /// from there, so the step returns false.
    /// </summary>
    private bool CleanUp(GuidePrimitive caller, GuideParameters parameters)
    {
        NanoScheduler.Instance.StartCoroutine(CleanUpWithDelay(caller, parameters.UniqueGuideCallID, parameters.GetFloat("delay", 0)));
        return false;
    }
    
    /// <summary>
    /// Finds a GameObject by path, takes its component by type name and sends it a message by
    /// method name. DontRequireReceiver makes a missing method a silent no-op. The path is used as
    /// given, without {gameVersion} replacement.
    /// </summary>
    private bool CallMethod(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);

        string path = parameters.Get("path", string.Empty);
        string typeName = parameters.Get("typeName", string.Empty);
        string methodName = parameters.Get("methodName", string.Empty);
        GameObject gameObject = GameObject.Find(path);
        if (gameObject != null)
        {
            Component component = gameObject.GetComponent(typeName);
            if (component != null)
            {
                component.SendMessage(methodName, SendMessageOptions.DontRequireReceiver);
            }    
        }
        return true;
    }

    /// <summary>
    /// Destroys the named component on the object at the path; Destroy takes effect later in the
    /// frame, not immediately.
    /// </summary>
    private bool DestroyComponent(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);

        string path = parameters.Get("path", string.Empty).Replace("{gameVersion}", Application.version);
        string typeName = parameters.Get("typeName", string.Empty);
        GameObject gameObject = GameObject.Find(path);
        if (gameObject != null)
        {
            Component component = gameObject.GetComponent(typeName);
            if (component != null)
            {
                UnityEngine.Object.Destroy(component);
            }    
        }
        return true;
    }

    /// <summary>
    /// Taps the under-construction billboard of the found building when it has one, otherwise shows
    /// the guide billboard through ShowArrowOnBuilding, which runs HandleUniversalParameters a
    /// second time.
    /// </summary>
    private bool InspectBuilding(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);

        BuildingController building = FindLevelObject(parameters) as BuildingController;
        if (building != null)
        {
            var ucb = building.GetBillboard<UnderConstructionBillboard>();
            if (ucb != null)
            {
                ucb.OnDuringConstructionClicked();
            } 
            else
            {
                return ShowArrowOnBuilding(caller, parameters);
            }
        }
        return true;
    }

    /// <summary>
    /// Sends the found building a tap through OnTap, the same entry point the building's own tap
    /// handling uses.
    /// </summary>
    private bool TapBuilding(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);

        BuildingController building = FindLevelObject(parameters) as BuildingController;
        if (building != null)
        {
            building.OnTap();
        }
        return true;
    }

    /// <summary>
    /// Summons the ship at the first city port on the grid; with no port nothing happens.
    /// </summary>
    private bool SummonShip(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);
        CityPortBuildingController cityPort = LevelController.Instance.Grid.GetFirstLevelObjectWithType<CityPortBuildingController>();
        if (cityPort != null)
        {
            cityPort.SummonShip();
        }
        return true;
    }

    /// <summary>
    /// Limits road placement in the open road relocation menu to a rectangle built from grid
    /// "position" and "size", both defaulting to zero.
    /// </summary>
    private bool LimitRoadConstruction(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);

        RoadRelocationMenu menu = MenuManager.Instance.TopMenu as RoadRelocationMenu;
        if (menu != null)
        {
            Vector2 position = parameters.Get("position", Vector2.zero);
            Vector2 size = parameters.Get("size", Vector2.zero);
            menu.Manager.AllowedArea = new Rect(position, size);
        }
        
        return true;
    }
    
    /// <summary>
    /// Puts a long-tap hint on a road: first the road at exactly "position", otherwise the first
    /// road whose ObjectId exceeds 10000. The billboard goes to the BillboardManager and is not
    /// kept in pointerBillboard, so CleanUp doesn't close it. Only the arrows are cleared and
    /// HandleUniversalParameters is not called.
    /// </summary>
    private bool LongTapOnRoad(GuidePrimitive caller, GuideParameters parameters)
    {
        CleanUpArrows();
        Vector2 position = parameters.Get("position", Vector2.zero);
        List<RoadController> allRoads = LevelController.Instance.Grid.GetAllLevelObjectsWithType<RoadController>();
        RoadController toTap = null;
        for (int i = 0; i < allRoads.Count; ++i)
        {
            if (allRoads[i].GetPositionOnGrid() == position)
            {
                toTap = allRoads[i];
                break;
            }
        }

        if (toTap == null)
        {
            for (int i = 0; i < allRoads.Count; ++i)
            {
                if (allRoads[i].State.ObjectId > 10000)
                {
                    toTap = allRoads[i];
                    break;
                }
            }
        }
        
        if (toTap != null)
        {
            MenuManager.Instance.BillboardManager.AddBillboardMenu(LongTapBillboard.Create(toTap));
        }


        
        return true;
    }

    /// <summary>
    /// Shows an area pointer of "size" over the found object, by default one cell. With
    /// "hideOnObjectPowered" the condition reads that object's IsPowered each time it is evaluated,
    /// so the pointer can disappear once that object gets power; without it the pointer never hides
    /// by itself.
    /// </summary>
    private bool ActivateRoadAreaPointer(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);
        LevelObjectController building = FindLevelObject(parameters);
        if (building == null)
        {
            return true;
        }
        Vector2 size = parameters.Get("size", Vector2.one);
        Func<bool> hidePointerCondition = null;
        int objectId = parameters.GetInt("hideOnObjectPowered", 0);
        if (objectId > 0)
        {
            // The state object is fetched once here, and the lambda keeps reading the same object
            // later.
            var roadState = GameState.Instance.LevelState.GetLevelObject(objectId);
            hidePointerCondition = () => roadState.IsPowered;
        }
        else
        {
            hidePointerCondition = () => false;
        }
        
        
        pointerBillboard = AreaPointerBillboard.Create(building, size, hidePointerCondition);
        MenuManager.Instance.BillboardManager.AddBillboardMenu(pointerBillboard);
        return true;
    }
    
    /// <summary>
    /// Shows a long-tap pointer on the found object and keeps it in pointerBillboard so cleanup can
    /// close it.
    /// </summary>
    private bool ActivateLongTapPointer(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);
        LevelObjectController building = FindLevelObject(parameters);
        if (building == null)
        {
            return true;
        }
        pointerBillboard = LongTapBillboard.Create(building);
        MenuManager.Instance.BillboardManager.AddBillboardMenu(pointerBillboard);
        return true;
    }
    
    /// <summary>
    /// Sets the free speedup count for a speedup type, Contract by default, to "amount"; a missing
    /// amount gives 0.
    /// </summary>
    private bool SetFreeSpeedups(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);
        SpeedupType speedupType = parameters.GetEnum("type", SpeedupType.Contract);
        int amount = parameters.GetInt("amount", 0);

        StateManager.Instance.SetFreeSpeedups(speedupType, amount);

        return true;
    }

    /// <summary>
    /// Sets the object's demolish, sell and store overrides. Each override is on only when its key
    /// is present, and the value comes from that key. For example {enableSell:false} turns
    /// OverrideSell on with OverrideSellValue false and switches the demolish and store overrides
    /// off, so each call resets the keys it omits.
    /// </summary>
    private bool ToggleBuildingEditAction(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);
        LevelObjectController building = FindLevelObject(parameters);
                
        if (building == null)
        {
            return true;
        }

        building.State.OverrideDemolish = parameters.ContainsKey("enableDemolish");
        building.State.OverrideDemolishValue = parameters.Get<bool>("enableDemolish");
        building.State.OverrideSell = parameters.ContainsKey("enableSell");
        building.State.OverrideSellValue = parameters.Get<bool>("enableSell");
        building.State.OverrideStore = parameters.ContainsKey("enableStore");
        building.State.OverrideStoreValue = parameters.Get<bool>("enableStore");           
        return true;
    }

    /// <summary>
    /// Waits for the button at the given path to be clicked, completing through a self-removing
    /// listener. A missing object or Button component completes the step at once.
    /// </summary>
    private bool ButtonPressed(GuidePrimitive caller, GuideParameters parameters)
    {
        HandleUniversalParameters(parameters);

        string path = parameters.Get("button", string.Empty).Replace("{gameVersion}", Application.version);
        GameObject gameObject = GameObject.Find(path);
        if (gameObject != null)
        {
            Button button = gameObject.GetComponent<Button>();
            if (button != null)
            {
                ButtonListener buttonListener = new ButtonListener(button, caller);
                button.onClick.AddListener(buttonListener.Invoke);
                return false;
            }
        }
        return true;
    }
    #endregion

    /// <summary>
    /// Sets a CanvasGroup on the object, adding one if missing. Block with withRaycast true keeps
    /// it interactable but stops it catching raycasts, so taps pass through; with false it catches
    /// raycasts but isn't interactable, and withImage adds a clear Image so its whole rect absorbs
    /// taps. Unblock makes it fully interactive and independent of parent groups. Release restores
    /// the defaults and then destroys the group.
    /// </summary>
    public void UIBlock(GameObject gameObject, BlockType blockType, bool withRaycast, bool withImage)
    {
        CanvasGroup cg = gameObject.GetComponent<CanvasGroup>();
        if (cg == null)
        {
            cg = gameObject.gameObject.AddComponent<CanvasGroup>();
        }
        switch (blockType)
        {
            case BlockType.Block:
                cg.interactable = withRaycast;
                cg.blocksRaycasts = !withRaycast;
                cg.ignoreParentGroups = true;
                if (withImage)
                {
                    Image image = gameObject.GetComponent<Image>();
                    if (image == null)
                    {
                        image = gameObject.AddComponent<Image>();
                    }
                    image.color = Color.clear;
                }
                break;
            case BlockType.Unblock:
                cg.interactable = true;
                cg.blocksRaycasts = true;
                cg.ignoreParentGroups = true;
                break;
            case BlockType.Release:
                cg.interactable = true;
                cg.blocksRaycasts = true;
                cg.ignoreParentGroups = false;
                // The group is destroyed at the end of the frame, so the reset values hold until
                // then.
                UnityEngine.Object.Destroy(cg);
                break;
        }
    }

    /// <summary>
    /// Delays the subscription to the end of the frame so menu changes made this frame are visible
    /// first. A MenuClosed wait whose menu is no longer open completes here instead of subscribing.
    /// </summary>
    private IEnumerator WaitForEventDelayed(GameEvent gameEvent, Action<EventData> delegateAction, GuidePrimitive caller, GuideParameters parameters)
    {
        yield return new WaitForEndOfFrame();

        if (gameEvent == GameEvent.MenuClosed)
        {
            string menuName = parameters.Get("name", string.Empty);
            if (string.IsNullOrEmpty(menuName) || !MenuManager.Instance.IsMenuOpen(menuName))
            {
                caller.ActionCompleted(caller);
                yield break;
            }
        }
        AddSubscription(gameEvent, delegateAction, parameters.UniqueGuideCallID);
    }

    /// <summary>
    /// Replaces the current arrow with a new copy of the prefab under the MenuManager transform and
    /// anchors it to the target with the step's parameters. closeOnEvent lets the arrow close
    /// itself on a named event.
    /// </summary>
    private void ShowArrowWithParameters(Transform transform, GuideParameters parameters)
    {
        CleanUpArrows();
        guideArrow = UnityEngine.Object.Instantiate(guideArrowPrefab);
        // worldPositionStays false keeps the prefab's local layout under the menu canvas.
        guideArrow.transform.SetParent(MenuManager.Instance.transform, false);
        guideArrow.AnchorArrow(transform, parameters);
        if (parameters.ContainsKey("closeOnEvent"))
        {
            GuideParameters closeOnEvent = parameters.Get<GuideParameters>("closeOnEvent", null);
            if (closeOnEvent != null)
            {
                GameEvent gameEvent = Utility.EnumFromString(closeOnEvent.Get("event", string.Empty), GameEvent.None);
                if (gameEvent != GameEvent.None)
                {
                    guideArrow.SubscribeTo(gameEvent, closeOnEvent);
                }
            }
        }
    }

    /// <summary>
    /// Links the shared shadow mask to a UI target after "maskDelay" seconds, 2 by default,
    /// creating and parenting the mask on first use. Non-RectTransform targets are ignored, so
    /// world objects never get a mask.
    /// </summary>
    private void ActivateShadowMask(Transform transform, GuideParameters parameters)
    {
        RectTransform target = transform as RectTransform;
        if (target != null)
        {
            if (shadowMask == null)
            {
                shadowMask = ShadowMask.Load();
                shadowMask.transform.SetParent(MenuManager.Instance.transform, false);
            }
            shadowMask.LinkToTransform(target, parameters.GetFloat("maskDelay", 2f));
            if (parameters.ContainsKey("closeOnEvent"))
            {
                GuideParameters closeOnEvent = parameters.Get<GuideParameters>("closeOnEvent", null);
                if (closeOnEvent != null)
                {
                    GameEvent gameEvent = Utility.EnumFromString(closeOnEvent.Get("event", string.Empty), GameEvent.None);
                    if (gameEvent != GameEvent.None)
                    {
                        shadowMask.SubscribeTo(gameEvent, closeOnEvent);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Waits the delay first, so a running step's visuals stay up until the coroutine resumes.
    /// </summary>
    private IEnumerator CleanUpWithDelay(GuidePrimitive caller, int uniqueId, float delay)
    {
        yield return new WaitForSeconds(delay);

        CleanUp(uniqueId);
        caller.ActionCompleted(caller);
    }

    /// <summary>
    /// Shared prologue for most steps. The mask is unlinked unless unlinkMask is false, so it
    /// doesn't stay on an old target. "cleanUp" closes arrows, mask, pointer and long-tap object,
    /// but unlike CleanUp(int) it leaves event subscriptions in place.
    /// </summary>
    private void HandleUniversalParameters(GuideParameters parameters, bool unlinkMask = true)
    {
        if (unlinkMask && shadowMask != null)
        {
            shadowMask.Unlink();
        }
        
        if (parameters.Get("cleanUp", false))
        {
            CleanUpArrows();

            if (shadowMask != null)
            {
                shadowMask.Annihilate();
                shadowMask = null;
            }

            if (pointerBillboard != null)
            {
                pointerBillboard.Close();
                pointerBillboard = null;
            }

            if (longTap != null)
            {
                UnityEngine.Object.Destroy(longTap.gameObject);
                longTap = null;
            }
        }
    }

    /// <summary>
    /// Picks one level object from the step parameters. Candidates come from, in order: "last" as
    /// the highest ObjectId, "objectId" as an exact instance, then a profile id from "levelObject"
    /// (as an int, or as a string naming another parameter that holds it), else "objectType".
    /// Filters then narrow the list; without one the first candidate is returned. An empty
    /// candidate list gives null.
    /// </summary>
    private LevelObjectController FindLevelObject(GuideParameters parameters)
    {
        // A grid with no objects falls through to the other lookups instead of returning null.
        if (parameters.Get<bool>("last"))
        {
            LevelObjectController lastBuilding = LevelController.Instance.Grid.GetLevelObjectWithHighestObjectId();
            if (lastBuilding != null)
            {
                return lastBuilding;
            }
        }

        int objectId = parameters.GetInt("objectId", 0);
        if (objectId != 0)
        {
            LevelObjectController levelObject = LevelController.Instance.Grid.GetLevelObjectWithObjectId(objectId);
            if (levelObject != null)
            {
                return levelObject;
            }
        }

        objectId = parameters.GetInt("levelObject", 0);
        if (objectId == 0)
        {
            string temp = parameters.Get<string>("levelObject", string.Empty);
            if (!string.IsNullOrEmpty(temp))
            {
                objectId = parameters.GetInt(temp, 0);    
            }
        }
        
        List<LevelObjectController> allTypeObjects = new List<LevelObjectController>();
        if (objectId != 0 && Utility.IsValidProfileId(objectId))
        {
            // Extensions are matched by scanning the grid's extension list, other profiles through
            // the grid's profile-id lookup.
            Type type = GameProfile.Instance.TypeOfProfile(objectId);
            if (type == typeof(ExtensionProfile))
            {
                foreach (ExtensionController extension in LevelController.Instance.Grid.Extensions)
                {
                    if (extension.Profile.ProfileId == objectId)
                    {
                        allTypeObjects.Add(extension);
                    }
                }
            }
            else
            {
                allTypeObjects = LevelController.Instance.Grid.GetAllLevelObjectsWithProfileId(objectId);
            }
        }
        else
        {
            string objectType = parameters.Get<string>("objectType", string.Empty);
            if (!string.IsNullOrEmpty(objectType))
            {
                // An objectType that doesn't parse becomes Residential.
                LevelObjectProfile.ObjectType type = objectType.ToEnum(LevelObjectProfile.ObjectType.Residential);
                allTypeObjects = LevelController.Instance.Grid.GetAllLevelObjectsWithObjectType(type);
            }            
        }

        if (allTypeObjects.Count == 0) return null;

        // With constructionState set, only a building whose construction phase name equals it is
        // returned; no match gives null, and later filters are skipped.
        if (parameters.Get<string>("constructionState", string.Empty) != string.Empty)
        {
            foreach (LevelObjectController levelObject in allTypeObjects)
            {
                BuildingController bc = levelObject as BuildingController;
                if (bc != null && bc.State.Construction != null && bc.State.Construction.Phase.ToString() == parameters.Get<string>("constructionState", string.Empty))
                {
                    return levelObject;
                }
            }
            return null;          
        }

        // Prefers the first finished, upgradeable building that can afford at least one upgrade,
        // then the first finished upgradeable one; if none qualify the remaining filters still
        // run.
        if (parameters.Get("findUpgradeable", false))
        {
            List<long> upgradeableBuildings = GameState.Instance.LevelState.ListOfUpgradeableBuildings;
            BuildingController firstUpgradeable = null;
            foreach (var levelObject in allTypeObjects)
            {
                BuildingController building = levelObject as BuildingController;
                if (building != null && building.State.Construction == null && upgradeableBuildings.Contains(levelObject.State.ObjectId))
                {
                    if (firstUpgradeable == null) firstUpgradeable = building;
                    if (building.State.HasEnoughResourcesForAtLeastOneUpgrade())
                    {
                        return building;   
                    }
                }   
            }

            if (firstUpgradeable != null) return firstUpgradeable;
        }

        // Returns the first candidate whose collectable reward is ready; without one the search
        // continues.
        if (parameters.Get("readyForCollect", false))
        {
            foreach (var levelObject in allTypeObjects)
            {
                BusinessDecoBuildingController building = levelObject as BusinessDecoBuildingController;
                if (building != null && building.State.IsRewardCollectable)
                {
                    return levelObject;
                }       
            }
        }

        // Searches every residential object on the grid, not just the candidates, for a billboard
        // of exactly type MoodletBillboard; subclasses don't match the GetType comparison.
        if (parameters.Get("withAnyMoodlet", false))
        {
            List<LevelObjectController> residentList = LevelController.Instance.Grid.GetAllLevelObjectsWithObjectType(LevelObjectProfile.ObjectType.Residential);
            for (int i = 0; i < residentList.Count; ++i)
            {
                LevelObjectController rc = residentList[i];
                var moodlet = rc.BillboardsCopy.FirstOrDefault((x) => x.GetType() == typeof(MoodletBillboard));
                if (moodlet != null)
                {
                    return rc;
                }
            }
        }

        // Asks the moodlet manager for its tutorial moodlet and returns that building, which may
        // be null if the grid lookup fails.
        if (parameters.Get("withDefaultMoodlet", false))
        {
            ResidentialBuildingState state = GameController.Instance.MoodletManager.GetTutorialMoodlet();
            if (state != null)
            {
                return LevelController.Instance.Grid.GetLevelObjectWithObjectId(state.ObjectId);
            }

        }

        // Searches all residential objects for a billboard of exactly type MoodletRewardBillboard.
        if (parameters.Get("withRewardMoodlet", false))
        {
            List<LevelObjectController> residentList = LevelController.Instance.Grid.GetAllLevelObjectsWithObjectType(LevelObjectProfile.ObjectType.Residential);
            for (int i = 0; i < residentList.Count; ++i)
            {
                LevelObjectController rc = residentList[i];
                var moodlet = rc.BillboardsCopy.FirstOrDefault((x) => x.GetType() == typeof(MoodletRewardBillboard));
                if (moodlet != null)
                {
                    return rc;
                }
            }
        }
        
        return allTypeObjects[0];
    }
    #endregion
    
    /// <summary>
    /// Modes for the public UIBlock: lock an object, free an object inside a locked area, or remove
    /// the guide's CanvasGroup.
    /// </summary>
    public enum BlockType
    {
        Block,
        Unblock,
        Release
    }

    /// <summary>
    /// One-shot click listener for ButtonPressed that completes the waiting guide step.
    /// </summary>
    private class ButtonListener
    {
        private readonly Button _button;
        private readonly GuidePrimitive _caller;

        public ButtonListener(Button button, GuidePrimitive caller)
        {
            _button = button;
            _caller = caller;
        }

        public void Invoke()
        {
            // Removing itself before completing means a second click can't complete the step
            // again, and no listener stays on the button afterwards.
            _button.onClick.RemoveListener(Invoke);
            _caller.ActionCompleted(_caller);
        }
    }

    /// <summary>
    /// Signature every step shares; LoadMethods binds methods of this shape, and the bool tells the
    /// caller whether the step finished at once.
    /// </summary>
    public delegate bool GuideMethod(GuidePrimitive caller, GuideParameters parameters);
}
