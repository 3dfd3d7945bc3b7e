/*
 * Shows the collectible cost of an extension expansion, lets the player buy missing collectibles
 * with gems, and confirms the expansion. Create stores the extension and generates its cost once.
 * Initialize then clones the template cell once for each collectible in that cost, and every cell
 * compares the player's current amount against the generated target. A gem purchase re-renders
 * only the affected cell. A confirmed expansion removes the extension, refreshes neighbours it
 * unlocks and closes the menu. The extension is selected while the cells are built and deselected
 * on exit.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;
using NanoUtils;
using UnityEngine.UI;
using UnityEngine;

public class ExtensionMenu : BaseMenu
{
    /// <summary>
    /// Template cell that is cloned for each requested collectible
    /// </summary>
    [SerializeField]
    protected ObjectMap layoutElement;
    [SerializeField]
    protected GameObject layout;
    [SerializeField]
    protected Button button;

    // Preloaded sprites for satisfied and unsatisfied requests
    [SerializeField]
    protected Sprite SatisfiedSprite;
    [SerializeField]
    protected Sprite UnsatisfiedSprite;
    [SerializeField]
    protected Sprite SatisfiedBackgroundSprite;
    [SerializeField]
    protected Sprite UnsatisfiedBackgroundSprite;

    private ExtensionController extension;
    /// <summary>
    /// Generated once in Create and read by every RefreshCell, so each cell's target amount stays
    /// the same for the life of this menu.
    /// </summary>
    private ResourceDictionary generatedCost;

    /// <summary>
    /// SetAppearance dereferences both extension and generatedCost, so they must be assigned here
    /// before Initialize runs.
    /// </summary>
    public static ExtensionMenu Create(ExtensionController extension)
    {
        var menu = Load<ExtensionMenu>();
        menu.extension = extension;
        menu.generatedCost = extension.Profile.Cost.Generate();
        return menu;
    }

    protected override void Initialize()
    {
        SetAppearance();
    }

    private void SetAppearance()
    {
        // One cell is built for each collectible id in the generated cost; an empty dictionary
        // produces no cells, only the button refresh and selection.
        Dictionary<int, int> requestDict = generatedCost.Collectibles;
        // Add a cell for each request
        foreach (KeyValuePair<int, int> request in requestDict)
        {
            CreateCell(request.Key, request.Value);
        }
        // Disable unused cell
        layoutElement.gameObject.SetActive(false);
        RefreshButton();
        extension.Select();
    }

    // Create a new layout element for a request
    private void CreateCell(int collectibleId, int amount)
    {
        // The clone exists before the checks below; if it has no ObjectMap or the profile lookup
        // fails, the method returns before parenting or filling it.
        var cell = GameObject.Instantiate(layoutElement.gameObject);
        var cellMap = cell.GetComponent<ObjectMap>();
        var collectible = GameProfile.Instance.GetProfile<CollectibleProfile>(collectibleId);
        if (cellMap == null || collectible == null)
            return;

        RefreshCell(collectible, cellMap);
        // Passing false keeps the clone's local transform values instead of preserving its world
        // position under the new parent.
        cell.transform.SetParent(layout.transform, false);
    }

    public void OnExpandClicked()
    {
        // Go through the requirement check
        StateManager.Instance.Expand(extension.Profile, false, OnExpansionSuccess, null);
    }

    private void OnExpansionSuccess(ExtensionProfile profile)
    {
        LevelTouchController.Instance.CameraController.RefreshPivotBounds(LevelController.Instance.GetCameraPivotBounds());
        LevelController.Instance.RemoveExtension(extension);
        var others = LevelController.Instance.Grid.Extensions;
        for (int i = 0; i < others.Count; i++)
        {
            // Only extensions whose UnlockingExtensions lists this extension's profile id are
            // refreshed; for example, if B lists A's id and C does not, expanding A refreshes B
            // only.
            if (others[i].Profile.UnlockingExtensions.Contains(extension.Profile.ProfileId))
            {
                others[i].RefreshState();
            }
        }
        SoundManager.Instance.PlaySoundEffect("mycity_expand");
        // ExitMenu also deselects the extension before the base menu closes.
        ExitMenu();

    }


    private void RefreshButton()
    {
        button.interactable = true;
        button.image.material = null;
    }

    public override void ExitMenu()
    {
        // The field is assigned only in Create, so a menu instance that did not come from Create
        // has nothing to deselect.
        if (extension != null)
        {
            extension.Deselect();
        }

        base.ExitMenu();
    }

    /// <summary>
    // Behavior for one collectibles buy button
    /// </summary>
    public void OnCollectibleBoughtClicked(CollectibleProfile collectible, ObjectMap cellMapToRefresh)
    {
        // Requests exactly one unit of this collectible, with every other amount zero and no
        // further dictionary.
        var missingResources = ResourceDictionary.Create(0,0,0,0,0,0,new Dictionary<int, int> {{collectible.ProfileId,1}},null);
        StateManager.Instance.BuyMissingResources(missingResources, "ExpandTokenBought" ,
        () =>
        {
            // Refreshes the cell again once the purchase succeeds; the refresh below runs
            // immediately, whether or not the purchase has completed.
            RefreshCell(collectible, cellMapToRefresh);
        }, null);

        RefreshButton();
        RefreshCell(collectible, cellMapToRefresh);
    }

    // Function to refresh the collectible cell. Depending on whether it is fufills the requirements or not
    // either changes it's layout to satisfied or not
    private void RefreshCell(CollectibleProfile collectible, ObjectMap cellMap)
    {
        if (cellMap == null)
            return;

        Image img = cellMap.Get<Image>("Image");
        img.sprite = IconUtility.Collectible(collectible.ProfileId);

        ResourceLayoutCell cell = cellMap.Get<ResourceLayoutCell>("Image");
        cell.Resource = GameResource.Collectible(collectible);

        int collectibleAmount = GameState.Instance.CityState.GetCollectibleAmount(collectible.ProfileId);
        int generatedAmount = generatedCost.GetCollectibleAmount(collectible.ProfileId);

        var amount = cellMap.Get<Text>("Amount");
        // With 3 owned and 5 required, the label reads "3/5" in bold; the n0 format adds group
        // separators, so 1200 prints as "1,200" in cultures that use commas.
        amount.text = string.Format("<b>{0:n0}/{1:n0}</b>", collectibleAmount, generatedAmount);

        var buyButton = cellMap.Get<Button>("Gems Button");
        // Clearing listeners first keeps repeated refreshes from stacking several purchase
        // handlers on the same button.
        buyButton.onClick.RemoveAllListeners();
        // If fully satisfied
        if (collectibleAmount >= generatedAmount)
        {
            cellMap.Get("Tick").SetActive(true);
            // The half-alpha white tint dims satisfied cells, and the unsatisfied branch restores
            // full opacity, so a cell can switch back and forth between the two looks.
            cellMap.Get<Image>("Background").color = "#FFFFFF80".ColorFromHTML();
            cellMap.Get<Image>("Background").sprite = SatisfiedBackgroundSprite;
            cellMap.Get<Image>("Image").color = "#FFFFFF80".ColorFromHTML();
            cellMap.Get<Image>("AmountBackground").sprite = SatisfiedSprite;

            buyButton.gameObject.SetActive(false);

        }
        // Not fully satisfied
        else
        {
            buyButton.gameObject.SetActive(true);
            //Buy button buys the missing collectible with gems
            buyButton.onClick.AddListener(() => OnCollectibleBoughtClicked(collectible, cellMap));
            // Shows the gem cost of a single unit, matching the one-unit purchase made in
            // OnCollectibleBoughtClicked.
            cellMap.Get<Text>("Gems Amount").text = string.Format("{0:n0}", collectible.GemsCost);

            cellMap.Get<Image>("Background").color = "#FFFFFFFF".ColorFromHTML();
            cellMap.Get<Image>("Background").sprite = UnsatisfiedBackgroundSprite;
            cellMap.Get<Image>("Image").color = "#FFFFFFFF".ColorFromHTML();
            cellMap.Get<Image>("AmountBackground").sprite = UnsatisfiedSprite;

            cellMap.Get("Tick").SetActive(false);

        }


    }

}
