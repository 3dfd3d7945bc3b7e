/*
 * Announces a newly unlocked building line and offers a shortcut to build it. Create loads the
 * menu, fills one icon with the base building and the other with the max-level building of that
 * line, stores the profile and sets the header. Initialize plays a one-shot sound and starts a
 * looping sound that fades in. ExitMenu fades the loop out before closing, and Button_ShowMe
 * closes the popup and opens the construction menu for the stored building.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ResidentialLinePopup : BaseMenu {


    [SerializeField]
    private Image lowLevelImage;

    [SerializeField]
    private Image maxLevelImage;

    [SerializeField]
    private Text headerText;

    private AudioSource loopingSFX;

	private BuildingProfile building;

    /// <summary>
    /// Creates the menu and sets its values
    /// </summary>
    public static ResidentialLinePopup Create(BuildingProfile profile)
    {
        ResidentialLinePopup menu = BaseMenu.Load<ResidentialLinePopup>();


        menu.lowLevelImage.sprite = IconUtility.Building(profile.ProfileId);
        // Parameters maps the base ProfileId to the last building of its line, so the two icons
        // show where the line starts and where it ends.
        menu.maxLevelImage.sprite = IconUtility.Building(Parameters.Instance.GetMaxLevelBuildingForBaseBuilding(profile.ProfileId));

		menu.building = profile;
        menu.headerText.text = profile.Name + " line unlocked";

        return menu;
    }

    protected override void Initialize()
    {
        base.Initialize();

        loopingSFX = GetComponent<AudioSource>();
        // Stop and zero volume before Play make the loop start silent. The sequence then waits 1 s
        // and fades to 0.5 over 1 s, so full loop volume arrives 2 s after opening.
        loopingSFX.Stop();

        SoundManager.Instance.PlaySoundEffect("mycity_new_residential_line_sfx");
        loopingSFX.volume = 0.0f;
        loopingSFX.Play();
        // Fade in the looping sfx after a short delay
        DOTween.Sequence()
               .SetDelay(1f)
               .Append(loopingSFX.DOFade(0.5f, 1f));
    }

    public override void ExitMenu()
    {
        // The fade runs on its own after the menu closes, and Stop is called only when the 1 s
        // fade completes.
        if (loopingSFX != null)
            loopingSFX.DOFade(0.0f, 1f).OnComplete(loopingSFX.Stop);
 
        base.ExitMenu();
    }

	public void Button_ShowMe()
    {
        ExitMenu();
        // Uses the profile stored by Create, so this is only meaningful on a popup built through
        // Create.
        MenuManager.Instance.ShowMenu(ConstructionMenu.CreateOnBuilding(building), MenuManager.MenuDisplayMode.Instant);
    }
}
