/*
 * Ends each business building's timed buffs at their end time by running one coroutine per buff
 * that calls StateManager's BuffExpired. The constructor subscribes straight away to buff-started
 * and buff-renewed events, and Init schedules every buff already on the level. Buffs are keyed in
 * a dictionary, so scheduling a buff again replaces its earlier timer; Reset and Clean stop them
 * all.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class BusinessBuffManager : IEventListener
{
    private StateManager sm;

    public NanoLog logger = NanoLog.CreateLogger("BusinessBuffMgr", Color.cyan);

    /// <summary>
    /// Maps each scheduled buff to the coroutine that will end it.
    /// </summary>
    private Dictionary<BusinessBuff, IEnumerator> activeBuffs = new Dictionary<BusinessBuff, IEnumerator>();

    public BusinessBuffManager(StateManager sm) {
        this.sm = sm;
        SubscribeToEvents();
    }

    public static BusinessBuffManager Instance { get { return GameController.Instance.BusinessBuffManager; } }

    public void Init() {
        RefreshBuffs(sm.GameState);
    }

    public void Clean() {
        Reset();

        EventManager.Instance.Unsubscribe(this);
    }

    private readonly List<EventSubscription> subscriptions = new List<EventSubscription>();

    public List<EventSubscription> GetSubscriptions() {
        return subscriptions;
    }

    private void SubscribeToEvents() {
        subscriptions.Add(EventSubscription.Create(GameEvent.BuffStarted, OnBuffAppliedToBuilding, -1, sm));
        subscriptions.Add(EventSubscription.Create(GameEvent.BuffRenewed, OnBuffAppliedToBuilding, -1, sm));

        EventManager.Instance.Subscribe(this);
    }

    private void OnBuffAppliedToBuilding(EventData data) {
        BusinessBuff buff = data.Get<BusinessBuff>("buffs");

        if (buff == null) {
            return;
        }

        EnqueueStandard(buff);
    }

    private void RefreshBuffs(GameState gs) {
        Reset();

        var businesses = gs.LevelState.GetAllLevelObjectsWithType<BusinessBuildingState>();
        foreach (BusinessBuildingState bbs in businesses) {
            if (bbs.BuffList == null) {
                // Skips a building without a buff list and goes on with the next one.
                continue;
            }
            for (var i = 0; i < bbs.BuffList.Count; i++) {
                var buff = bbs.BuffList[i];
                if (buff != null) {
                    EnqueueStandard(buff);
                }
            }
        }
    }

    /// <summary>
    /// Permanent buffs get no timer; a buff that has already ended is expired at once instead of
    /// being scheduled.
    /// </summary>
    private void EnqueueStandard(BusinessBuff buff) {
        if (buff.Profile.IsPermanent) {
            return;
        }

        if (buff.IsEnded) {
            EndBuff(buff);
        } else {
            Enqueue(buff, EndBuff);
        }
    }

    /// <summary>
    /// Re-enqueuing the same buff stops the earlier coroutine and replaces its dictionary entry.
    /// </summary>
    private void Enqueue(BusinessBuff buff, Action<BusinessBuff> onFinish) {
        if (buff == null) {
            return;
        }

        Dequeue(buff);

        // The callback captures this buff so that the coroutine ends exactly the buff it was
        // created for.
        IEnumerator c = TriggerLater(() => onFinish(buff), buff.EndTime);

        activeBuffs[buff] = c;

        NanoScheduler.Instance.StartCoroutine(c);
    }

    private void Dequeue(BusinessBuff buff) {
        if (activeBuffs.ContainsKey(buff)) {
            IEnumerator c = activeBuffs[buff];

            if (c != null) {
                NanoScheduler.Instance.StopCoroutine(c);
            }
        }

        activeBuffs.Remove(buff);
    }

    public void Reset() {
        // Iterates a copy because Dequeue removes entries, and changing a Dictionary while
        // enumerating it throws.
        Dictionary<BusinessBuff, IEnumerator> copy = new Dictionary<BusinessBuff, IEnumerator>(activeBuffs);
        foreach (KeyValuePair<BusinessBuff, IEnumerator> pair in copy) {
            Dequeue(pair.Key);
        }
    }

    private IEnumerator TriggerLater(Action action, double triggerTime) {
        // Waits in real time for the remaining seconds, then polls each frame until the game clock
        // has actually passed the trigger time, so a wait that ends early does not end the buff
        // too soon.
        yield return new WaitForSecondsRealtime((float) (triggerTime - NanoTime.CurrentTime));

        while (triggerTime > NanoTime.CurrentTime) {
            yield return null;
        }

        if (action != null) {
            action.Invoke();
        }
    }

    private void EndBuff(BusinessBuff buff) {
        // A buff whose building can no longer be found is left as it is.
        BusinessBuildingState state = sm.GameState.LevelState.GetBuildingForBuff(buff);

        if (state == null) {
            return;
        }

        sm.BuffExpired(state, buff);
    }

    public void RenewBuff(BusinessBuff buff) {
        BusinessBuildingState state = sm.GameState.LevelState.GetBuildingForBuff(buff);

        if (state == null) {
            return;
        }

        // Restarts the buff from the current time; it is only renewed when a building still owns
        // it.
        buff.RenewBuff(NanoTime.CurrentTime);
    }
}
