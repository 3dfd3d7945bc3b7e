/*
 * Runs an avatar dress-up menu where the player edits outfits, accessories, hair, hair color and
 * tan, each drawn from separate male and female lists that are built once at initialization.
 * Initialization subscribes to the player's cash, gems and level events, loads the filtered
 * profile lists, hides the template cells, restores the saved look and builds the visible table.
 * Three booleans record which tab and sub tab are shown. Tab clicks change them and rebuild a
 * table from template cells, while cell clicks only refresh the existing cells. After each change
 * the gem cost of worn but unbought items slides a price panel in or out, and OK buys those items
 * before saving the look and leaving. Thumbnails come from an inactive copy of the avatar that a
 * camera renders into a RenderTexture only for the moment of each render.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using NanoUtils;
using UnityEngine;
using UnityEngine.UI;

public class AvatarMenu : BaseMenu
{
    #region Inspector fields
    [Header("Tabs & Buttons")]
    [SerializeField] private Button appearanceTabButton;
    [SerializeField] private Button clothesTabButton;
    [SerializeField] private GameObject appearanceTab;
    [SerializeField] private GameObject clothesTab;
    [SerializeField] private Button guyButton;
    [SerializeField] private Button girlButton;
    [SerializeField] private GameObject outfitTabButton;
    [SerializeField] private GameObject accessoriesTabButton;
    [SerializeField] private GameObject faceTabButton;
    [SerializeField] private GameObject hairTabButton;

    [Header("Tab Images")]
    [SerializeField] private GameObject hairTabMaleImage;
    [SerializeField] private GameObject hairTabFemaleImage;
    [SerializeField] private GameObject faceTabMaleImage;
    [SerializeField] private GameObject faceTabFemaleImage;
    [SerializeField] private GameObject outfitTabMaleImage;
    [SerializeField] private GameObject outfitTabFemaleImage;

    [Header("Price Field")]
    [SerializeField] private GameObject totalPriceBg;
    [SerializeField] private Text totalPriceLabel;
    /// <summary>
    /// Tracks whether the price panel is scaled open, so RefreshOkButton starts a tween only when
    /// the state actually flips; SetAppearance sets it false along with an X scale of 0.
    /// </summary>
    private bool isTotalPriceOpened;

    [Header("Avatar & Tables")]
    public SpineAvatar avatar;
    [SerializeField] private ScrollRect clothesTable;
    [SerializeField] private ScrollRect appearanceTable;
    [SerializeField] private ScrollRect colorTable;
    [SerializeField] private GameObject tableSeparator;

    [Header("Default Cells")]
    [SerializeField] private GameObject defaultClothesCell;
    [SerializeField] private GameObject defaultHairCell;
    [SerializeField] private GameObject defaultFaceCell;
    [SerializeField] private GameObject defaultHairColorCell;

    [HeaderAttribute("Thumb Generator")]
    public SpineAvatar ThumbSpineMale;
    public SpineAvatar ThumbSpineFemale;
    public Camera ThumbCamera;

    [Header("Cash & Gems")]
    [SerializeField] private Text cashLabel;
    [SerializeField] private Text gemsLabel;
    #endregion

    #region Local Variables
    private GameState gameState;
    /// <summary>
    /// True shows the clothes tab and false the appearance tab; the default false opens the menu on
    /// appearance.
    /// </summary>
    private bool currentMainTab;
    /// <summary>
    /// True selects the accessories sub tab and false the outfits sub tab.
    /// </summary>
    private bool currentClothesSubTab;
    /// <summary>
    /// True selects the hair sub tab, which also shows the color table; false selects the face sub
    /// tab, which lists tans.
    /// </summary>
    private bool currentAppearanceSubTab;
    public Color32 browsColor = new Color32(69, 52, 41, 255);
    private List<AvatarPartProfile> maleOutfitProfiles;
    private List<AvatarPartProfile> maleAccessoryProfiles;
    private List<SkinProfile> maleHairProfiles;
    private List<TanProfile> maleTanProfiles;
    /// <summary>
    /// Filled by LoadHairColors; a color cell's index is its position in this list for the current
    /// sex.
    /// </summary>
    private List<Color32> maleHairColors;
    private List<AvatarPartProfile> femaleOutfitProfiles;
    private List<AvatarPartProfile> femaleAccessoryProfiles;
    private List<SkinProfile> femaleHairProfiles;
    private List<TanProfile> femaleTanProfiles;
    private List<Color32> femaleHairColors;

    [Header("Default IDs")] 
    public int defaultMaleFaceId;
    public int defaultFemaleFaceId;

    private FaceProfile defaultMaleFace;
    private FaceProfile defaultFemaleFace;

    /// <summary>
    /// Read from prefs with a default of 1 and written back with the current level in ExitMenu, so
    /// other code can compare it with the live level.
    /// </summary>
    private int lastPlayerLevel;

    public int LastPlayerLevel
    {
        get { return lastPlayerLevel; }
    }
    #endregion

    #region Initializations
    public static AvatarMenu Create()
    {
        return BaseMenu.Load<AvatarMenu>();
    }

    protected override void Initialize()
    {
        SetAppearance();
    }

    /// <summary>
    /// Order matters: the profile lists must be loaded before ActivateMainTab, because
    /// ActivateMainTab leads through RefreshSubTabs to ReloadCurrentTable, which counts them to
    /// build cells. The templates are hidden before any table is built, and the cash and gems
    /// labels are filled once so they show values before any change event arrives.
    /// </summary>
    private void SetAppearance()
    {
        lastPlayerLevel = NanoPrefs.GetInt(PreferenceParameters.AvatarMenu_LastPlayerLevel, 1);

        gameState = GameState.Instance;
        gameState.PlayerState.CashChanged += OnCashValueChanged;
        gameState.PlayerState.GemsChanged += OnGemsValueChanged;
        gameState.PlayerState.PlayerLevelChanged += OnPlayerLevelChanged;

        // An X scale of 0 collapses the price panel to match isTotalPriceOpened being false, so
        // the first gem cost tweens it open.
        totalPriceBg.transform.localScale = new Vector3(0, 1, 1);
        isTotalPriceOpened = false;

        defaultMaleFace = GameProfile.Instance.GetProfile<FaceProfile>(defaultMaleFaceId);
        defaultFemaleFace = GameProfile.Instance.GetProfile<FaceProfile>(defaultFemaleFaceId);

        LoadAccesories();
        LoadOutfits();
        LoadHairs();
        LoadTans();
        LoadHairColors();

        HideDefaultCells(defaultClothesCell, defaultHairCell, defaultFaceCell, defaultHairColorCell);

        ThumbSpineMale.gameObject.SetActive(false);
        ThumbSpineFemale.gameObject.SetActive(false);
        ThumbCamera.enabled = false;

        SetupAvatar();
        SetGenderToggle();
        ActivateMainTab();

        OnCashValueChanged();
        OnGemsValueChanged();
    }

    /// <summary>
    /// Keeps only buyable, visible accessory clothes and splits them by sex, with any sex other
    /// than Male going to the female list. Each list is then sorted by cash cost; OrderBy is
    /// stable, so costs 300, 100, 100 become 100, 100, 300 with the two 100s in their original
    /// order.
    /// </summary>
    private void LoadAccesories()
    {
        maleAccessoryProfiles = new List<AvatarPartProfile>();
        femaleAccessoryProfiles = new List<AvatarPartProfile>();

        foreach (var profile in Utility.Cast<ClothesProfile>(GameProfile.Instance.GetAllProfiles<ClothesProfile>()))
        {
            // Check if the profile should be shown in game
            if (!profile.IsBuyable || !profile.IsAccessory() || !profile.IsVisible())
                continue;

            if (profile.Sex == CharacterSex.Male)
                maleAccessoryProfiles.Add(profile);
            else
                femaleAccessoryProfiles.Add(profile);
        }

        maleAccessoryProfiles =
            maleAccessoryProfiles.OrderBy(c => c.Cost.Cash).ToList<AvatarPartProfile>();

        femaleAccessoryProfiles =
            femaleAccessoryProfiles.OrderBy(c => c.Cost.Cash).ToList<AvatarPartProfile>();
    }

    /// <summary>
    /// Same filtering and cash sort as accessories but without the accessory check;
    /// OnPlayerLevelChanged calls it again, replacing both lists.
    /// </summary>
    private void LoadOutfits()
    {
        maleOutfitProfiles = new List<AvatarPartProfile>();
        femaleOutfitProfiles = new List<AvatarPartProfile>();

        foreach (var profile in Utility.Cast<OutfitProfile>(GameProfile.Instance.GetAllProfiles<OutfitProfile>()))
        {
            // Check if the profile should be shown in game
            if (!profile.IsBuyable || !profile.IsVisible())
                continue;

            if (profile.Sex == CharacterSex.Male)
                maleOutfitProfiles.Add(profile);
            else
                femaleOutfitProfiles.Add(profile);
        }

        maleOutfitProfiles =
            maleOutfitProfiles.OrderBy(c => c.Cost.Cash).ToList<AvatarPartProfile>();

        femaleOutfitProfiles =
            femaleOutfitProfiles.OrderBy(c => c.Cost.Cash).ToList<AvatarPartProfile>();
    }

    /// <summary>
    /// Keeps buyable skins whose Type is "hair", split by sex; unlike clothes these keep profile
    /// order and are loaded only at initialization.
    /// </summary>
    private void LoadHairs()
    {
        maleHairProfiles = new List<SkinProfile>();
        femaleHairProfiles = new List<SkinProfile>();

        foreach (var profile in Utility.Cast<SkinProfile>(GameProfile.Instance.GetAllProfiles<SkinProfile>()))
        {
            // Check if the profile should be shown in game
            if (!profile.IsBuyable || profile.Type != "hair")
                continue;

            if (profile.Sex == CharacterSex.Male)
                maleHairProfiles.Add(profile);
            else
                femaleHairProfiles.Add(profile);
        }
    }

    /// <summary>
    /// Keeps buyable tan profiles whose Type is "tan", split by sex and kept in profile order;
    /// these fill the face sub tab.
    /// </summary>
    private void LoadTans()
    {
        maleTanProfiles = new List<TanProfile>();
        femaleTanProfiles = new List<TanProfile>();

        foreach (var profile in Utility.Cast<TanProfile>(GameProfile.Instance.GetAllProfiles<TanProfile>()))
        {
            // Check if the profile should be shown in game
            if (!profile.IsBuyable || profile.Type != "tan")
                continue;

            if (profile.Sex == CharacterSex.Male)
                maleTanProfiles.Add(profile);
            else
                femaleTanProfiles.Add(profile);
        }
    }

    /// <summary>
    /// Fixed palettes of eight colors per sex; list order is the order of the color cells.
    /// </summary>
    private void LoadHairColors()
    {
        femaleHairColors = new List<Color32>
        {
            new Color32(236, 218, 177, 255),
            new Color32(161, 115, 67, 255),
            new Color32(95, 52, 27, 255),
            new Color32(47, 28, 21, 255),
            new Color32(198, 228, 240, 255),
            new Color32(210, 165, 175, 255),
            new Color32(100, 42, 71, 255),
            new Color32(127, 12, 29, 255)
        };

        maleHairColors = new List<Color32>
        {
            new Color32(168, 168, 168, 255),
            new Color32(185, 155, 117, 255),
            new Color32(132, 100, 74, 255),
            new Color32(130, 67, 36, 255),
            new Color32(95, 59, 42, 255),
            new Color32(30, 23, 20, 255),
            new Color32(48, 65, 59, 255),
            new Color32(51, 61, 95, 255)
        };
    }

    /// <summary>
    /// Deactivates each template and moves it under the menu itself, keeping it out of the table
    /// content that AddAllCells clears, so later rebuilds can still clone it.
    /// </summary>
    private void HideDefaultCells(params GameObject[] list)
    {
        foreach (var item in list)
        {
            item.SetActive(false);
            item.transform.SetParent(transform, false);
        }
    }

    /// <summary>
    /// Clones a template into the table and hands the cell this menu and its index, which points
    /// into the current sex's list for that table. The template needs an AvatarCellController,
    /// since Setup is called on whatever GetComponent returns.
    /// </summary>
    private void AddCell(Transform content, GameObject defaultCell, int index)
    {
        var newCell = Instantiate(defaultCell);
        newCell.transform.SetParent(content, false);
        newCell.SetActive(true);

        var cellController = newCell.GetComponent<AvatarCellController>();
        cellController.Setup(this, index);
    }

    /// <summary>
    /// Clears the table content, then adds cells with indexes 0 to num - 1; a num of 0 leaves the
    /// table empty.
    /// </summary>
    private void AddAllCells(Transform content, GameObject defaultCell, int num)
    {
        content.Clear();

        for (var i = 0; i < num; i++)
            AddCell(content, defaultCell, i);
    }

    /// <summary>
    /// Rebuilds the visible table from scratch, after first syncing the thumb spine so new cells
    /// draw thumbnails of the current look. For example, a male avatar on the hair sub tab with
    /// five male hairs gets five hair cells plus eight color cells, with the separator shown. The
    /// face sub tab uses tan counts with the face template and hides the color table.
    /// </summary>
    public void ReloadCurrentTable()
    {
        ReloadThumbSpine();

        if (currentMainTab)
        {
            AddAllCells(clothesTable.content, defaultClothesCell,
                currentClothesSubTab ? GetAccessoryProfiles().Count : GetOutfitProfiles().Count);
        }
        else if (currentAppearanceSubTab)
        {
            AddAllCells(appearanceTable.content, defaultHairCell, GetHairProfiles().Count);
            AddAllCells(colorTable.content, defaultHairColorCell, GetHairColors().Count);

            tableSeparator.SetActive(true);
            colorTable.gameObject.SetActive(true);
        }
        else
        {
            AddAllCells(appearanceTable.content, defaultFaceCell, GetTanProfiles().Count);

            tableSeparator.SetActive(false);
            colorTable.gameObject.SetActive(false);
        }

        RefreshOkButton();
    }

    /// <summary>
    /// Refreshes the existing cells of the clothes or appearance table without rebuilding them; the
    /// color table is not included, so callers that need it refresh it separately.
    /// </summary>
    public void RefreshCurrentTable(bool reloadThumbs = true)
    {
        var cTable = currentMainTab ? clothesTable : appearanceTable;
        RefreshTable(cTable, reloadThumbs);
    }

    /// <summary>
    /// Children without an AvatarCellController are skipped, so non-cell objects inside the content
    /// are left alone.
    /// </summary>
    private void RefreshTable(ScrollRect table, bool reloadThumbs = true)
    {
        ReloadThumbSpine();

        foreach (Transform child in table.content.transform)
        {
            var cell = child.gameObject.GetComponent<AvatarCellController>();
            if (cell != null)
                cell.RefreshCell(reloadThumbs);
        }

        RefreshOkButton();
    }

    /// <summary>
    /// Copies the live look onto the thumb spine of the avatar's current sex, the same one
    /// GetCurrentThumbSpine returns.
    /// </summary>
    private void ReloadThumbSpine()
    {
        if (avatar.IsMale())
            ThumbSpineMale.SetLookFromSpine(avatar);
        else
            ThumbSpineFemale.SetLookFromSpine(avatar);
    }

    /// <summary>
    /// Sums the cost of worn but unbought accessories plus the first unbought outfit, and shows
    /// only the gem part. A cost that is cash-only leaves Gems at 0 and closes the panel. For
    /// example, a 5-gem accessory plus a 10-gem outfit shows "15". DOKill stops any running scale
    /// tween so an open and a close never run together.
    /// </summary>
    public void RefreshOkButton()
    {
        var totalCost = ResourceDictionary.Create();
        var newAccessories = GetUnboughtAccesories(totalCost);
        var newOutfit = GetUnboughtOutfit();

        if (newOutfit != null)
        {
            totalCost.Add(newOutfit.Cost);
        }

        if (totalCost.Gems > 0)
        {
            totalPriceLabel.text = totalCost.Gems.ToString();
            if (!isTotalPriceOpened)
            {
                totalPriceBg.transform.DOKill();
                totalPriceBg.transform.DOScaleX(1, 0.3f);
                isTotalPriceOpened = true;
            }
        }
        else
        {
            if (isTotalPriceOpened)
            {
                totalPriceBg.transform.DOKill();
                totalPriceBg.transform.DOScaleX(0, 0.3f);
                isTotalPriceOpened = false;
            }
        }
    }

    /// <summary>
    /// Walks the current sex's accessory list and collects every accessory the avatar wears that
    /// the player has not bought. The costs are added to totalCost only when it is non-null;
    /// OnOkButtonClicked passes null because it needs only the list.
    /// </summary>
    private List<ClothesProfile> GetUnboughtAccesories(ResourceDictionary totalCost)
    {
        var newAccessories = new List<ClothesProfile>();

        foreach (ClothesProfile accessory in GetAccessoryProfiles())
        {
            if (avatar.HasClothes(accessory) && !gameState.PlayerState.IsClothesBought(accessory.ProfileId))
            {
                newAccessories.Add(accessory);

                if (totalCost != null)
                    totalCost.Add(accessory.Cost);
            }
        }

        return newAccessories;
    }

    /// <summary>
    /// Returns the first worn, unbought outfit in the cash-sorted list, or null when there is none.
    /// </summary>
    private OutfitProfile GetUnboughtOutfit()
    {
        var outfits = GetOutfitProfiles();
        foreach (OutfitProfile outfit in outfits)
        {
            if (avatar.HasOutfit(outfit) && !gameState.PlayerState.IsOutfitBought(outfit))
            {
                return outfit;
            }
        }

        return null;
    }

    /// <summary>
    /// Picks accessories or outfits by the clothes sub tab, for the current sex.
    /// </summary>
    public List<AvatarPartProfile> GetCurrentClothesProfiles()
    {
        return currentClothesSubTab ? GetAccessoryProfiles() : GetOutfitProfiles();
    }

    /// <summary>
    /// Each of these getters reads the avatar's sex on every call, so no list needs swapping when
    /// the sex changes.
    /// </summary>
    public List<AvatarPartProfile> GetOutfitProfiles()
    {
        return avatar.IsMale() ? maleOutfitProfiles : femaleOutfitProfiles;
    }

    public List<AvatarPartProfile> GetAccessoryProfiles()
    {
        return avatar.IsMale() ? maleAccessoryProfiles : femaleAccessoryProfiles;
    }

    public List<SkinProfile> GetHairProfiles()
    {
        return avatar.IsMale() ? maleHairProfiles : femaleHairProfiles;
    }

    public List<TanProfile> GetTanProfiles()
    {
        return avatar.IsMale() ? maleTanProfiles : femaleTanProfiles;
    }

    public List<Color32> GetHairColors()
    {
        return avatar.IsMale() ? maleHairColors : femaleHairColors;
    }
    #endregion

    #region Focus
    /// <summary>
    /// The avatar is shown only while this menu has focus.
    /// </summary>
    protected override void OnFocus()
    {
        avatar.gameObject.SetActive(true);
    }

    protected override void OnUnfocus()
    {
        avatar.gameObject.SetActive(false);
    }
    #endregion

    #region Main tabs
    public void OnAppearanceTabClicked()
    {
        currentMainTab = false;
        ActivateMainTab();
    }

    public void OnClothesTabClicked()
    {
        currentMainTab = true;
        ActivateMainTab();
    }

    /// <summary>
    /// Flips the sex, reapplies the default face and button states, then rebuilds the table because
    /// the per-sex lists can differ in length.
    /// </summary>
    public void OnSexButtonClicked()
    {
        avatar.SetSex(avatar.IsMale() ? CharacterSex.Female : CharacterSex.Male);

        SetGenderToggle();
        ReloadCurrentTable();
    }

    public void OnCashButtonClicked()
    {
        MenuManager.Instance.ShowMenu(InAppMenu.CreateForType(InAppType.Cash), MenuManager.MenuDisplayMode.Instant);
    }

    public void OnGemsButtonClicked()
    {
        MenuManager.Instance.ShowMenu(InAppMenu.CreateForType(InAppType.Gems), MenuManager.MenuDisplayMode.Instant);
    }

    /// <summary>
    /// The byValue argument is not read; the label always shows the full balance, and the default
    /// lets SetAppearance call it with no argument. The "n0" format adds group separators with no
    /// decimals, for example 1234567 becomes "1,234,567" in an English culture.
    /// </summary>
    private void OnCashValueChanged(int byValue = 0)
    {
        cashLabel.text = string.Format("{0:n0}", gameState.PlayerState.Cash);
    }

    private void OnGemsValueChanged(int byValue = 0)
    {
        gemsLabel.text = string.Format("{0:n0}", gameState.PlayerState.Gems);
    }

    /// <summary>
    /// Rebuilds only the outfit and accessory lists, not hair or tans, then rebuilds the visible
    /// table from them.
    /// </summary>
    private void OnPlayerLevelChanged()
    {
        LoadOutfits();
        LoadAccesories();

        ReloadCurrentTable();
    }

    /// <summary>
    /// When anything worn is unbought, the look is saved and the menu closed only inside the
    /// BuyClothes callback; otherwise both happen at once.
    /// </summary>
    public void OnOkButtonClicked()
    {
        var newAccessories = GetUnboughtAccesories(null);
        var newOutfit = GetUnboughtOutfit();

        if (newAccessories.Count > 0 || newOutfit != null)
        {
            StateManager.Instance.BuyClothes(newAccessories, newOutfit, () =>
            {
                avatar.SaveAvatarLook();
                ExitMenu();
            });
        }
        else
        {
            avatar.SaveAvatarLook();
            ExitMenu();
        }
    }

    /// <summary>
    /// Leaves without calling SaveAvatarLook, so edits to the look are not saved.
    /// </summary>
    public void OnCancelButtonClicked()
    {
        ExitMenu();
    }

    /// <summary>
    /// Stores the current level and removes all three handlers before the base class closes the
    /// menu, so player events no longer reach this menu.
    /// </summary>
    public override void ExitMenu()
    {
        NanoPrefs.SetInt(PreferenceParameters.AvatarMenu_LastPlayerLevel, gameState.PlayerState.Level);
        gameState.PlayerState.PlayerLevelChanged -= OnPlayerLevelChanged;
        gameState.PlayerState.CashChanged -= OnCashValueChanged;
        gameState.PlayerState.GemsChanged -= OnGemsValueChanged;

        base.ExitMenu();
    }

    /// <summary>
    /// The button of the tab on show is made non-interactable, and RefreshSubTabs then rebuilds the
    /// table for the new tab.
    /// </summary>
    private void ActivateMainTab()
    {
        appearanceTab.SetActive(!currentMainTab);
        clothesTab.SetActive(currentMainTab);

        appearanceTabButton.GetComponent<Button>().interactable = currentMainTab;
        clothesTabButton.GetComponent<Button>().interactable = !currentMainTab;

        RefreshSubTabs();
    }
    #endregion

    #region Gender
    /// <summary>
    /// Applies the default face for the current sex when the avatar lacks its parts, then reloads
    /// animation data. Only the button for the other sex stays interactable; for a male avatar that
    /// is the girl button. The tab icons switch to match the sex.
    /// </summary>
    private void SetGenderToggle()
    {
        var face = avatar.IsMale() ? defaultMaleFace : defaultFemaleFace;
        if (face != null && !avatar.HasPartsFromLook(face.FaceLook))
        {
            avatar.SetPartsFromLook(face.FaceLook);
        }

        avatar.ReloadAnimationData();
        avatar.AnimationDressUp();

        girlButton.interactable = avatar.IsMale();
        guyButton.interactable = avatar.IsFemale();

        // The negative X scale mirrors the button image horizontally. The sex button not in use
        // shrinks to 0.8 and fades to half opacity.
        girlButton.transform.DOScale(girlButton.interactable ? new Vector3(-.8f, .8f, 1) : new Vector3(-1, 1, 1), 0.4f)
            .SetEase(Ease.OutBack);

        guyButton.transform.DOScale(guyButton.interactable ? new Vector3(-.8f, .8f, 1) : new Vector3(-1, 1, 1), 0.4f)
            .SetEase(Ease.OutBack);

        girlButton.GetComponent<CanvasGroup>().DOFade(girlButton.interactable ? 0.5f : 1f, 0.2f);
        guyButton.GetComponent<CanvasGroup>().DOFade(guyButton.interactable ? 0.5f : 1f, 0.2f);

        hairTabMaleImage.SetActive(avatar.IsMale());
        hairTabFemaleImage.SetActive(avatar.IsFemale());

        faceTabMaleImage.SetActive(avatar.IsMale());
        faceTabFemaleImage.SetActive(avatar.IsFemale());

        outfitTabMaleImage.SetActive(avatar.IsMale());
        outfitTabFemaleImage.SetActive(avatar.IsFemale());
    }

    /// <summary>
    /// Restores the saved look before the first gender toggle and table build read it.
    /// </summary>
    private void SetupAvatar()
    {
        avatar.LoadSavedAvatarLook();
        avatar.AnimationDressUp();
    }
    #endregion

    #region Sub tabs
    /// <summary>
    /// A selected sub tab tweens to full scale and opacity, and a deselected one shrinks to 0.8 and
    /// fades to half.
    /// </summary>
    private static void SelectSubTab(GameObject tab)
    {
        tab.transform.DOScale(Vector3.one, 0.4f)
            .SetEase(Ease.OutBack);

        tab.GetComponent<CanvasGroup>().DOFade(1f, 0.2f);
    }

    private static void DeselectSubTab(GameObject tab)
    {
        tab.transform.DOScale(new Vector3(.8f, .8f, 1f), 0.4f)
            .SetEase(Ease.OutBack);

        tab.GetComponent<CanvasGroup>().DOFade(0.5f, 0.2f);
    }

    private static void SetSubTabSelected(GameObject tab, bool isSelected)
    {
        if (isSelected)
            SelectSubTab(tab);
        else
            DeselectSubTab(tab);
    }

    /// <summary>
    /// Updates both sub tab pairs whichever main tab is shown, then rebuilds the visible table.
    /// </summary>
    private void RefreshSubTabs()
    {
        SetSubTabSelected(faceTabButton, !currentAppearanceSubTab);
        SetSubTabSelected(hairTabButton, currentAppearanceSubTab);

        SetSubTabSelected(outfitTabButton, !currentClothesSubTab);
        SetSubTabSelected(accessoriesTabButton, currentClothesSubTab);

        ReloadCurrentTable();
    }

    public void OnFaceTabClicked()
    {
        currentAppearanceSubTab = false;
        RefreshSubTabs();
    }

    public void OnHairTabClicked()
    {
        currentAppearanceSubTab = true;
        RefreshSubTabs();
    }

    public void OnAppearanceCellClicked(int index)
    {
        RefreshCurrentTable(false);
    }

    /// <summary>
    /// Refreshes the current table with thumbnails, since a color change alters hair previews, and
    /// then the color table's cells.
    /// </summary>
    public void OnHairColorCellClicked(int index)
    {
        RefreshCurrentTable();
        RefreshTable(colorTable);
    }

    public void OnFaceColorCellClicked(int index)
    {
        RefreshCurrentTable();
        RefreshTable(colorTable);
    }

    public void OnOutfitTabClicked()
    {
        currentClothesSubTab = false;
        RefreshSubTabs();
    }

    public void OnAccessoriesTabClicked()
    {
        currentClothesSubTab = true;
        RefreshSubTabs();
    }

    public void OnOutfitCellClicked(int index)
    {
        RefreshCurrentTable(false);
    }
    #endregion

    #region Thumb generator
    public SpineAvatar GetCurrentThumbSpine()
    {
        return avatar.IsMale() ? ThumbSpineMale : ThumbSpineFemale;
    }

    /// <summary>
    /// Puts the hair on the thumb spine and reloads its skeleton before rendering; the caller's
    /// cached texture is reused or replaced through the ref.
    /// </summary>
    public void GenerateHairThumb(Vector2 size, SkinProfile hair, ref RenderTexture cachedTexture)
    {
        GetCurrentThumbSpine().SetSkin(hair);
        GetCurrentThumbSpine().ReloadSkeleton();

        GenerateThumb(size, ref cachedTexture);
    }

    public void GenerateFaceThumb(Vector2 size, TanProfile tan, ref RenderTexture cachedTexture)
    {
        GetCurrentThumbSpine().SetTan(tan);
        GetCurrentThumbSpine().ReloadSkeleton();

        GenerateThumb(size, ref cachedTexture);
    }

    /// <summary>
    /// Scales from a 1920x1080 reference. Width and height both use the horizontal factor dx, and
    /// the camera's orthographic size is dx / dy. On a 2436x1125 screen, dx is about 1.269, dy
    /// about 1.042 and the size about 1.218, so a 200x200 request becomes a 253x253 texture. The
    /// texture is replaced only when its size differs. The camera and spine are enabled only around
    /// Render, and the target is reset to null so the camera stops writing into the texture.
    /// </summary>
    public void GenerateThumb(Vector2 size, ref RenderTexture renderTex)
    {
        var dx = Screen.width / 1920f;
        var dy = Screen.height / 1080f;
        var orthSize = dx / dy;

        var w = (int) (size.x * dx);
        var h = (int) (size.y * dx);

        var spine = GetCurrentThumbSpine();
        spine.gameObject.SetActive(true);

        if(renderTex == null || renderTex.height != h || renderTex.width != w)
            renderTex = new RenderTexture(w, h, 0);

        ThumbCamera.enabled = true;
        ThumbCamera.orthographicSize = orthSize;
        ThumbCamera.targetTexture = renderTex;
        ThumbCamera.Render();
        ThumbCamera.targetTexture = null;
        ThumbCamera.enabled = false;

        spine.gameObject.SetActive(false);
    }
    #endregion
}
