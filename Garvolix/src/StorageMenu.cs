using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using NanoUtils;

/// <summary>
/// Storage menu.
/// </summary>
/// <remarks>
/// There are two stories here, ones more relevant than the other.
/// The first: the StorageMenu actually works as a unique class that holds two "tabs," one for upgrading capacity and
/// another for using an existing collectible.
/// The second: since the "upgrade" tab can also be used by itself (for example, when the Storage gets full, or inside
/// the Market for the unbox animation), it's been fitted as it's own class so that it can be used elsewhere.
/// </remarks>
public class StorageMenu : BaseMenu, ILinkedMenu
{
    [Header("Header")]
    [SerializeField] Text capacityText = null;
    [SerializeField] GameObject pointerRotator = null;

    [Header("Tabs")]
    [SerializeField] CollectibleMenuTab[] tabs = null;

    [SerializeField] Button marketButton = null;
    [SerializeField] Image marketButtonImage = null;

    private GameState state;
    private CollectibleMenuTab openTab;

    private bool openOnUpgrade;

    /// <summary>
    /// Factory method.
    /// </summary>
    /// <remarks>
    /// A five-minute recap on the BaseMenu load-and-instantiate pattern.
    /// When the function is called, BaseMenu.Load<YourMenu> is called, and only asks for an instantiation of your menu.
    /// That instantiation will just return the menu.
    /// Once that's done, BaseMenu has the menu successfully instantiated, along with a nice result to hold while
    /// the magic happens.
    /// Magic happening at this case meaning BaseMenu listening to the MenuHandler, that will do stuff then call
    /// Initialize() without your intervention.
    /// </remarks>
    public static StorageMenu Create()
    {
        return Load<StorageMenu>();
    }

    /// <summary>
    /// Creates the menu and opens the tab where upgrade is available.
    /// </summary>
    /// <remarks>
    /// It's worth noticing what is happening here.
    /// It's not "loading the menu with the counter tab", but giving it such an orientation,
    /// that on initialization, picks the upgrade tab instead of the standard one.
    /// This is helpful because abstracting Initialize() in BaseMenu means we cannot simply executed it here, because
    /// by the time Create is returning (and therefore this method, returning itself), Initialize() wouldn't have been
    /// called yet.
    /// </remarks>
    public static StorageMenu CreateWithTab<T>() where T : CollectibleMenuTab
    {
        // Load only requests the instance; Initialize runs later, so the flag is stored here and
        // read there. T is not consulted: any tab type sets the same upgrade flag.
        StorageMenu menu = Load<StorageMenu>();
        menu.openOnUpgrade = true;
        return menu;
    }

    /// <inheritdoc />
    public ILinkedMenu CreateLinked()
    {
        return StorageMenu.Create();
    }

    /// <inheritdoc />
    protected override void Initialize()
    {
        state = GameState.Instance;

        for (var i = 0; i < tabs.Length; i++)
        {
            // Every tab is initialised before any is shown or subscribed to, so the GetTab calls
            // below see prepared tabs.
            tabs[i].Init(state, null);
        }

        // Set Market button up with what it's state is.

        MarketBuildingController market = LevelController.Instance.Grid.GetFirstLevelObjectWithType<MarketBuildingController>();
        // The Market shortcut needs the feature unlocked and the first Market on the grid both
        // powered and opened; with no Market placed it stays dimmed.
        bool canAccess = state.PlayerState.IsUnlocked(Feature.Market) && market != null && market.State.IsPowered && market.State.IsOpened;
        marketButtonImage.DOColor(
            canAccess ? new Color(1f, 1f, 1f, 1f) : new Color(1f, 1f, 1f, 0.6f),
            0.2f
        );
        // The button stays clickable when dimmed; only its colour and material show whether the
        // Market is reachable.
        marketButton.image.material = canAccess
            ? null
            : NanoUtils.Utility.GreyscaleUIMaterial;

        RefreshStorageCapacityDial();

        // Subscribe to events

        GetTab<CollectibleMenuUpgradeTab>().OnStorageUpgradeSuccessful += OnStorageUpgraded;
        GetTab<CollectibleMenuUpgradeTab>().OnCollectibleBought += OnUpgradeCollectibleBought;

        // Falls back to the storage tab when storage cannot be upgraded further, even if the
        // upgrade tab was requested.
        if (openOnUpgrade && state.CityState.StorageLevel.IsUpgradeable)
        {
            SelectTab<CollectibleMenuUpgradeTab>();
            GetTab<CollectibleMenuUpgradeTab>().AnimateUpgradeButton();
        }
        else
        {
            SelectTab<CollectibleMenuStorageTab>();
        }
    }

    /// <summary>
    /// Refreshes the storage capacity dial.
    /// </summary>
    private void RefreshStorageCapacityDial()
    {
        int storageLimit = GameState.Instance.CityState.StorageLevel.Limit;
        int numberOfCollectibles = GameState.Instance.CityState.NumberOfCollectibles();
        capacityText.text = string.Format("Capacity: {0:n0}/{1:n0}", numberOfCollectibles, storageLimit);
        // A zero limit makes this a float division by zero (infinity or NaN), which SetPointer
        // then clamps.
        SetPointer((float)numberOfCollectibles / (float)storageLimit);
    }

    /// <summary>
    /// Sets the image pointer to the corresponding amount of storage left.
    /// </summary>
    private void SetPointer(float percentage)
    {
        // The pointer sweeps 28 degrees in total: empty rotates to +14, half full to 0, full to
        // -14.
        float start = 28f;
        // Clamping keeps an over-full storage at the full position instead of swinging past it.
        percentage = Mathf.Clamp01(percentage);
        pointerRotator.transform.DORotateQuaternion(Quaternion.Euler(new Vector3(0, 0, -start * (percentage - 0.5f))), 0.2f).SetEase(Ease.OutBack);
    }

    #region Public

    /// <summary>
    /// Called when the "Upgrade Storage" button is clicked.
    /// </summary>
    public void Button_UpgradeStorageClicked()
    {
        SelectTab<CollectibleMenuUpgradeTab>();
    }

    /// <summary>
    /// Called when the "Return to Collectibles Storage" button is clicked.
    /// </summary>
    public void Button_ReturnToStorage()
    {
        SelectTab<CollectibleMenuStorageTab>();
        // Refreshing on return shows items bought while the upgrade tab was open.
        GetTab<CollectibleMenuStorageTab>().RefreshCells(false);
        SoundManager.Instance.PlaySoundEffect("mycity_hud_close_build_menu", false, 0f, false);
    }

    /// <summary>
    /// Called when the "Go to Market" button is clicked.
    /// </summary>
    public void Button_GoToMarket()
    {
        ExitMenu();
        GuideManager.Instance.StartGuide("WT_Market", null, 0);
    }

    #endregion

    #region Event handlers

    /// <summary>
    /// [EVENT] Raised when storage has been upgraded.
    /// </summary>
    private void OnStorageUpgraded()
    {
        ExitMenu();
    }

    /// <summary>
    /// [EVENT] Raised when a collectible has been bought. Nothing might have been added to the storage.
    /// </summary>
    private void OnUpgradeCollectibleBought()
    {
        RefreshStorageCapacityDial();
    }

    #endregion

    /// <summary>
    /// Select the tab to be activated.
    /// </summary>
    private void SelectTab<T>() where T : CollectibleMenuTab
    {
        // Selecting the tab that is already open does nothing, so Show is not replayed.
        if (openTab != null && openTab is T)
        {
            // It's already the same type.

            return;
        }

        // Every other tab is hidden, leaving exactly one visible; if several match T, the last one
        // becomes openTab.
        for (var i = 0; i < tabs.Length; i++)
        {
            if (tabs[i] is T)
            {
                // It's the one. Make it active!

                tabs[i].Show();
                openTab = tabs[i];
            }
            else
            {
                tabs[i].Hide();
            }
        }
    }

    /// <summary>
    /// Get the tab type 'T'.
    /// </summary>
    /// <returns>The tab.</returns>
    private T GetTab<T>() where T : CollectibleMenuTab
    {
        for (var i = 0; i < tabs.Length; i++)
        {
            if (tabs[i] is T)
            {
                return (T)tabs[i];
            }
        }

        // Null when no tab of type T is assigned; callers dereference the result directly.
        return null;
    }

    #region BaseMenu Implementation - Exit Methods

    /// <inheritdoc />
    public override void ExitMenu()
    {
        // Unsubscribing after base.ExitMenu assumes the tabs are still reachable at that point.
        base.ExitMenu();

        // Unsubscribe from events

        GetTab<CollectibleMenuUpgradeTab>().OnStorageUpgradeSuccessful -= OnStorageUpgraded;
        GetTab<CollectibleMenuUpgradeTab>().OnCollectibleBought -= OnUpgradeCollectibleBought;
    }

    #endregion
}
