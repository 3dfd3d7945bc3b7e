/*
 * Shows the outcome of a city event after its branch was chosen, then collects the reward.
 * InitWithCityIssue stores the profile and reward that Button_Great later uses.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdvisorMenuIssueResultHolder : BaseUIElement
{
    [SerializeField] private Text categoryLabel = null;
    [SerializeField] private Text issueDescription = null;
    [SerializeField] private ResourceLayout rewardLayout = null;

    private CityEventManager manager = null;

    private CityEventProfile cityEvent = null;
    private ResourceDictionary reward = null;

    private int selectedOption = 0;

    public void InitWithCityIssue(CityEventData data, string category)
    {
        if (data != null)
        {
            categoryLabel.text = category;
            manager = GameController.Instance.CityEventManager;
            cityEvent = GameProfile.Instance.GetProfile<CityEventProfile>(data.ProfileId);
            // ChosenBranch indexes the profile's Branches list, so the message shown is the one
            // for the branch the player picked.
            issueDescription.text = NanoText.Format(cityEvent.Branches[data.ChosenBranch].TweetMessage);
            reward = data.RewardForBranch(data.ChosenBranch);
            rewardLayout.InitWithReward(reward);
        }
    }

    public void Button_Great()
    {
        // The reward animation starts from the on-screen positions of the layout's cells; it is
        // played before the manager collects the reward.
        AnimationData.Create(reward, rewardLayout.GetViewportPositions()).Play();
        manager.CollectEventReward(cityEvent);
        SoundManager.Instance.PlaySoundEffect("mycity_general_click");
    }
}
