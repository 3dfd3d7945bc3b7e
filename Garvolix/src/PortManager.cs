using System.Collections.Generic;

/// <summary>
/// Keeps the port's ship orders topped up to the level limit (portOrderLimitForLevel), as
/// AirportManager does for airport orders. Orders are started through StateManager.StartPortOrder.
/// </summary>
public class PortManager : IEventListener
{
    private readonly PortState state;
    private readonly GameState gameState;

    public PortManager(GameState gameState)
    {
        this.gameState = gameState;
        this.state = gameState.TasksState.Port;
    }

    public static PortManager Instance { get { return GameController.Instance.PortManager; } }

    public void Init()
    {
        Refresh();
        EventManager.Instance.Subscribe(this);
    }

    public void Clean()
    {
        EventManager.Instance.Unsubscribe(this);
    }

    /// <summary>
    /// Does nothing until the feature is unlocked; then fills the orders up to the level limit.
    /// If the count already meets or exceeds it, nothing is created.
    /// </summary>
    public void Refresh()
    {
        if (!gameState.PlayerState.IsUnlocked(Feature.CruiserRequests))
        {
            return;
        }

        for (int i = state.Orders.Count; i < Parameters.Instance.GetPortOrderLimitForLevel(gameState.PlayerState.Level); i++)
        {
            StateManager.Instance.StartPortOrder();
        }
    }

    private void OnRefreshEvent(EventData data)
    {
        Refresh();
    }

    public List<EventSubscription> GetSubscriptions()
    {
        return new List<EventSubscription>() {
            EventSubscription.Create(GameEvent.LevelUp, OnRefreshEvent),
            EventSubscription.Create(GameEvent.FeatureLockChanged, OnRefreshEvent),
        };
    }
}
