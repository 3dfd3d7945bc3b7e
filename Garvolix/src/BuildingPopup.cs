/*
 * Builds a detail popup for a tapped building and fills it according to the building's profile
 * type. CreateWithBuilding loads the panel and records the building in target. It then positions
 * the panel, fills the shared header, shows the selection indicator, runs exactly one setup method
 * chosen by type, and plays a tap sound. The celebrity, business deco and landmark setups
 * subscribe to their state's RewardCollected event so that a collection reruns the setup. They
 * also start a per-frame countdown that closes the popup when it reaches zero, and store the
 * matching unsubscribe method in releaseListener. DestroySelf reports a collapsed moodlet, calls
 * that release method and hides the selection indicator before the base teardown.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Detail panel for a tapped building, with sections shown or hidden by building type.
/// </summary>
public class BuildingPopup : BillboardBaseMenu
{
    /// <summary>
    /// Shared name and category icon section; SetupCelebrity hides it, and no other setup changes
    /// it.
    /// </summary>
    [SerializeField, Header("Common header")]
    private GameObject commonHeaderInfoHolder;
    [SerializeField]
    private Image type;
    [SerializeField]
    private Text nameLabel;

    [SerializeField, Header("Moodlets")]
    private GameObject moodletInfoHolder;
    [SerializeField]
    private Text moodletDescriptionLabel;

    [SerializeField, Header("Residential")]
    private GameObject residentialInfoHolder;
    [SerializeField]
    private Image wealth;
    [SerializeField]
    private Text population;
    [SerializeField]
    private Text levelLabel;
    [SerializeField]
    private Button moveButton;

    [SerializeField, Header("Periodic reward")]
    private GameObject periodicRewardInfoHolder;
    [SerializeField]
    private Text totalTimeLabel;
    [SerializeField]
    private Text rewardAmount;
    [SerializeField]
    private Image rewardIcon;
    /// <summary>
    /// Parent of the countdown text; each reward setup shows it only while a countdown coroutine is
    /// running.
    /// </summary>
    [SerializeField]
    private GameObject periodicRewardTimerNode;
    [SerializeField]
    private Text timer;

    [SerializeField, Header("Celebrity")]
    private GameObject celebrityInfoHolder;
    [SerializeField]
    private Text celebrityLevelLabel;
    [SerializeField]
    private Text celebrityProfessionLabel;
    [SerializeField]
    private Text celebrityNameLabel;
    [SerializeField]
    private Image celebrityThumbnailIcon;
   
    /// <summary>
    /// Building this popup describes, set by CreateWithBuilding and read by every setup method, by
    /// the move button and by DestroySelf.
    /// </summary>
    private BuildingController target;
    /// <summary>
    /// Unsubscribe method matching the last reward setup that got past its early return; it stays
    /// null for residential and default popups.
    /// </summary>
    private System.Action releaseListener;
    bool isAvailable;

    /// <summary>
    /// Large negative z offset puts this panel in front of other billboards.
    /// </summary>
    public override int ZOffset { get { return -10000; } }
    /// <summary>
    /// True while the player is viewing another player's city, the same flag the setups check to
    /// hide moodlets, moving and countdowns.
    /// </summary>
    public override bool IsVisit { get { return GameController.Instance.VisitManager.IsVisiting; } }

    /// <summary>
    /// Loads the panel, fills it for bc and returns it; the caller is expected to display it.
    /// </summary>
    public static BuildingPopup CreateWithBuilding(BuildingController bc)
    {
        BuildingPopup menu = Load<BuildingPopup>();
        menu.TrackedObject = bc.gameObject;
        menu.target = bc;
        // Starts at the building base, pushes out sideways from the camera's yaw by 60% of the
        // ground offset, then lifts it one unit.
        menu.Offset = bc.GetBottomPosition() +
                      Quaternion.AngleAxis(Camera.transform.eulerAngles.y + 90f,
                          bc.transform.up)*bc.GetOffsetGroundPosition()*0.6f + new Vector3(0, 1f, 0);

        // The name is shown in upper case whatever its stored casing.
        menu.nameLabel.text = bc.State.Name.ToUpper();

        // Maps the object type to a construction menu category so the header icon matches the
        // building menu's icon for that category.
        ConstructionMenuCategory category = ConstructionMenuCategoryUtil.ToMenuCategory(bc.Profile.Type);
        menu.type.sprite = IconUtility.CategoryType(category);

        // Paired with HideSelectionIndicator in DestroySelf.
        bc.ShowSelectionIndicator();

        // Exactly one setup runs; Decoration and any other unlisted type fall to SetupDefault.
        switch (bc.Profile.Type)
        {
            case LevelObjectProfile.ObjectType.Residential:
                menu.SetupResidential();
                break;
            case LevelObjectProfile.ObjectType.Celebrity:
                menu.SetupCelebrity();
                break;
            case LevelObjectProfile.ObjectType.BusinessDeco:
                menu.SetupBusinessDeco();
                break;
            case LevelObjectProfile.ObjectType.Landmark:
                menu.SetupLandmark();
                break;
            default:
                menu.SetupDefault();
                break;
        }
        
        // The sound plays after setup, so it plays even when a setup returned early.
        PlaySound(bc.Profile);

        return menu;
    }


    /// <summary>
    /// Only the residential section is hidden; the other section holders keep whatever state the
    /// loaded prefab gives them.
    /// </summary>
    private void SetupDefault()
    {
        residentialInfoHolder.SetActive(false);
    }

    private void SetupResidential()
    {
        var rbCon = target as ResidentialBuildingController;
        // Visibility follows the cast, so a Residential-typed profile on a different controller
        // type shows no residential section.
        residentialInfoHolder.SetActive(rbCon != null);

        if (rbCon == null)
        {
            return;
        }

        // The n0 format adds group separators and drops decimals, for example 12345 becomes 12,345
        // under an English culture.
        population.text = string.Format("{0:n0}", rbCon.State.Population);
        // Wealth is scaled by 3, so a wealth of 2 fills two thirds of the bar.
        wealth.fillAmount = rbCon.State.Wealth / 3f;
        levelLabel.text = rbCon.State.Level.ToString();

        // Uses the same visibility rule as DestroySelf, which reports a collapse only when the
        // moodlet was shown, so the two checks must stay in step.
        var moodletVisible = rbCon.State.Moodlet != null && !GameController.Instance.VisitManager.IsVisiting;
        moodletInfoHolder.SetActive(moodletVisible);
        if (moodletVisible)
        {
            moodletDescriptionLabel.text = NanoText.Format(rbCon.State.Moodlet.Profile.Description);   
        }

        // Moving is hidden while visiting another city and until building editing is unlocked; the
        // click handler checks the unlock again.
        moveButton.gameObject.SetActive(!GameController.Instance.VisitManager.IsVisiting && GameState.Instance.PlayerState.IsUnlocked(Feature.BuildingEditing));
    }

    /// <summary>
    /// Opens the relocation menu for the current target at once.
    /// </summary>
    public void OnMoveButtonClicked()
    {
        if (GameState.Instance.PlayerState.IsUnlocked(Feature.BuildingEditing))
        {
            var menu = BuildingRelocationMenu.Create(target, true);
            MenuManager.Instance.ShowMenu(menu, MenuManager.MenuDisplayMode.Instant);     
        }
    }

    /// <summary>
    /// Runs at creation and again each time the celebrity's reward is collected, refreshing every
    /// label it fills.
    /// </summary>
    private void SetupCelebrity()
    {
        var cbCon = target as CelebrityBuildingController;
        commonHeaderInfoHolder.SetActive(false);
        // Reward sections show for any celebrity controller, but are left unfilled when no reward
        // is possible.
        periodicRewardInfoHolder.SetActive(cbCon != null);
        celebrityInfoHolder.SetActive(cbCon != null);
        // When no reward is possible, the sections stay visible but keep their earlier text, and
        // no event handler or release method is set.
        if (cbCon == null || !cbCon.State.IsRewardPossible)
        {
            return;
        }
        celebrityLevelLabel.text = cbCon.State.Level.ToString();

        // With no residing celebrity, the name, profession and thumbnail keep their earlier
        // values.
        var residingCelebrity = cbCon.State.ResidingCelebrity;
        if (residingCelebrity != null)
        {
            celebrityNameLabel.text = residingCelebrity.Name;
            celebrityProfessionLabel.text = residingCelebrity.Profession + "'s Mansion";
            celebrityThumbnailIcon.sprite = IconUtility.Celebrity(residingCelebrity.CharacterId);
        }
        // Unsubscribing first keeps a single handler, since a collected reward calls this setup
        // again.
        cbCon.State.RewardCollected -= OnCelebrityRewardCollected;
        cbCon.State.RewardCollected += OnCelebrityRewardCollected;

        // For example, a period that the time helper renders as "2 hours" gives the label "every 2
        // hours".
        totalTimeLabel.text = string.Format("every {0}", NanoTime.TimeToVerboseString(cbCon.Profile.PeriodicPeriod, true));
        
        // Only the first resource in the reward map is shown.
        foreach (var entry in cbCon.Profile.PeriodicReward.GetResourceMap())
        {
            rewardIcon.sprite = entry.Key.Sprite;
            rewardAmount.text = string.Format("{0}", NanoText.ToThousandsString(entry.Value));
            break;
        }

        if (cbCon.State.IsRewardCollectable || GameController.Instance.VisitManager.IsVisiting)
        {
            periodicRewardTimerNode.SetActive(false);
        }
        else
        {
            periodicRewardTimerNode.SetActive(true);
            // Every reward-collected reset starts another countdown coroutine on top of any still
            // running.
            StartCoroutine(CelebrityCountdown(cbCon));
        }

        // Called on destroy to remove the RewardCollected handler.
        releaseListener = CelebrityTimerRelease;
        // The moodlet is checked only after the reward fields, so a celebrity with no possible
        // reward never updates its moodlet section.
        var moodletVisible = cbCon.State.Moodlet != null && !GameController.Instance.VisitManager.IsVisiting;
        moodletInfoHolder.SetActive(moodletVisible);
        if (moodletVisible)
        {
            moodletDescriptionLabel.text = NanoText.Format(cbCon.State.Moodlet.Profile.Description);
        }
    }

    /// <summary>
    /// Stored in releaseListener; it casts target again rather than keeping a reference to the
    /// controller.
    /// </summary>
    private void CelebrityTimerRelease()
    {
        CelebrityBuildingController cbCon = target as CelebrityBuildingController;
        if (cbCon != null)
        {
            cbCon.State.RewardCollected -= OnCelebrityRewardCollected;
        }
    }

    /// <summary>
    /// Rerunning the full setup refreshes the labels and may start another countdown if the reward
    /// is not yet collectable.
    /// </summary>
    private void OnCelebrityRewardCollected()
    {
        SetupCelebrity();
    }

    /// <summary>
    /// Reads the state on every iteration, so a change to NextRewardTime while open shows up on the
    /// next frame.
    /// </summary>
    private IEnumerator CelebrityCountdown(CelebrityBuildingController cbc)
    {
        while (true)
        {
            // Cast to whole seconds; the loop runs each frame until zero or less, then hides the
            // timer and closes the panel.
            var remainingTime = (int)(cbc.State.NextRewardTime - NanoTime.CurrentTime);
            timer.text = NanoTime.TimeToString(remainingTime, false);

            // The int cast truncates toward zero, so 0.4 or -0.5 seconds left both give 0 and end
            // the loop, while 65.7 shows as 65.
            if (remainingTime <= 0) break;

            yield return null;
        }
        periodicRewardTimerNode.SetActive(false);
        // The popup closes once the reward is due instead of switching to the collectable layout.
        Close();
    }

    /// <summary>
    /// Follows the same steps as SetupCelebrity for the reward section only; it touches neither the
    /// header, the celebrity section nor the moodlet section.
    /// </summary>
    private void SetupBusinessDeco()
    {
        var bdbCon = target as BusinessDecoBuildingController;
        periodicRewardInfoHolder.SetActive(bdbCon != null);
        if (bdbCon == null || !bdbCon.State.IsRewardPossible)
        {
            return;
        }
        // The handler is removed before it is added, because a collection reruns this setup and
        // would otherwise attach it twice.
        bdbCon.State.RewardCollected -= OnBusinessDecoRewardCollected;
        bdbCon.State.RewardCollected += OnBusinessDecoRewardCollected;

        totalTimeLabel.text = string.Format("every {0}", NanoTime.TimeToVerboseString(bdbCon.Profile.PeriodicPeriod, true));
        
        // Only the first resource in the map is shown, as in the celebrity setup.
        foreach (var entry in bdbCon.Profile.PeriodicReward.GetResourceMap())
        {
            rewardIcon.sprite = entry.Key.Sprite;
            rewardAmount.text = string.Format("{0}", NanoText.ToThousandsString(entry.Value));
            break;
        }

        // No countdown when the reward is already collectable or while visiting.
        if (bdbCon.State.IsRewardCollectable || GameController.Instance.VisitManager.IsVisiting)
        {
            periodicRewardTimerNode.SetActive(false);
        }
        else
        {
            periodicRewardTimerNode.SetActive(true);
            StartCoroutine(BusinessDecoCountdown(bdbCon));
        }

        // Set only after the subscription above, so DestroySelf releases the handler only when one
        // was added.
        releaseListener = BusinessDecoTimerRelease;
    }

    private void BusinessDecoTimerRelease()
    {
        BusinessDecoBuildingController bdbCon = target as BusinessDecoBuildingController;
        if (bdbCon != null)
        {
            bdbCon.State.RewardCollected -= OnBusinessDecoRewardCollected;
        }
    }

    private void OnBusinessDecoRewardCollected()
    {
        SetupBusinessDeco();
    }

    /// <summary>
    /// Works like CelebrityCountdown, ending at zero by hiding the timer and closing the popup.
    /// </summary>
    private IEnumerator BusinessDecoCountdown(BusinessDecoBuildingController bdbc)
    {
        while (true)
        {
            var remainingTime = (int)(bdbc.State.NextRewardTime - NanoTime.CurrentTime);
            timer.text = NanoTime.TimeToString(remainingTime, false);

            if (remainingTime <= 0) break;

            yield return null;
        }
        periodicRewardTimerNode.SetActive(false);
        Close();
    }

    /// <summary>
    /// Follows the business deco setup, but the countdown is gated on collectable tourists.
    /// </summary>
    private void SetupLandmark()
    {
        var lbc = target as LandmarkBuildingController;
        periodicRewardInfoHolder.SetActive(lbc != null);
        if (lbc == null || !lbc.State.IsRewardPossible)
        {
            return;
        }
        // As in the other reward setups, the handler is removed before it is added so that reruns
        // keep a single handler.
        lbc.State.RewardCollected -= OnLandmarkRewardCollected;
        lbc.State.RewardCollected += OnLandmarkRewardCollected;

        totalTimeLabel.text = string.Format("every {0}", NanoTime.TimeToVerboseString(lbc.Profile.PeriodicPeriod, true));
        
        foreach (var entry in lbc.Profile.PeriodicReward.GetResourceMap())
        {
            rewardIcon.sprite = entry.Key.Sprite;
            rewardAmount.text = string.Format("{0}", NanoText.ToThousandsString(entry.Value));
            break;
        }

        // Landmarks gate the countdown on collectable tourists rather than a collectable reward.
        if (lbc.State.IsTouristsCollectable || GameController.Instance.VisitManager.IsVisiting)
        {
            periodicRewardTimerNode.SetActive(false);
        }
        else
        {
            periodicRewardTimerNode.SetActive(true);
            // The countdown still measures time to NextRewardTime.
            StartCoroutine(LandmarkCountdown(lbc));
        }

        releaseListener = LandmarkTimerRelease;
    }

    private void LandmarkTimerRelease()
    {
        LandmarkBuildingController lbc = target as LandmarkBuildingController;
        if (lbc != null)
        {
            lbc.State.RewardCollected -= OnLandmarkRewardCollected;
        }
    }

    private void OnLandmarkRewardCollected()
    {
        SetupLandmark();
    }

    /// <summary>
    /// Works like the other countdowns: it updates each frame and closes the popup at zero.
    /// </summary>
    private IEnumerator LandmarkCountdown(LandmarkBuildingController lbc)
    {
        while (true)
        {
            var remainingTime = (int)(lbc.State.NextRewardTime - NanoTime.CurrentTime);
            timer.text = NanoTime.TimeToString(remainingTime, false);

            if (remainingTime <= 0) break;

            yield return null;
        }
        periodicRewardTimerNode.SetActive(false);
        Close();
    }

    /// <summary>
    /// Static because it uses only the profile, never the popup's state.
    /// </summary>
    private static void PlaySound(BuildingProfile profile)
    {
        // A profile's own tap sound wins; otherwise the type picks a default, and types not listed
        // stay silent.
        if (string.IsNullOrEmpty(profile.TapSound))
        {
            // Decoration gets a default sound here even though its popup uses SetupDefault;
            // BusinessDeco has no default sound.
            switch (profile.Type)
            {
                case LevelObjectProfile.ObjectType.Residential:
                    SoundManager.Instance.PlayRandomSoundEffect(Sound.ResidentialSounds);
                    break;
                case LevelObjectProfile.ObjectType.Decoration:
                    SoundManager.Instance.PlayRandomSoundEffect(Sound.DecorationSounds);
                    break;
                case LevelObjectProfile.ObjectType.Landmark:
                    SoundManager.Instance.PlayRandomSoundEffect(Sound.LandmarkSounds);
                    break;
                case LevelObjectProfile.ObjectType.Celebrity:
                    SoundManager.Instance.PlaySoundEffect("mycity_amb_celebrity_house");
                    break;
            }
        }
        else
        {
            SoundManager.Instance.PlaySoundEffect(profile.TapSound);
        }
    }

    /// <summary>
    /// Empty override: nothing here recomputes Offset after CreateWithBuilding has set it.
    /// </summary>
    public override void RefreshOffset()
    {
    }

    /// <summary>
    /// The moodlet event goes out first, then the reward handler is released, then the indicator is
    /// hidden, all before the base teardown.
    /// </summary>
    public override void DestroySelf()
    {
        // An open moodlet is reported collapsed when the popup goes away, unless visiting.
        var rbCon = target as ResidentialBuildingController;
        if (rbCon != null)
        {
            var moodletVisible = rbCon.State.Moodlet != null && !GameController.Instance.VisitManager.IsVisiting;
            if (moodletVisible)
            {
                // The event carries the building's object id so listeners can tell which
                // building's moodlet closed.
                EventData ed = EventData.Create(GameEvent.MoodletCollapsed, target.State.ObjectId);
                EventManager.Instance.CallEvent(ed);
            }
        } 
        // The value is null when no reward setup got past its early return, so nothing needs
        // releasing.
        if (releaseListener != null)
        {
            releaseListener();
        }
        // Needs target to be set; every Create path sets it before returning.
        target.HideSelectionIndicator();
        base.DestroySelf();
    }
}
