using System.Collections.Generic;

/// <summary>
/// Side effects of the player's level: when experience raises the level it generates the new
/// levels' rewards, announces the level-up and queues the level-up popup; when the popup's reward
/// is collected it unlocks the features of featureUnlocks up to the collected level and any free
/// automatic extension.
/// </summary>
public class PlayerManager : IEventListener
{
    private readonly StateManager stateManager;
    private readonly GameState gameState;
    private int knownLevel;

    public PlayerManager(StateManager sm)
    {
        stateManager = sm;
        gameState = sm.GameState;
    }

    public void Init()
    {
        knownLevel = gameState.PlayerState.Level;
        gameState.PlayerState.PlayerLevelChanged += OnPlayerLevelChanged;
        EventManager.Instance.Subscribe(this);

        // Features of the levels already collected (level 1 for a new game) are unlocked at start.
        UnlockFeaturesForLevel(gameState.PlayerState.LastCollectedLevel);

        // A level reached but not collected before the last session ended shows its popup again.
        if (gameState.PlayerState.LastCollectedLevel < gameState.PlayerState.Level)
        {
            GenerateRewards(gameState.PlayerState.LastCollectedLevel + 1, gameState.PlayerState.Level);
            ShowLevelUpPopup();
        }
    }

    public void Clean()
    {
        gameState.PlayerState.PlayerLevelChanged -= OnPlayerLevelChanged;
        EventManager.Instance.Unsubscribe(this);
    }

    private void OnPlayerLevelChanged()
    {
        int level = gameState.PlayerState.Level;
        if (level <= knownLevel)
        {
            knownLevel = level;
            return;
        }

        GenerateRewards(knownLevel + 1, level);
        knownLevel = level;

        EventManager.Instance.CallEvent(EventData.Create(GameEvent.LevelUp, stateManager).Add("level", level));

        ShowLevelUpPopup();
    }

    private void GenerateRewards(int fromLevel, int toLevel)
    {
        for (int i = fromLevel; i <= toLevel; i++)
        {
            stateManager.GenerateLevelUpReward(i);
        }
    }

    /// <summary>
    /// An open popup follows the level itself (LevelUpPopup.OnLevelChanged), so only one is queued.
    /// </summary>
    private void ShowLevelUpPopup()
    {
        if (!LevelUpPopup.Active && MenuManager.Instance != null)
        {
            MenuManager.Instance.ShowMenu(LevelUpPopup.Create(gameState.PlayerState), MenuManager.MenuDisplayMode.Queued);
        }
    }

    private void OnLevelUpRewardCollected(EventData data)
    {
        UnlockFeaturesForLevel(gameState.PlayerState.LastCollectedLevel);
    }

    private void UnlockFeaturesForLevel(int level)
    {
        foreach (Feature feature in Parameters.Instance.GetFeaturesForLevel(level))
        {
            stateManager.SetFeatureLockState(feature, true, true);
        }
    }

    /// <summary>
    /// Expands every automatic extension that is not unlocked yet, has its requirement fulfilled
    /// and costs nothing.
    /// </summary>
    public void CheckForAutomaticExtensionUnlock()
    {
        List<Profile> extensions = GameProfile.Instance.GetAllProfiles<ExtensionProfile>();

        foreach (ExtensionProfile profile in extensions)
        {
            if (profile.Style == ExtensionProfile.ExtensionStyle.Automatic &&
                !gameState.LevelState.UnlockedExtensions.Contains(profile) &&
                profile.Requirement.IsFulfilled() &&
                profile.Cost.Generate().IsEmpty())
            {
                stateManager.Expand(profile, true, OnExtensionSuccess, null);
            }
        }
    }

    private static void OnExtensionSuccess(ExtensionProfile profile)
    {
        LevelController controller = LevelController.Instance;
        if (controller == null)
            return;

        LevelTouchController.Instance.CameraController.RefreshPivotBounds(controller.GetCameraPivotBounds());

        ExtensionController toRemove = null;
        foreach (ExtensionController extension in controller.Grid.Extensions)
        {
            if (extension.Profile.ProfileId == profile.ProfileId)
            {
                toRemove = extension;
                break;
            }
        }
        if (toRemove != null)
            controller.RemoveExtension(toRemove);

        // Extensions that this one unlocks refresh their state so their availability updates.
        foreach (ExtensionController extension in controller.Grid.Extensions)
        {
            if (extension.Profile.UnlockingExtensions.Contains(profile.ProfileId))
                extension.RefreshState();
        }

        SoundManager.Instance.PlaySoundEffect("mycity_expand", false);
    }

    public List<EventSubscription> GetSubscriptions()
    {
        return new List<EventSubscription>() {
            EventSubscription.Create(GameEvent.LevelUpRewardCollected, OnLevelUpRewardCollected),
        };
    }
}
