/*
 * Fills and animates a tooltip describing one BuildingProfile. Open stores the building and calls
 * Refresh, which clears the old content and runs the Setup helpers chosen by the building's type.
 * Refresh then shows each section root only if one of its helpers reported something, and chains
 * the dividers so each appears only when a section below it is shown. Visibility follows the
 * Animator's Open bool: retargeting an open tooltip queues a reparent-and-refresh action that
 * CloseAnimationFinished runs before reopening. Close clears that action, so the tooltip hides
 * instead.
 */
using System;
using System.Collections.Generic;
using NanoUtils;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
public class TooltipComponent : MonoBehaviour
{
    #region UNITY COMPONENTS

    [SerializeField]
    private Animator animator;
    [SerializeField]
    private Text title;

    [Header("Experience & Stuff")]
    [SerializeField]
    private GameObject experienceRoot;
    [SerializeField]
    private GameObject experience;
    [SerializeField]
    private Text experienceLabel;
    [SerializeField]
    private GameObject duration;
    [SerializeField]
    private Text durationLabel;
    [SerializeField]
    private GameObject zoning;
    [SerializeField]
    private Text zoningLabel;
    [SerializeField]
    private GameObject residents;
    [SerializeField]
    private Text residentsLabel;
    [SerializeField]
    private Image experienceDivider;
    [SerializeField]
    private GameObject touristLimitIncrease;
    [SerializeField]
    private Text touristLimitIncreaseLabel;

    [Header("Periodic Rewards")]
    [SerializeField]
    private GameObject periodicRewardsRoot;
    [SerializeField]
    private Image periodicRewardImage;
    [SerializeField]
    private Text periodicRewardAmount;
    [SerializeField]
    private Image periodicRewardsDivider;

    [Header("Boost & Size")]
    [SerializeField]
    private GameObject boostRoot;
    [SerializeField]
    private GameObject boost;
    [SerializeField]
    private Text boostLabel;
    [SerializeField]
    private GameObject size;
    [SerializeField]
    private Text sizeLabel;
    [SerializeField]
    private Image boostDivider;

    [Header("Position")]
    [SerializeField]
    private GameObject positionRoot;
    [SerializeField]
    private Image positionImage;
    [SerializeField]
    private Text positionLabel;
    [SerializeField]
    private Image positionDivider;

    [Header("Max Amount")]
    [SerializeField]
    private GameObject maxAmountRoot;
    [SerializeField]
    private Text maxAmountLabel;
    [SerializeField]
    private Image maxAmountDivider;

    [Header("Verbose requirement")]
    [SerializeField]
    private GameObject verboseRequirementRoot;
    [SerializeField]
    private Image verboseRequirementCheckmark;
    [SerializeField]
    private Text verboseRequirementTitle;
    [SerializeField]
    private Text verboseRequirementDescription;
    [SerializeField]
    private Image verboseRequirementImage;
    /// <summary>
    /// The first buildingLevel of these stars are shown by SetupVerboseRequirement.
    /// </summary>
    [SerializeField]
    private List<GameObject> verboseRequirementStars;

    [Header("Requirements")]
    [SerializeField]
    private GameObject requirementsRoot;
    /// <summary>
    /// Hidden template that SetupRequirements configures and clones once per requirement condition.
    /// </summary>
    [SerializeField]
    private GameObject requirementsTemplate;
    [SerializeField]
    private Image requirementsTemplateCheckmark;
    [SerializeField]
    private Text requirementsTemplateText;

    #endregion

    /// <summary>
    /// Set when Open shows the tooltip, cleared when CloseAnimationFinished hides it or Reset is
    /// called.
    /// </summary>
    private bool isOpened;

    /// <summary>
    /// Change queued by Reopen; non-null means the running close animation is a swap rather than a
    /// final close.
    /// </summary>
    private Action modificationAction;

    public bool IsOpened { get { return isOpened; } }

    /// <summary>
    /// Rows cloned from requirementsTemplate; ResetLayout destroys them and clears the list.
    /// </summary>
    private readonly List<GameObject> requirements = new List<GameObject>();

    private BuildingProfile building;

    public BuildingProfile TargetBuilding { get { return building; } }

    [SerializeField]
    private string UnsatisfiedRequirementsHexColor = "#FF6F3DFF";

    /// <summary>
    /// The template's original text colour, captured on the first SetupRequirements call before any
    /// row recolours the template.
    /// </summary>
    private Color? satisfiedRequirementsColor;

    public void Refresh()
    {
        // basic
        title.text = building.Name.ToUpper();

        // Reward resources at the player's current level; only their Experience is read here.
        ResourceDictionary resources = building.Reward.Generate(GameState.Instance.PlayerState.Level);

        // reset
        ResetLayout();

        // These locals shadow the root fields; the this.-qualified lines below apply them.
        bool experienceRoot = false;
        bool periodicRewardsRoot = false;
        bool boostRoot = false;
        bool positionRoot = false;
        bool maxAmountRoot = false;
        bool verboseRequirementRoot = false;
        bool requirementsRoot = false;

        // Each case picks the helpers that fill the tooltip; an unlisted type leaves every root
        // hidden.
        switch (building.Type)
        {
            case LevelObjectProfile.ObjectType.Business:
                experienceRoot |= SetupExperience(resources.Experience);
                experienceRoot |= SetupDuration(building.Duration);

                positionRoot |= SetupPositioning(building.Region);
                requirementsRoot |= SetupRequirements();

                break;
            case LevelObjectProfile.ObjectType.City:
                experienceRoot |= SetupExperience(resources.Experience);
                experienceRoot |= SetupTouristLimitIncrease(building.TouristLimit);

                positionRoot |= SetupPositioning(building.Region);
                requirementsRoot |= SetupRequirements();

                break;
            case LevelObjectProfile.ObjectType.Decoration:
                int zoningAmount;
                Vector2 magicArea;

                // Decorations show the summed zoning percentage and the boost area taken from
                // ZoningEffect.
                CalculateMagicZoningFactors(building.ZoningEffect, out zoningAmount, out magicArea);

                experienceRoot |= SetupExperience(resources.Experience);
                experienceRoot |= SetupZoning(zoningAmount);

                boostRoot |= SetupBoost((int)magicArea.x, (int)magicArea.y);
                boostRoot |= SetupSize((int)building.SizeOnGrid.x, (int)building.SizeOnGrid.y);

                requirementsRoot |= SetupRequirements();

                break;
            case LevelObjectProfile.ObjectType.Landmark:
                experienceRoot |= SetupExperience(resources.Experience);
                periodicRewardsRoot |= SetupPeriodicRewards(building.PeriodicPeriod, building.PeriodicReward);

                // Landmarks put only their size into the boost section.
                boostRoot |= SetupSize((int)building.SizeOnGrid.x, (int)building.SizeOnGrid.y);

                requirementsRoot |= SetupRequirements();

                break;
            case LevelObjectProfile.ObjectType.Residential:
                experienceRoot |= SetupExperience(resources.Experience);
                experienceRoot |= SetupResidents(building.Residents);

                positionRoot |= SetupPositioning(building.Region);

                maxAmountRoot |= SetupMaxAmount();

                requirementsRoot |= SetupRequirements();

                break;
            // BusinessDeco shows one verbose requirement instead of the requirement list.
            case LevelObjectProfile.ObjectType.BusinessDeco:
                periodicRewardsRoot |= SetupPeriodicRewards(building.PeriodicPeriod, building.PeriodicReward);

                verboseRequirementRoot |= SetupVerboseRequirement();

                break;
            case LevelObjectProfile.ObjectType.Celebrity:
                periodicRewardsRoot |= SetupPeriodicRewards(building.PeriodicPeriod, building.PeriodicReward);

                positionRoot |= SetupPositioning(building.Region);

                maxAmountRoot |= SetupMaxAmount();

                requirementsRoot |= SetupRequirements();
                break;
            default:
                break;
        }

        this.experienceRoot.SetActive(experienceRoot);
        this.periodicRewardsRoot.SetActive(periodicRewardsRoot);
        this.boostRoot.SetActive(boostRoot);
        this.positionRoot.SetActive(positionRoot);
        this.maxAmountRoot.SetActive(maxAmountRoot);
        this.verboseRequirementRoot.SetActive(verboseRequirementRoot);
        this.requirementsRoot.SetActive(requirementsRoot);

        // Dividers are set from bottom to top: each first sees whether anything below it is shown,
        // then adds its own section. Example: a Decoration showing only experience and boost hides
        // the max-amount, position and boost dividers and shows the periodic-rewards and
        // experience dividers.
        bool lowerContentShown = verboseRequirementRoot || requirementsRoot;
        
        maxAmountDivider.gameObject.SetActive(lowerContentShown);
        lowerContentShown |= maxAmountRoot;
        
        positionDivider.gameObject.SetActive(lowerContentShown);
        lowerContentShown |= positionRoot;

        boostDivider.gameObject.SetActive(lowerContentShown);
        lowerContentShown |= boostRoot;

        periodicRewardsDivider.gameObject.SetActive(lowerContentShown);
        lowerContentShown |= periodicRewardsRoot;
                
        experienceDivider.gameObject.SetActive(lowerContentShown);
    }

    #region

    /// <summary>
    /// Hides every section and item and destroys the previous requirement rows, so each Refresh
    /// starts from an empty layout.
    /// </summary>
    private void ResetLayout()
    {   
        boostRoot.SetActive(false);
        positionRoot.SetActive(false);
        experienceRoot.SetActive(false);
        requirementsRoot.SetActive(false);
        periodicRewardsRoot.SetActive(false);
        verboseRequirementRoot.SetActive(false);

        touristLimitIncrease.SetActive(false);
        experience.SetActive(false);
        residents.SetActive(false);
        duration.SetActive(false);
        zoning.SetActive(false);
        boost.SetActive(false);
        size.SetActive(false);
        
        for (int i = 0; i < requirements.Count; i++)
        {
            Destroy(requirements[i].gameObject);
        }
        requirements.Clear();
    }
    private bool SetupExperience(int xp)
    {
        // The label is written even when hidden; the return value tells Refresh whether the
        // section has content.
        experience.SetActive(xp > 0);
        experienceLabel.text = string.Format("+{0}", NanoText.ToThousandsString(xp));

        return xp > 0;
    }
    private bool SetupDuration(long duration)
    {
        this.duration.SetActive(duration > 0);
        // The long duration is cast to int for formatting.
        durationLabel.text = NanoTime.TimeToString((int)duration, true);

        return duration > 0;
    }
    private bool SetupZoning(int amount)
    {
        zoning.SetActive(amount > 0);
        zoningLabel.text = string.Format("+{0}%", amount.ToString());

        return amount > 0;
    }
    private bool SetupResidents(int residents)
    {
        this.residents.SetActive(residents > 0);
        residentsLabel.text = string.Format("+{0}", NanoText.ToThousandsString(residents));

        return residents > 0;
    }
    private bool SetupTouristLimitIncrease(int touristLimit)
    {
        touristLimitIncrease.SetActive(touristLimit > 0);
        touristLimitIncreaseLabel.text = string.Format("+{0}", NanoText.ToThousandsString(touristLimit));

        return touristLimit > 0;
    }
    private bool SetupPeriodicRewards(int timer, ResourceDictionary rewards)
    {
        // Hidden when there is no period or reward, including a null or empty dictionary.
        if (timer > 0 && rewards != null && !rewards.IsEmpty())
        {
            foreach (KeyValuePair<GameResource, int> res in rewards.GetResourceMap())
            {
                periodicRewardImage.sprite = res.Key.Sprite;
                periodicRewardAmount.text = string.Format("+<b><i>{0}</i></b> every <i><b>{1}</b></i>", NanoText.ToThousandsString(res.Value), NanoTime.TimeToVerboseString(timer, true));
                // Stops after the first entry the map enumerates, so only one resource is shown.
                break;
            }

            return true;
        }
        else
        {
            return false;
        }
    }
    private bool SetupVerboseRequirement()
    {
        // Without a BuildingUpgradedCondition from GetConditionByType the section stays hidden.
        BuildingUpgradedCondition requirement = building.Requirement.GetConditionByType<BuildingUpgradedCondition>();
        
        if (requirement != null)
        {
            verboseRequirementTitle.text = GameProfile.Instance.GetProfile<BuildingProfile>(requirement.buildingId).Name;
            verboseRequirementImage.sprite = IconUtility.Building(requirement.buildingId);
            bool fulfilled = requirement.IsFulfilled(GameState.Instance);

            verboseRequirementCheckmark.gameObject.SetActive(fulfilled);

            for (int i = 0; i < verboseRequirementStars.Count; i++)
            {
                // Example: buildingLevel 2 with five stars shows the first two.
                verboseRequirementStars[i].SetActive(i < requirement.buildingLevel);
            }

            return true;
        }
        else
        {
            return false;
        }
    }
    private bool SetupBoost(int x, int y)
    {
        // Shown only when both dimensions are positive; SetupSize follows the same rule.
        boost.SetActive(x > 0 && y > 0);
        boostLabel.text = string.Format("Boost {0}x{1}", x, y);

        return x > 0 && y > 0;
    }
    private bool SetupSize(int x, int y)
    {
        size.SetActive(x > 0 && y > 0);
        sizeLabel.text = string.Format("Size {0}x{1}", x, y);

        return x > 0 && y > 0;
    }
    private bool SetupMaxAmount()
    {
        if (building.IsAmountLimited)
        {
            // Shows the number already built against the level-dependent maximum, e.g. "Built
            // 2/5".
            maxAmountLabel.text = string.Format("Built {0}/{1}", GameState.Instance.LevelState.AmountOfBuildingsWithBaseProfileId(building.ProfileId), building.GetMaximumAmount(GameState.Instance.PlayerState.Level));

            return true;
        }
        else
        {
            return false;
        }
    }
    private bool SetupPositioning(RegionProfile region)
    {
        // A region not flagged IsDisplayedInMenus is handled like no region.
        if (region != null && region.IsDisplayedInMenus)
        {
            positionLabel.text = string.Format("Position - {0}", region.Name);
            positionImage.sprite = region.Icon;

            return true;
        }
        else
        {
            return false;
        }
    }
    private bool SetupRequirements()
    {
        // The template stays hidden; only its clones are shown.
        requirementsTemplate.SetActive(false);

        if (!satisfiedRequirementsColor.HasValue)
        {
            satisfiedRequirementsColor = requirementsTemplateText.color;
        }

        for (int i = 0; i < building.Requirement.Conditions.Count; i++)
        {
            ICondition condition = building.Requirement.Conditions[i];

            bool fulfilled = condition.IsFulfilled(GameState.Instance);

            requirementsTemplateCheckmark.gameObject.SetActive(fulfilled);

            string desc = condition.Description(GameState.Instance);

            requirementsTemplateText.text = desc;
            requirementsTemplateText.color = fulfilled ? satisfiedRequirementsColor.Value : Utility.ColorFromHTML(UnsatisfiedRequirementsHexColor);

            // Instantiate copies the template as currently configured, so each clone keeps this
            // condition's checkmark, text and colour.
            GameObject go = Instantiate(requirementsTemplate);

            go.SetActive(true);
            // Placed beside the template under the same parent, in condition order.
            go.transform.SetParent(requirementsTemplate.transform.parent, false);

            requirements.Add(go);
        }

        // Counts only this refresh's rows because ResetLayout cleared the list first; no
        // conditions means the section stays hidden.
        return requirements.Count > 0;
    }

    /// <summary>
    /// Area is the largest key x and largest key y, taken separately and starting from 0;
    /// percentage sums the values. Example: {(1,3):5, (2,1):10} gives area (2,3) and 15; an empty
    /// dictionary gives 0 and a zero area.
    /// </summary>
    private void CalculateMagicZoningFactors(Dictionary<Vector2, int> zoning, out int percentage, out Vector2 area)
    {
        percentage = 0;
        area = Vector2.zero;

        foreach (KeyValuePair<Vector2, int> kvp in zoning)
        {
            if (kvp.Key.x > area.x)
            {
                area.x = kvp.Key.x;
            }

            if (kvp.Key.y > area.y)
            {
                area.y = kvp.Key.y;
            }

            percentage += kvp.Value;
        }
    }

    #endregion

    public void Open(BuildingProfile building, Transform parent)
    {
        // Opening the same building while it is already open does nothing.
        if (this.building != building || !isOpened)
        {
            // Set before the swap, so TargetBuilding reports the new building while the old
            // content is still closing.
            this.building = building;
            if (isOpened)
            {
                // Open for another building: the close animation plays, then
                // CloseAnimationFinished reparents and refreshes before opening again.
                Reopen(() =>
                {
                    transform.SetParent(parent, false);
                    Refresh();
                });
            }
            else
            {
                // Activated first so the Animator is initialized when InitiateOpenAnimation checks
                // it.
                gameObject.SetActive(true);
                transform.SetParent(parent, false);

                Refresh();

                isOpened = true;
                InitiateOpenAnimation();
            }
        }
    }

    /// <summary>
    /// Hides at once without animation; the building and any queued action are left as they are.
    /// </summary>
    public void Reset()
    {
        isOpened = false;
        gameObject.SetActive(false);
    }

    public void Close()
    {
        // Clearing the queued action makes CloseAnimationFinished hide the tooltip rather than
        // reopen it.
        building = null;
        modificationAction = null;

        InitiateCloseAnimation();
    }

    private void Reopen(Action modify)
    {
        modificationAction = modify;
        InitiateCloseAnimation();
    }

    private void InitiateOpenAnimation()
    {
        if (animator.isInitialized)
        {
            // Does nothing while the Animator is not initialized.
            animator.SetBool("Open", true);
        }
    }

    private void InitiateCloseAnimation()
    {
        if (animator.isInitialized)
        {
            // the close animation is automatical in case the open is active
            if (animator.GetBool("Open"))
            {
                animator.SetBool("Open", false);
            }
            else
            {
                // Open is already false, so there is no animation to wait for and finishing runs
                // at once.
                CloseAnimationFinished();
            }
        }
    }

    /// <summary>
    /// Either applies the queued change and reopens, or hides the tooltip and marks it closed.
    /// </summary>
    protected void CloseAnimationFinished()
    {
        if (modificationAction != null)
        {
            modificationAction();
            // Cleared after the call; the queued lambda only reparents and refreshes, which leaves
            // this field untouched.
            modificationAction = null;

            InitiateOpenAnimation();
        }
        else
        {
            isOpened = false;
            gameObject.SetActive(false);
        }
    }
}
