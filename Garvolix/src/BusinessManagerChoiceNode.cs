/*
 * Fills one manager choice card for a business building: name, description, level, animated
 * avatar, a row of perk cells and one action button. Initialize looks the manager up among the
 * building's bought managers and falls back to the shared profile when none is found. That result
 * decides which button shows and whether perk levels come from the bought state or from the
 * profile. SetupPerks rebuilds the perk cells from a hidden template, and OnBuyClicked passes the
 * profile and this card to the callback given to Initialize.
 */
using UnityEngine;
using System;
using NanoUtils;
using UnityEngine.UI;
using System.Collections.Generic;

public class BusinessManagerChoiceNode : MonoBehaviour
{
    [SerializeField]
    private Text title;
    [SerializeField]
    private Text description;
    [SerializeField]
    private Button gemsBuyButton;
    [SerializeField]
    private Text gemsCost;
    [SerializeField]
    private Button cashBuyButton;
    [SerializeField]
    private Text cashCost;

    [SerializeField]
    private Button chooseButton;
    [SerializeField]
    private Text chooseButtonText;

    [SerializeField]
    private Text managerLevelText;

    public string ChooseText = "Choose";
    public string KeepText = "Keep";

    [SerializeField]
    private ManagerPerkCell templatePerkCell;
    private readonly List<ManagerPerkCell> perkCells = new List<ManagerPerkCell>();

    [SerializeField]
    private SpineAvatar avatar;

    private Action<ManagerProfile, BusinessManagerChoiceNode> OnBuy;
    private ManagerState state;
    private ManagerProfile profile;

    /// <summary>
    /// Anchor exposed for floating text placed over the choose button label.
    /// </summary>
    public RectTransform FloatingTextPosition
    {
        get { return chooseButtonText.rectTransform; }
    }

    public void Initialize(BusinessBuildingState building, int managerId, Action<ManagerProfile, BusinessManagerChoiceNode> onBuy)
    {
        // state stays null when the player has not bought this manager.
        state = building.BoughtManagers.Find(x => x.ProfileId == managerId);
        profile = state != null ? state.Profile : GameProfile.Instance.GetProfile<ManagerProfile>(managerId);
        this.title.text = profile.Name;
        this.description.text = profile.Description;
        OnBuy = onBuy;

        avatar.LoadManager(profile);
        avatar.AnimationIdle(true);
        int level = state != null ? state.GetLevel() : profile.GetBaseLevel();
        this.managerLevelText.text = level.ToString();

        // Not bought: show a buy button priced in gems when the gem cost is positive, else in
        // cash. Bought: show the choose button, labelled KeepText for the building's selected
        // manager and ChooseText otherwise.
        if (state == null)
        {
            this.chooseButton.gameObject.SetActive(false);
            if (profile.Cost.Gems > 0)
            {
                this.gemsCost.text = NanoText.ToThousandsString(profile.Cost.Gems);
                this.cashBuyButton.gameObject.SetActive(false);
                this.gemsBuyButton.gameObject.SetActive(true);
            }
            else
            {
                this.cashCost.text = NanoText.ToThousandsString(profile.Cost.Cash);
                this.cashBuyButton.gameObject.SetActive(true);
                this.gemsBuyButton.gameObject.SetActive(false);
            }
        }
        else if(state != null && state == building.SelectedManager)
        {
            this.chooseButtonText.text = KeepText;
            this.chooseButton.gameObject.SetActive(true);
            this.cashBuyButton.gameObject.SetActive(false);
            this.gemsBuyButton.gameObject.SetActive(false);
        }else
        {
            this.chooseButtonText.text = ChooseText;
            this.chooseButton.gameObject.SetActive(true);
            this.cashBuyButton.gameObject.SetActive(false);
            this.gemsBuyButton.gameObject.SetActive(false);
        }

        SetupPerks();
    }

    public void SetupPerks()
    {
        for (int i = 0; i < perkCells.Count; i++)
        {
            Destroy(perkCells[i].gameObject);
        }

        perkCells.Clear();
        // The template is switched on only while cloning so every duplicate starts active; it is
        // hidden again at the end.
        templatePerkCell.gameObject.SetActive(true);

        // Always get the perks (in case the player hasn't bought that manager yet).
        List<Profile> allPerks = GameProfile.Instance.GetAllProfiles<ManagerPerkProfile>();
        Dictionary<ManagerPerkProfile, int> levels = profile.PerkProfiles;

        // Sorted by ProfileId so perks appear in the same order on every card.
        allPerks.Sort((x, y) => x.ProfileId.CompareTo(y.ProfileId));
        // But use the actual level if the player has bought it
        foreach (ManagerPerkProfile perk in allPerks)
        {
            int baseLevel;
            // TryGetValue leaves baseLevel at 0 for a perk this manager's profile does not list,
            // so such perks still get a cell, at level 0.
            levels.TryGetValue(perk, out baseLevel);

            int currentLevel = state != null ? state.GetLevelForPerk(perk) : baseLevel;
            ManagerPerkCell perkCell = templatePerkCell.Duplicate();
            perkCell.Fill(perk, currentLevel, baseLevel);
            perkCells.Add(perkCell);
        }

        templatePerkCell.gameObject.SetActive(false);
    }

    public void SetManagerVisibility(bool visibility)
    {
        this.avatar.gameObject.SetActive(visibility);
    }

    public void PlayHelloExternal(AudioSource source)
    {
        if (source.isActiveAndEnabled)
        {
            profile.AnimationData.PlayHello(avatar.GetComponent<Spine.Unity.SkeletonAnimation>(), source, false);
        }
    }

    #region UI Event Handling
    public void OnBuyClicked()
    {
        if (OnBuy != null)
        {
            OnBuy(profile, this);
        }
    }
    #endregion
}
