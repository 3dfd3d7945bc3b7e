/*
 * Keeps the airport's standard and timed order lists filled up to the limits for the player's
 * level, replaces timed orders once they expire, and opens automatic map extensions that have
 * become free. Init runs all three checks once and subscribes to level-up, construction and
 * order-completed events, which re-run the relevant check. Expiry checks hold at most one
 * scheduled coroutine, which reschedules itself for the nearest remaining end time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AirportManager : IEventListener {
    private readonly AirportState state;
    private readonly GameState           gameState;

    /// <summary>
    /// The pending expiry callback, stopped and replaced on every CheckForExpiry call.
    /// </summary>
    IEnumerator expiryEnum;

    public AirportManager(GameState gameState) {
        this.gameState = gameState;
        this.state = gameState.TasksState.Airport;
    }

    public static AirportManager Instance { get { return GameController.Instance.AirportManager; } }

    public void Init() {
        CreateMoreOrdersIfNecessary();
        CheckForAutomaticExtensionUnlock();
        CheckForExpiry();

        EventManager.Instance.Subscribe(this);
    }

    public void Clean() {
        EventManager.Instance.Unsubscribe(this);
    }

    private void OnLevelUp(EventData data) {
        CreateMoreOrdersIfNecessary();
    }

    private void OnAirportOrderCompleted(EventData data) {
        CheckForExpiry();
    }

    public void Update() {
        CreateMoreOrdersIfNecessary();
    }

    private void OnBuildingConstructionStarted(EventData data) {
        CheckForAutomaticExtensionUnlock();
    }

    /// <summary>
    /// Orders are only created while the AirportRequests feature is unlocked and the airport has
    /// been opened.
    /// </summary>
    private void CreateMoreOrdersIfNecessary() {
        if (!gameState.PlayerState.IsUnlocked(Feature.AirportRequests) || !state.AirportOpened) {
            return;
        }

        GenerateOrdersNormally();
    }

    private void GenerateOrdersNormally() {
        // Starts one order for each missing slot; with 2 standard orders and a limit of 5, three
        // standard orders are started.
        for (int i = state.CountStandardOrders(); i < Parameters.Instance.GetAirportOrderLimit(gameState.PlayerState.Level); i++) {
            StateManager.Instance.StartAirportOrder(false, -1, false);
        }

        for (int i = state.CountTimedOrders(); i < Parameters.Instance.GetAirportTimedOrderLimit(gameState.PlayerState.Level); i++) {
            StateManager.Instance.StartAirportOrder(true, -1, false);
        }

        CheckForExpiry();
    }

    /// <summary>
    /// An extension opens on its own only when it is automatic, not already unlocked, its
    /// requirement is fulfilled and its generated cost is empty.
    /// </summary>
    private void CheckForAutomaticExtensionUnlock() {
        List<Profile> extensions = GameProfile.Instance.GetAllProfiles<ExtensionProfile>();

        foreach (ExtensionProfile profile in extensions) {
            if (profile.Style == ExtensionProfile.ExtensionStyle.Automatic &&
                !gameState.LevelState.UnlockedExtensions.Contains(profile)) {
                if (profile.Requirement.IsFulfilled()) {
                    if (profile.Cost.Generate().IsEmpty()) {
                        StateManager.Instance.Expand(profile, true, OnExtensionSuccess, null);
                    }
                }
            }
        }
    }

    /// <summary>
    /// After a successful expansion, the camera bounds are widened, the scene object of the opened
    /// extension is removed, and any extension that lists it in UnlockingExtensions refreshes its
    /// state.
    /// </summary>
    private static void OnExtensionSuccess(ExtensionProfile profile) {
        LevelController controller = LevelController.Instance;

        LevelTouchController.Instance.CameraController.RefreshPivotBounds(controller.GetCameraPivotBounds());

        ExtensionController toDestroy = null;

        foreach (ExtensionController extension in controller.Grid.Extensions) {
            if (extension.Profile.ProfileId != profile.ProfileId) {
                continue;
            }

            toDestroy = extension;

            break;
        }

        controller.RemoveExtension(toDestroy);

        foreach (ExtensionController extension in controller.Grid.Extensions) {
            if (extension.Profile.UnlockingExtensions.Contains(profile.ProfileId)) {
                extension.RefreshState();
            }
        }

        SoundManager.Instance.PlaySoundEffect("mycity_expand", false);
    }

    public void CheckForExpiry() {
        // The earlier timer is cancelled first, also when the feature is locked, so no stale check
        // fires later.
        if (expiryEnum != null) {
            NanoScheduler.Instance.StopCoroutine(expiryEnum);
            expiryEnum = null;
        }

        if ( !gameState.PlayerState.IsUnlocked(Feature.AirportRequests) || !state.AirportOpened ) {
            return;
        }

        float minTimeToExpiry = float.MaxValue;
        long now = NanoTime.CurrentTime;

        // Iterates a copy because shuffling an order can change state.Orders; the index passed to
        // ShuffleAirportOrder is the position in that copy.
        var orders = new List<AirportOrderData>(state.Orders);
        for (var i = 0; i < orders.Count; i++) {
            var i1 = i;
            var order = orders[i];
            if (!order.IsTimed) {
                continue;
            }

            // Orders already past their end are shuffled right away and do not count towards the
            // next timer; for end times 30 and 90 after now, the next check is scheduled in 30.
            float timeToExpiry = order.OrderEndTime - now;

            if (timeToExpiry <= 0) {
                StateManager.Instance.ShuffleAirportOrder(i1, true);
            }
            else if (timeToExpiry < minTimeToExpiry) {
                minTimeToExpiry = timeToExpiry;
            }
        }

        // Nothing is scheduled when no timed order is still running.
        if (minTimeToExpiry < float.MaxValue) {
            expiryEnum = NanoScheduler.ScheduleIn(CheckForExpiry, minTimeToExpiry);
        }
    }

    /// <summary>
    /// Builds a new list of subscriptions on each call.
    /// </summary>
    public List<EventSubscription> GetSubscriptions() {
        return new List<EventSubscription>() {
            EventSubscription.Create(GameEvent.LevelUp, OnLevelUp),
            EventSubscription.Create(GameEvent.BuildingConstructionStarted, OnBuildingConstructionStarted),
            EventSubscription.Create(GameEvent.AirportOrderCompleted, OnAirportOrderCompleted)
        };
    }
}
