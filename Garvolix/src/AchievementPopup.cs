/*
 * Shows one achievement as a popup. The factory loads the menu and stores the achievement, then
 * Start fills in the name, shows one star per completed level, plays a sound and triggers the
 * achievements tutorial. A tap fires the animator's "Interrupt" trigger.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AchievementPopup : BaseMenu
{
    private AchievementData achievement;

    [SerializeField]
    private Text nameLabel;
    [SerializeField]
    private List<RectTransform> starObjects;

    protected override Feature FeatureTutorial => Feature.Achievements;
    public override bool IsUnique => false;

    public static AchievementPopup CreateWithAchievement(AchievementData _achievement)
    {
        AchievementPopup newMenu = BaseMenu.Load<AchievementPopup>();
        // Start reads this field, so it has to be assigned here, before the popup's first frame.
        newMenu.achievement = _achievement;
        return newMenu;
    }

    void Start()
    {
        nameLabel.text = achievement.Profile.Name;

        for (int i = 0; i < starObjects.Count; i++)
        {
            // Star i is visible only when level i is done, so with three stars and levels 0 and 1
            // done, the first two show.
            starObjects[i].gameObject.SetActive(achievement.IsLevelProgressDone(i));
        }

        SoundManager.Instance.PlaySoundEffect("mycity_achievement");
        
        TriggerTutorial(FeatureTutorial, false);
    }

    public void OnTap()
    {
        GetComponent<Animator>().SetTrigger("Interrupt");
    }
}
