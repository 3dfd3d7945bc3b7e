/*
 * Places the visit gift chest in the level and shows it only during a visit with a collectible
 * gift. Awake subscribes to the level-loaded and chest-collected events. Each level load stores
 * the loaded game state, makes sure the chest's collectibles exist and reloads the model, which
 * refreshes visibility and colliders. Tapping opens the chest popup, or shows floating text when
 * no gift is collectable.
 */
using System.Collections.Generic;
using UnityEngine;

public class TreasureChestController : LevelObjectController, IEventListener 
{
    private bool isInitialised;
    private GameState gameState;

    [SerializeField] private GameObject main;

    private List<EventSubscription> subs = new List<EventSubscription>();


    #region IEventListener Interface

    public List<EventSubscription> GetSubscriptions() { return subs; }

    public override bool IsStatic { get { return true; } }

    #endregion

    #region LevelObjectController Overrides

    private void Awake() 
    {
		meshNode = main;

		subs.Add(EventSubscription.Create(GameEvent.LevelSaveGamePartLoaded, OnLevelLoading));
        subs.Add(EventSubscription.Create(GameEvent.VisitChestCollected, OnVisitChestCollected));
        // Registers this listener. EventManager reads subs through GetSubscriptions, so both
        // entries are added first.
        EventManager.Instance.Subscribe(this);
		
    }

    void OnLevelLoading(EventData data)
    {
        // Adds the chest to the level on the first load only, not again on later loads.
        if (!isInitialised)
        {
            LevelController.Instance.AddChildObject(this);
            isInitialised = true;
        }

        // Store off event data
        gameState = data.Get<GameState>("gameState");
        // Generates the chest contents when a gift is collectable but none exist yet.
        if(GameState.Instance.PlayerVisitState.IsVisitGiftCollectable && GameState.Instance.PlayerVisitState.VisitChestGeneratedCollectibles == null)
        {
            StateManager.Instance.GenerateVisitChestCollectibles();
        }

        // Reload the model after initiation
        ReloadModel();

    }

    void OnVisitChestCollected(EventData data)
    {
        RefreshVisibility();
    }

    protected override void ReloadModel() 
    {
        RefreshVisibility();
        ReloadColliders();
    }

    public void RefreshVisibility()
    {
        // Hidden until a load has stored gameState, and after that shown only during a visit with
        // a collectible gift.
        SetVisibility(gameState != null && GameController.Instance.VisitManager.IsVisiting && GameState.Instance.PlayerVisitState.IsVisitGiftCollectable);
    }

    private void SetVisibility(bool visible)
    {
        // Toggles the whole object, not just the model.
        gameObject.SetActive(visible);
    }


    public override void OnDestroy() 
    {
		EventManager.Instance.Unsubscribe(this);
    }

    public override void OnVisitTap()
    {
        if (GameState.Instance.PlayerState.VisitState.IsVisitGiftCollectable)
        {
            MenuManager.Instance.ShowMenu(VisitChestPopup.Create());
        }
        else
        {
            FloatingTextBillboard.CreateAsBillboard("Hyuck hyuck hyuck! Foiled again!", gameObject, GetTopPosition());
        }
    }

    #endregion
}
