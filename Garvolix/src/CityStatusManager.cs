using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manager for the city status (town 1 |2|3 etc)
/// </summary>
[System.Serializable]
public class CityStatusManager : IEventListener
{   
    /// <summary>
    /// Reference to state manager
    /// </summary>
    private StateManager stateManager;
    /// <summary>
    /// Reference to game state
    /// </summary>
    private GameState gameState;
    /// <summary>
    /// Current status
    /// </summary>
    private CityStatusProfile currentStatus;

    /// <summary>
    /// List of subscriptions for this class - is dynamically changed based on conditions in the city status
    /// </summary>
    private List<EventSubscription> subscriptions = new List<EventSubscription>();

    /// <summary>
    /// Accesser to get an instance of this singleton
    /// </summary>
    public static CityStatusManager Instance
    {
        get
        {
            return GameController.Instance.CityStatusManager;
        }
    }
    public CityStatusManager(StateManager sm)
    {
        stateManager = sm;
        this.gameState = sm.GameState;
        this.currentStatus = gameState.CityState.CityStatus;

        // Subscriptions come from the current status's prerequisites and are rebuilt whenever the
        // status changes.
        Subscribe();
    }

    /// <summary>
    /// Called from game controller after all components are initialized and started
    /// </summary>
    public void Init()
    {
        // Check if we are qualified to upgrade now (or multiple times) straight away
        // on load without triggering any event for the event manager yet
        CheckForFulfillment(GameEvent.None);	 
    }

    /// <summary>
    /// Called from game controller before cleaning up all stuff
    /// </summary>
    public void Clean()
    {
        EventManager.Instance.Unsubscribe(this);
    }

    /// <summary>
    /// Required for IListener inteface
    /// </summary>
    public List<EventSubscription> GetSubscriptions()
    {
        return subscriptions;
    }

    /// <summary>
    /// Called when we should check if a condition has been met
    /// </summary>
    /// <param name="ge"></param>
    private void CheckForFulfillment(GameEvent ge)
    {
        // A flag used to display only the first popup - in case the player gets enough population
		// to go through multiple upgrades in a row, only the first popup needs to show up.
        bool firstPopup = true;
        bool didReachStatus = false;
		
        // Loops so that one check can go up several statuses; it stops at the last status or at
        // the first unmet prerequisite.
        while (currentStatus.IsUpgradeable && currentStatus.Prerequisites.IsFulfilled())
        {
			StateManager.Instance.UpgradeCityStatus();
            // The status is read back after each upgrade, because the loop condition must test the
            // new status's prerequisites.
            currentStatus = gameState.CityState.CityStatus;

            didReachStatus = true;
            if (firstPopup)
            {
                MenuManager.Instance.ShowMenu(CityStatusPopup.Create(gameState.CityState.CityStatus), MenuManager.MenuDisplayMode.Queued);
                firstPopup = false;
            }

            // Buildings unlocked at each new status level are marked and given popups, even though
            // only the first status popup is shown.
            GameController.Instance.CityManager.MarkUnlockedBuildingsForCondition<CityStatusCondition>(
				GameProfile.Instance.GetCityStatusLevelForProfileId(currentStatus.ProfileId)
			);
        }

        if (didReachStatus)
        {
            // the profile has changed, lets update our subscriptions
            Subscribe();
        }

        if (ge != GameEvent.None)
        {
            UpdateHUD(didReachStatus);
        }
    }

    /// <summary>
    /// Called to clear the HUD from any new status marks
    /// </summary>	
	public void ClearHUD()
	{
		UpdateHUD(newReached: false, clear: true);
	}

    /// <summary>
    /// Internal method to update the city status HUD button
    /// </summary>
    /// <param name="newReached"></param>
    /// <param name="clear"></param>
    private void UpdateHUD(bool newReached = false, bool clear = false)
    {
        HudMainMenu hud = MenuManager.Instance.HudMenu as HudMainMenu;
        if (hud != null)
        {
            hud.CityStatusButton.RefreshMarkers(gameState, newReached, clear);
        }
    }

    /// <summary>
    /// Subscribe to the events in the conditions of the current status profile
    /// </summary>
    private void Subscribe()
    {
        // Old subscriptions are dropped first so that events from the previous status stop
        // triggering checks.
        EventManager.Instance.Unsubscribe(this);
        subscriptions.Clear();
        foreach (ICondition condition in currentStatus.Prerequisites)
        {
            if (condition.Event == GameEvent.CityWorthChanged)
            {
                // CityWorthChanged is registered with PlayerState as the third argument; all other
                // events use the state manager.
                subscriptions.Add(EventSubscription.Create(condition.Event, EventReceived, stateManager.GameState.PlayerState));
            }
            else
            {
                subscriptions.Add(EventSubscription.Create(condition.Event, EventReceived, stateManager));
            }
        }

        // Subscribing is deferred to the end of the frame, so the list can be rebuilt while an
        // event is being dispatched.
        NanoScheduler.ExecuteAtTheEndOfFrame(() =>
        {
            EventManager.Instance.Subscribe(this);
        });
    }

    /// <summary>
    /// Called when we have received an event from the event manager
    /// </summary>
    /// <param name="data"></param>
    private void EventReceived(EventData data)
    {
        CheckForFulfillment(data.Type);
    }
}
