/*
 * Drives the HUD panel that summarises cruiser, train and airport requests. Init stores the game
 * state and must run first, since every refresh and button reads it. It then registers one handler
 * for a list of order and unlock events and draws once. Each refresh recomputes all three
 * sections, setting their lock, timer and notification visuals and possibly raising a shared flag
 * that lights the root notification. The buttons focus the camera on the matching building and
 * open its menu, and OnDestroy unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class HudOrdersLayout : MonoBehaviour, IEventListener
{
    [SerializeField][Header("Cruiser")]
    Image cruiserImage;
    [SerializeField]
    GameObject cruiserTimerBackground;
    [SerializeField]
    Image cruiserLockImage;
    [SerializeField]
    TimerLabel cruiserTimer;
    [SerializeField]
    Button cruiserButton;
    [SerializeField]
    GameObject cruiserNotification;

    [SerializeField][Header("Train")]
    Image trainImage;
    [SerializeField]
    GameObject trainTimerBackground;
    [SerializeField]
    Image trainLockImage;
    [SerializeField]
    TimerLabel trainTimer;
    [SerializeField]
    Button trainButton;
    [SerializeField]
    GameObject trainArrivedNode;
    [SerializeField]
    GameObject trainNotification;

    [SerializeField][Header("Airport")]
    Image airportImage;
    [SerializeField]
    GameObject airportTimerBackground;
    [SerializeField]
    Image airportLockImage;
    [SerializeField]
    TimerLabel airportTimer;
    [SerializeField]
    Button airportButton;
    [SerializeField]
    GameObject airportArrivedNode;
    [SerializeField]
    GameObject airportNotification;

    [SerializeField][Header("Root")]
    GameObject notificationNode;

    [SerializeField]
    Animator foldAnimator;

    /// <summary>
    /// Null until Init runs; every refresh and button handler dereferences it.
    /// </summary>
    private GameState gameState;

    /// <summary>
    /// Handed to the event manager through GetSubscriptions; every entry routes to the same full
    /// refresh.
    /// </summary>
    private List<EventSubscription> subs = new List<EventSubscription>();

    public void Init(GameState gs)
    {
        gameState = gs;
        AddSubs();
        Refresh();
    }

    private void AddSubs()
    {
        subs.Add(EventSubscription.Create(GameEvent.FeatureLockChanged, Event_Refresh));
        subs.Add(EventSubscription.Create(GameEvent.CollectiblesChanged, Event_Refresh));

        // Port
        subs.Add(EventSubscription.Create(GameEvent.PortOrderStarted, Event_Refresh));
        subs.Add(EventSubscription.Create(GameEvent.PortOrderSkipped, Event_Refresh));
        subs.Add(EventSubscription.Create(GameEvent.PortOrderStepCompleted, Event_Refresh));
        subs.Add(EventSubscription.Create(GameEvent.PortOrderCompleted, Event_Refresh));
        subs.Add(EventSubscription.Create(GameEvent.PortOrderTimeout, Event_Refresh));
        subs.Add(EventSubscription.Create(GameEvent.PortConstructionFinished, Event_Refresh));

        // Train
        subs.Add(EventSubscription.Create(GameEvent.TrainOrderCompleted, Event_Refresh));
        subs.Add(EventSubscription.Create(GameEvent.TrainOrderSpeedup, Event_Refresh));
        subs.Add(EventSubscription.Create(GameEvent.TrainOrderStarted, Event_Refresh));
        subs.Add(EventSubscription.Create(GameEvent.TrainOrderStepCollected, Event_Refresh));
        subs.Add(EventSubscription.Create(GameEvent.TrainOrderStepPacked, Event_Refresh));
        subs.Add(EventSubscription.Create(GameEvent.TrainStationConstructionFinished, Event_Refresh));

        // Airport
        subs.Add(EventSubscription.Create(GameEvent.AirportOrderCompleted, Event_Refresh));
        subs.Add(EventSubscription.Create(GameEvent.AirportOrderSpedUp, Event_Refresh));
        subs.Add(EventSubscription.Create(GameEvent.AirportStageCreated, Event_Refresh));
        subs.Add(EventSubscription.Create(GameEvent.AirportOrderCompleted, Event_Refresh));
        subs.Add(EventSubscription.Create(GameEvent.AirportOrderPacked, Event_Refresh));
        subs.Add(EventSubscription.Create(GameEvent.AirportConstructionFinished, Event_Refresh));

        // Registers this listener once the list is filled; that list is what GetSubscriptions
        // returns.
        EventManager.Instance.Subscribe(this);
    }

    public List<EventSubscription> GetSubscriptions()
    {
        return subs;
    }

    /// <summary>
    /// Sets the same Opened animator flag that Button_Root toggles.
    /// </summary>
    public void SetExtended(bool isExtended)
    {
        foldAnimator.SetBool("Opened", isExtended);
    }

    private void Refresh()
    {
        // The flag starts false and each section can only set it to true, so the root notification
        // shows when any one section has something to act on.
        bool notification = false;
        RefreshCruiser(ref notification);
        RefreshTrain(ref notification);
        RefreshAirport(ref notification);
        notificationNode.SetActive(notification);
    }

    private void RefreshCruiser(ref bool notification)
    {
        cruiserTimerBackground.SetActive(gameState.TasksState.PortOrder.IsActive);
        // The port timer is initialised even when the order is inactive, with only its background
        // hidden, and it gets a null callback, unlike the train and airport timers.
        cruiserTimer.Init(gameState.TasksState.PortOrder.EndTime, null);

        bool isUnlocked = gameState.PlayerState.IsUnlocked(Feature.CruiserRequests);
        cruiserImage.gameObject.SetActive(isUnlocked);
        cruiserLockImage.gameObject.SetActive(!isUnlocked);

        // A notification needs an active order that is either ready to complete or has a step
        // whose request TransactionManager says it can take; the loop stops at the first such
        // step.
        bool isNotification = false;
        if (gameState.TasksState.PortOrder.IsActive)
        {
            isNotification = gameState.TasksState.PortOrder.IsReadyToComplete;
            if (!isNotification)
            {
                foreach (var step in gameState.TasksState.PortOrder.Steps)
                {
                    if (TransactionManager.Instance.CanTake(step.Request))
                    {
                        isNotification = true;
                        break;
                    }
                }
            }
        }

        if (isNotification)
        {
            notification = true;
        }

        cruiserNotification.SetActive(isNotification);
    }

    private void RefreshTrain(ref bool notification)
    {
        TrainState earliestTrain = GetEarliestTrain();
        // Trains count as collectable only while the station is opened, even if one reports ready.
        bool anyTrainCollectable = IsAnyTrainCollectable()
                                   && gameState.TasksState.TrainStation.IsStationOpened;

        bool isUnlocked = gameState.PlayerState.IsUnlocked(Feature.TrainRequests);

        trainTimerBackground.SetActive(earliestTrain != null);
        // When unlocked, the arrived marker and the plain icon exclude each other; when locked
        // neither shows and only the lock image does.
        trainArrivedNode.SetActive(isUnlocked && anyTrainCollectable);

        trainImage.gameObject.SetActive(!anyTrainCollectable && isUnlocked);
        trainLockImage.gameObject.SetActive(!isUnlocked);

        if (earliestTrain != null)
        {
            // When the timer for the earliest train expires, the whole panel refreshes, which
            // picks the next future train and re-evaluates the collectable state.
            trainTimer.Init(earliestTrain.ReturnTime, () => Event_Refresh(null));
        }

        if (anyTrainCollectable)
        {
            notification = true;
        }

        trainNotification.SetActive(anyTrainCollectable);
    }

    private void RefreshAirport(ref bool notification)
    {
        CelebrityState earliestCelebrity = GetEarliestCelebrity();
        bool anyCelebCollectable = IsAnyAirplaneOrderCollectable()
                                   && gameState.TasksState.Airport.AirportOpened;

        bool isUnlocked = gameState.PlayerState.IsUnlocked(Feature.AirportRequests);

        // The timer shows only when the chosen celebrity has an ongoing order that reports
        // IsWaiting.
        bool isOrderWaiting = earliestCelebrity != null
                              && earliestCelebrity.OngoingOrder != null
                              && earliestCelebrity.OngoingOrder.IsWaiting;

        airportTimerBackground.SetActive(isOrderWaiting);
        airportArrivedNode.SetActive(isUnlocked && anyCelebCollectable);
        airportImage.gameObject.SetActive(!anyCelebCollectable && isUnlocked);
        airportLockImage.gameObject.SetActive(!isUnlocked);

        if (isOrderWaiting)
        {
            airportTimer.Init(earliestCelebrity.OngoingOrder.OrderEndTime, () => Event_Refresh(null));
        }

        if (anyCelebCollectable)
        {
            notification = true;
        }

        airportNotification.SetActive(anyCelebCollectable);
    }

    public void Button_Root()
    {
        // Flips the current flag, so repeated taps alternate between folded and opened.
        foldAnimator.SetBool("Opened", !foldAnimator.GetBool("Opened"));
    }

    public void Button_Cruiser()
    {
        // A locked feature shows floating text on the button and returns before any camera
        // movement.
        if(!gameState.PlayerState.IsUnlocked(Feature.CruiserRequests))
        {
            FloatingTextBillboard.CreateAsChild("Locked!", cruiserButton.transform);
            return;
        }

        // Looks up the port building by a fixed profile id; the focus callback checks it for null
        // before using it.
        BuildingController cruiseControl = LevelController.Instance.Grid.GetFirstLevelObjectWithProfileId<BuildingController>(15003);
        // Runs after the camera focus: warns when the port is not opened, and otherwise taps the
        // building only when no order is active.
        CamCinematicController.Instance.FocusOnBuilding(cruiseControl, false, true, 0.5f, () =>
        {
            if (!gameState.TasksState.PortOrder.IsPortOpened && cruiseControl != null)
            {
                FloatingTextBillboard.CreateAsBillboard("Open the port first!", cruiseControl.gameObject, cruiseControl.GetTopPosition());
            }
            else
            if (!gameState.TasksState.PortOrder.IsActive && cruiseControl != null)
            {
                cruiseControl.OnTap();
            }
        }, 0.6f);

        // This check runs in the method itself rather than in the focus callback, so the menu for
        // an active order does not wait for the camera.
        if (gameState.TasksState.PortOrder.IsActive)
        {
            MenuManager.Instance.ShowMenu(PortMenu.Create(), MenuManager.MenuDisplayMode.Single);
        }
    }

    public void Button_Train()
    {
        if(!gameState.PlayerState.IsUnlocked(Feature.TrainRequests))
        {
            FloatingTextBillboard.CreateAsChild("Locked!", trainButton.transform);
            return;
        }

        BuildingController trainControl = LevelController.Instance.Grid.GetFirstLevelObjectWithProfileId<BuildingController>(15008);
        CamCinematicController.Instance.FocusOnBuilding(trainControl, false, true, 0.5f, () =>
        {
            if (!gameState.TasksState.TrainStation.IsStationOpened && trainControl != null)
            {
                FloatingTextBillboard.CreateAsBillboard("Open the station first!", trainControl.gameObject, trainControl.GetTopPosition());
            }
        }, 0.6f);

        // As with the port, the station menu is shown from here rather than from the focus
        // callback.
        if (gameState.TasksState.TrainStation.IsStationOpened)
        {
            MenuManager.Instance.ShowMenu(TrainStationMenu.Create(), MenuManager.MenuDisplayMode.Single);
        }
    }

    public void Button_Airplane()
    {
        if(!gameState.PlayerState.IsUnlocked(Feature.AirportRequests))
        {
            FloatingTextBillboard.CreateAsChild("Locked!", airportButton.transform);
            return;
        }

         // Same pattern as the cruiser and train buttons: locate by profile id, focus, warn in the
         // callback if closed.
         BuildingController airportController = LevelController.Instance.Grid.GetFirstLevelObjectWithProfileId<BuildingController>(15004);
        CamCinematicController.Instance.FocusOnBuilding(airportController, false, true, 0.5f, () =>
        {
            if (!gameState.TasksState.Airport.AirportOpened && airportController != null)
            {
                FloatingTextBillboard.CreateAsBillboard("Open the station first!", airportController.gameObject, airportController.GetTopPosition());
            }
        }, 0.6f);

        if (gameState.TasksState.Airport.AirportOpened)
        {
            MenuManager.Instance.ShowMenu(AirportMenu.Create(), MenuManager.MenuDisplayMode.Single);
        }
    }

    /// <summary>
    /// Event data is ignored; subscribed events and timer expiries alike trigger a full refresh,
    /// and the timers pass null.
    /// </summary>
    void Event_Refresh(EventData data)
    {
        Refresh();
    }

    void OnDestroy()
    {
        // Removes the registration made in AddSubs.
        EventManager.Instance.Unsubscribe(this);
    }

    private TrainState GetEarliestTrain()
    {
        // Considers only trains whose return time is still in the future and keeps the smallest;
        // with returns at now+30 and now+10 it picks now+10, and with none qualifying it returns
        // null, hiding the timer.
        TrainState targetTrain = null;
        foreach (var item in gameState.TasksState.TrainStation.Trains)
        {
            if(item.Value.ReturnTime > NanoTime.CurrentTime)
            if(targetTrain == null || (item.Value.ReturnTime < targetTrain.ReturnTime) || targetTrain == null)
            {
                targetTrain = item.Value;
            }
        }
        return targetTrain;
    }

    private bool IsAnyTrainCollectable()
    {
        // True as soon as one train reports ready to collect; an empty collection gives false.
        foreach (var item in gameState.TasksState.TrainStation.Trains)
        {
            if(item.Value.IsReadyToCollect)
            {
                return true;
            }
        }
        return false;
    }

    private CelebrityState GetEarliestCelebrity()
    {
        // The first celebrity is taken unconditionally; a later one replaces it only if its order
        // ends in the future and the current pick has no order or ends later. An empty list
        // returns null.
        CelebrityState earliest = null;
        foreach (var item in gameState.TasksState.Airport.Celebrities)
        {
            if (earliest == null)
                earliest = item;
            else if (item.OngoingOrder != null && item.OngoingOrder.OrderEndTime > NanoTime.CurrentTime)
            {
                if (earliest.OngoingOrder == null || item.OngoingOrder.OrderEndTime < earliest.OngoingOrder.OrderEndTime)
                {
                    earliest = item;
                }
            }
        }
        return earliest;
    }

    private bool IsAnyAirplaneOrderCollectable()
    {
        // Celebrities without an ongoing order are skipped; the search stops at the first order
        // ready to collect.
        foreach (var item in gameState.TasksState.Airport.Celebrities)
        {
            if(item.OngoingOrder != null && item.OngoingOrder.IsReadyToCollect)
            {
                return true;
            }
        }
        return false;
    }
}
