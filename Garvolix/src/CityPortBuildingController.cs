/*
 * Runs the city port building. Once InitWithMeshNode has collected the child ShipController
 * objects and taken the first one's Index as the ship in port, game events and the static
 * ShipArrived event all lead to RefreshBillboards. That call first runs SetupShipPin, which places
 * a cost pin or a reward pin on a ship for the shipped order. It then runs CheckFulfilledOrders,
 * which lets UpdatePinVisibility pick one order billboard or the reward-ready HUD pin. Completing
 * an order runs RotateShips, which moves currentShipIndex to another ship and clears ShipInPort
 * until ShipArrived sets it again. currentShipIndex, ShipInPort and the three pin fields are the
 * state these methods share, and OnEnable does nothing until InitWithMeshNode has set port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CityPortBuildingController : StaticCityBuildingController, IEventListener
{
    private EventSubscription subscription;

    private PortManager manager;
    private ShipController[] ships;
    private int currentShipIndex;

    private BillboardBaseMenu billboard;

    private PortState port;
    private RewardBillboard rewardPin;
    private CostBillboard costPin;
    [SerializeField] private GameObject hudPinPrefabRewardReady;

    private float ShipAnimationDuration;
    public bool ShipInPort;
    private bool initialized;

    /// <summary>
    /// True only once an order has shipped and SetupShipPin has built its reward pin, so a shipped
    /// order with no pin yet still reads false.
    /// </summary>
    public bool ShipRewardExists
    {
        get
        {
            return port.ShippedOrder != null && rewardPin != null;
        }
    }

    public override void InitWithMeshNode(GameObject meshObject, int profileId, GameState gameState)
    {
        base.InitWithMeshNode(meshObject, profileId, gameState);

        manager = PortManager.Instance;
        manager.Refresh();
        port = gameState.TasksState.Port;

        // ShipArrived is a static event shared by every instance, so OnDestroy must remove this
        // handler again.
        ShipController.ShipArrived += ShipArrived;
        EventManager.Instance.Subscribe(this);

        // Passing true also finds inactive ships; at least one ship is required, because ships[0]
        // supplies the starting current index.
        ships = meshObject.GetComponentsInChildren<ShipController>(true);
        currentShipIndex = ships[0].Index;

        // Keeps the longest docking animation among all ships; for durations 1.5 and 2.0 the field
        // ends at 2.0.
        for (int i = 0; i < ships.Length; i++)
        {
            float duration = ships[i].DockingAnimationDuration;
            if (duration > ShipAnimationDuration)
                ShipAnimationDuration = duration;
        }
        State.Rotation = 2;
    }

    public List<EventSubscription> GetSubscriptions()
    {
        // Order starts and collectible changes only re-run the order check, while shuffle
        // speed-ups and the end of the intro refresh both pins; the intro subscription alone is
        // created without the StateManager argument.
        return new List<EventSubscription>
        {
            EventSubscription.Create(GameEvent.PortOrderCompleted, OnOrderCompleted, StateManager.Instance),
            EventSubscription.Create(GameEvent.PortOrderShuffled, OnOrderShuffled, StateManager.Instance),
            EventSubscription.Create(GameEvent.PortOrderShuffleSpedUp, RefreshBillboards, StateManager.Instance),
            EventSubscription.Create(GameEvent.PortOrderStarted, CheckFulfilledOrders, StateManager.Instance),
            EventSubscription.Create(GameEvent.CollectiblesChanged, CheckFulfilledOrders, StateManager.Instance),
            EventSubscription.Create(GameEvent.FeatureLockChanged, OnPortFeatureUnlocked, StateManager.Instance),
            EventSubscription.Create(GameEvent.IntroAnimationFinished, RefreshBillboards)
        };
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // port is set only by InitWithMeshNode, so an enable before that skips everything; the
        // initialized flag limits InitializeShip to the first enable after it.
        if (port != null)
        {
            if (!initialized)
            {
                InitializeShip();
            }

            RefreshBillboards();
        }
    }

    private void InitializeShip()
    {
        // Empties every ship's containers and docks only the ship matching currentShipIndex, which
        // puts the port in the ship-present state.
        foreach (ShipController ship in ships)
        {
            ship.SetContainersLevel(0);
            if (currentShipIndex == ship.Index)
            {
                ship.Init(true);
                ShipInPort = true;
            }
            else
            {
                ship.Init(false);
            }
        }

        initialized = true;
    }

    private void OnDestroy()
    {
        // The static event holds a delegate to this instance, so the handler has to be removed
        // before the object goes away.
        ShipController.ShipArrived -= ShipArrived;
        EventManager.Instance.Unsubscribe(this);

        base.OnDestroy();
    }
    /// <summary>
    /// Runs on order completion and reads port.ShippedOrder.Cost, so the shipped order must already
    /// be recorded when that event arrives.
    /// </summary>
    private void RotateShips()
    {
        // If every ship matches the current index, the new index falls back to 0; if several ships
        // differ, the last one in the array wins.
        int oldIndex = 0;

        foreach (ShipController ship in ships)
        {
            // Each non-current ship is set up to arrive with empty containers, and ShipInPort
            // stays false until ShipArrived fires.
            if (ship.Index != currentShipIndex)
            {
                ship.Setup(true);
                ShipInPort = false;
                oldIndex = ship.Index;
                ship.SetContainersLevel(0);
            }
            else
            {
                ship.Setup(false);

                // When shipped, you increment all containers including the current one
                ship.SetContainersLevel(port.ShippedOrder.Cost.Collectibles.Count);
            }
        }

        FloatingTextBillboard.CreateAsBillboard("Shipped!", gameObject, GetTopPosition());

        // Example with ships 0 and 1 and current 0: ship 1 is set up to arrive, ship 0's
        // containers are filled to the shipped order's collectible count, and current becomes 1.
        currentShipIndex = oldIndex;
    }
    private void OnOrderShuffled(EventData data)
    {
        // While visiting, the delayed check is not scheduled, since CheckFulfilledOrders would
        // return early anyway.
        if (!GameController.Instance.VisitManager.IsVisiting)
        {
            PortOrderData hasOrder = data.Get<PortOrderData>("order");
            if (hasOrder != null)
            {
                // Time left until the shuffle ends; the recheck runs 0.2 s later so the order no
                // longer counts as shuffling, e.g. 10 s left gives a check at 10.2 s, and a
                // shuffle already over schedules nothing.
                float duration = (float)(hasOrder.ShuffleEndTime - NanoTime.CurrentTime);
                if (duration > 0)
                    ExecuteAfterSeconds(() =>
                    {
                        CheckFulfilledOrders();
                    }, duration + 0.2f);
            }
        }
        RefreshBillboards();
    }

    private void OnOrderCompleted(EventData data)
    {
        RotateShips();
        RefreshBillboards();
    }

    private void RefreshBillboards(EventData data = null)
    {
        SetupShipPin();
        CheckFulfilledOrders();
    }

    private void OnPortFeatureUnlocked(EventData data = null)
    {
        // Ignores every lock change until CruiserRequests is unlocked, then reacts only to the
        // event that unlocks that very feature, playing the arrival sound.
        if (!GameState.Instance.PlayerState.IsUnlocked(Feature.CruiserRequests))
        {
            return;
        }

        if (data == null)
        {
            logger.W("Some feature unlocked, but event data is null.");
            return;
        }

        Feature feature = data.Get<Feature>("feature");
        bool status = data.Get<bool>("status");
        if ((feature != Feature.CruiserRequests) || !status)
        {
            return;
        }

        SoundManager.Instance.PlaySoundEffect("mycity_cruiser_arrived");
        CheckFulfilledOrders(data);
    }

    private void CheckFulfilledOrders(EventData data = null)
    {
        // While the feature is locked or a visit is active, the pins are left exactly as they are.
        if (!GameState.Instance.PlayerState.IsUnlocked(Feature.CruiserRequests) || GameController.Instance.VisitManager.IsVisiting) return;

        UpdatePinVisibility();
    }
    public void UpdatePinVisibility()
    {
        List<PortOrderData> orders = port.Orders;
        bool fulfillable = false, unseen = false;
        if (orders.Count > 0)
        {
            // Fulfillable means an order can be paid now and is not shuffling; unseen means an
            // order not yet seen that cannot be paid yet, so one order counts for at most one of
            // the two.
            fulfillable = orders.Any(po => TransactionManager.Instance.CanTake(po.Cost) && !po.IsShuffling);
            unseen = orders.Any(po => !po.IsSeen && !po.IsShuffling && !TransactionManager.Instance.CanTake(po.Cost));
        }

        // Priority runs reward ready, then fulfillable, then unseen, then nothing, and every
        // branch after the first also needs the ship in port; the reward case swaps the order
        // billboard for the building's own HUD pin.
        if (ShipInPort && ShipRewardExists)
        {
            if (billboard != null)
            {
                billboard.UnregisterForHudTracking();
                billboard.Close();
            }

            RegisterForHudTracking(hudPinPrefabRewardReady);
        }
        else if (fulfillable && ShipInPort)
        {
            // Rebuilds only when there is no billboard or one of the other kind, so a complete
            // billboard already shown is kept rather than recreated on each refresh.
            if (billboard == null || billboard is PortOrderNewBillboard)
            {
                if (billboard != null && (billboard is PortOrderNewBillboard))
                {
                    billboard.UnregisterForHudTracking();
                    billboard.Close();
                }
                billboard = PortOrderCompleteBillboard.Create(this);
                MenuManager.Instance.BillboardManager.AddBillboardMenu(billboard);
                billboard.RegisterForHudTracking();
            }
            // Drops the building's own reward-ready HUD pin, which this branch replaces with the
            // billboard.
            UnregisterForHudTracking();

        }
        else if (unseen && ShipInPort)
        {
            // Mirrors the fulfillable branch with the two billboard kinds swapped.
            if (billboard == null || billboard is PortOrderCompleteBillboard)
            {
                if (billboard != null && (billboard is PortOrderCompleteBillboard))
                {
                    billboard.UnregisterForHudTracking();
                    billboard.Close();
                }
                billboard = PortOrderNewBillboard.Create(this);
                MenuManager.Instance.BillboardManager.AddBillboardMenu(billboard);
                billboard.RegisterForHudTracking();
            }
            UnregisterForHudTracking();
        }
        else
        {
            if (billboard != null)
            {
                billboard.UnregisterForHudTracking();
                billboard.Close();
            }
            UnregisterForHudTracking();
        }
    }

    private void SetupShipPin()
    {
        // Don't show your own ships when visiting
        if (GameController.Instance.VisitManager.IsVisiting) return;

        // With no shipped order both pins close, and the reward pin is also detached from the
        // building.
        if (port.ShippedOrder == null)
        {
            if (costPin != null)
            {
                costPin.Close();
                costPin = null;
            }
            if (rewardPin != null)
            {
                rewardPin.Close();
                DetachBillboard(rewardPin);
                rewardPin = null;
            }
        }
        else
        {
            // Pins are only rebuilt while no reward pin exists, so once the reward pin shows, this
            // branch changes nothing until the pin is cleared.
            if (rewardPin == null)
            {
                //Billboards for the boat:
                ShipController shipInPort = null;
                ShipController shipInDock = null;
                // The ship matching currentShipIndex counts as the ship in port and any other as
                // the docking one; with more than two ships the last other ship wins.
                foreach (ShipController ship in ships)
                {
                    if (currentShipIndex == ship.Index)
                    {
                        shipInPort = ship;
                    }
                    else
                    {
                        shipInDock = ship;
                    }
                }

                // After arrival the reward pin goes on the current ship and replaces the cost pin;
                // between RotateShips and ShipArrived the other ship carries the shipped order's
                // cost.
                if (shipInPort != null && ShipInPort)
                {
                    if (costPin != null)
                    {
                        costPin.Close();
                        costPin = null;
                    }
                    // OnCollect is handed to the pin as its collect callback.
                    rewardPin = RewardBillboard.Create(shipInPort.GetPinHolderObject(), port.ShippedOrder.Reward.GetResourceMap(), OnCollect, this);
                    rewardPin.WithCollectSound("mycity_collect_reward");
                    rewardPin.DoTheBajadera();
                    MenuManager.Instance.BillboardManager.AddBillboardMenu(rewardPin);
                    AttachBillboard(rewardPin);
                }
                if (shipInDock != null && !ShipInPort && costPin == null)
                {
                    costPin = CostBillboard.Create(shipInDock.GetPinHolderObject(), port.ShippedOrder.Cost.GetResourceMap());
                    MenuManager.Instance.BillboardManager.AddBillboardMenu(costPin);
                }
            }
        }
    }

    private void OnCollect()
    {
        // OnSucceededCollecting is passed to StateManager as the success callback.
        StateManager.Instance.CollectPortOrder(OnSucceededCollecting);
    }

    private void OnSucceededCollecting(ResourceDictionary reward)
    {
        // The animation is built first because it reads rewardPin's layout, which the following
        // SetupShipPin call may close and clear.
        AnimationData.Create(reward, rewardPin.ResourceLayout.GetViewportPositions()).Play();
        SetupShipPin();
        UpdatePinVisibility();
    }

    private void ShipArrived()
    {
        // The sound plays only when the ship changes from absent to present, so repeated arrival
        // events stay silent.
        bool shipWasInPort = this.ShipInPort;

        this.ShipInPort = true;
        SetupShipPin();
        if (!shipWasInPort)
        {
            SoundManager.Instance.PlaySoundEffect("mycity_cruiser_arrived");
        }
        RefreshBillboards();
        RefreshViewportVisibility();
    }

    protected override void HandleTap()
    {
        HandleNormalTap();
    }

    protected override void HandleVirtualTap()
    {
        // Virtual taps never collect directly; they open the port menu showing the reward first.
        HandleNormalTap(true);
    }

    protected void HandleNormalTap(bool collectRewardFirst = false)
    {
        if (GameState.Instance.PlayerState.IsUnlocked(Feature.CruiserRequests))
        {
            // A real tap with the ship in port and a shipped order collects through the reward pin
            // instead of opening the menu.
            if (ShipInPort && port.ShippedOrder != null && !collectRewardFirst)
            {
                CollectReward();
            }
            else
            {
                PortMenu portMenu = PortMenu.Create();
                if (portMenu != null)
                {
                    if (collectRewardFirst)
                    {
                        portMenu.OpenOrderWithRewardFirst();
                    }

                    MenuManager.Instance.ShowMenu(portMenu, MenuManager.MenuDisplayMode.Single);
                }
            }
        }
        else
        {
            int level;
            // Falls back to a generic message when Parameters reports no unlock level.
            if (Parameters.Instance.GetLevelForFeatureIfApplicable(Feature.CruiserRequests, out level))
            {
                // Shows the level that Parameters reports, as the other lock texts do.
                FloatingTextBillboard.CreateAsBillboard("Reach level " + level + " to unlock!", gameObject, GetTopPosition());
            }
            else
            {
                FloatingTextBillboard.CreateAsBillboard("Play more to unlock!", gameObject, GetTopPosition());
            }
        }
    }

    //Animation
    public void SummonShip()
    {
        // Only the current ship plays its arrival, and the other ships are left as they are.
        foreach (ShipController ship in ships)
        {
            if (currentShipIndex == ship.Index)
            {
                ship.InitArrived();
            }
        }
    }

    public void CollectReward()
    {
        // Does nothing until SetupShipPin has created the reward pin.
        if (rewardPin != null)
        {
            rewardPin.OnCollectClicked();
        }
    }
}
