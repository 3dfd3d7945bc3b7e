/*
 * Hides a sign once a given extension is unlocked. Each time a level save part loads, it reads the
 * game state and shows the sign only if no unlocked extension matches UnlockExtensionId. The first
 * load also registers the sign with the level controller and subscribes to Expand events, which
 * hide it when the matching profile expands. Both subscriptions are removed on destroy.
 */
using UnityEngine;

public class VipSignController : LevelObjectController
{
    public GameObject mainObject;

    public int UnlockExtensionId;
    private GameState gameState;
    bool isInitialised = false;
    bool isVisible = true;
    private EventSubscription levelLoadingSubscription;
    private EventSubscription expandSubscription;

    public override bool IsStatic => true;

    void Awake()
    {
        levelLoadingSubscription = EventSubscription.Create(GameEvent.LevelSaveGamePartLoaded, OnLevelLoading);
        EventManager.Instance.Subscribe(levelLoadingSubscription);
    }

    void OnLevelLoading(EventData data)
    {
        // Registration and the Expand subscription happen only on the first load, so repeated
        // loads neither add the object again nor subscribe twice.
        if (!isInitialised)
        {
            LevelController.Instance.AddChildObject(this);
            isInitialised = true;
            expandSubscription = EventSubscription.Create(GameEvent.Expand, OnExpand);
            EventManager.Instance.Subscribe(expandSubscription);
        }

        gameState = data.Get<GameState>("gameState");

        ReloadModel();
    }

    void OnExpand(EventData data)
    {
        int profileId = data.Get<int>("profileId");
        if (profileId == UnlockExtensionId)
        {
            SetVisibility(false);
        }
    }

    protected override void ReloadModel()
    {
        // meshNode must point at mainObject before visibility is refreshed, because SetVisibility
        // switches meshNode on and off.
        meshNode = mainObject;

        RefreshVisibility();
        ReloadColliders();
    }

    void RefreshVisibility()
    {
        if (gameState != null)
        {
            LevelState _level = gameState.LevelState;
            // The sign stays visible only while no unlocked extension has a ProfileId equal to
            // UnlockExtensionId.
            bool unlocked = _level.UnlockedExtensions.Exists(x => x.ProfileId == UnlockExtensionId);
            SetVisibility(!unlocked);
        }
        else
        {
            logger.W("VipSignController:CheckVisibility - missing gameState");
        }
    }

    void SetVisibility(bool visible)
    {
        isVisible = visible;
        meshNode.SetActive(isVisible);
    }

    public override void OnDestroy()
    {
        if (levelLoadingSubscription != null)
        {
            EventManager.Instance.Unsubscribe(levelLoadingSubscription);
        }
        if (expandSubscription != null)
        {
            EventManager.Instance.Unsubscribe(expandSubscription);
        }
    }
}
