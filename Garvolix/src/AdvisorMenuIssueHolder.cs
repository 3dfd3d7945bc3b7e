/*
 * Shows a pending city event with its two choices and completes it with the branch the player
 * picks. InitWithCityIssue stores the event manager and the event profile. The two button handlers
 * need those stored values, so it must run before either button is used. Enabling the panel can
 * also trigger the second part of the city-events tutorial.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdvisorMenuIssueHolder : BaseUIElement
{
    [SerializeField] private Text categoryLabel = null;
    [SerializeField] private Text issueDescription = null;
    [SerializeField] private Text option1Text = null;
    [SerializeField] private Text option2Text = null;

    private CityEventManager manager = null;

    private CityEventProfile cityEvent = null;

    private int selectedOption = 0;

    private void OnEnable()
    {
        // Fires the "_2" suffix tutorial only after the base CityEvents tutorial is finished and
        // while the "_2" step is not, so it triggers at most until that step is recorded.
        if (GameState.Instance.TutorialState.IsFeatureTutorialFinished(Feature.CityEvents) && !(GameState.Instance.TutorialState.IsFeatureTutorialFinished(Feature.CityEvents, "_2")))
        {
            EventManager.Instance.CallEvent(EventData.Create(GameEvent.TriggerFeatureTutorial).Add("feature", Feature.CityEvents).Add("suffix", "_2"));
        }
    }
    
    /// <summary>
    /// A null data argument leaves labels and stored fields unchanged. The panel then keeps
    /// whatever event it last showed, or has a null manager if it never got one.
    /// </summary>
    public void InitWithCityIssue(CityEventData data, string category)
    {
        if (data != null)
        {
            categoryLabel.text = category;
            manager = GameController.Instance.CityEventManager;
            cityEvent = GameProfile.Instance.GetProfile<CityEventProfile>(data.ProfileId);
            issueDescription.text = NanoText.Format(cityEvent.Summary);
            option1Text.text = cityEvent.BranchA.ButtonText;
            option2Text.text = cityEvent.BranchB.ButtonText;
        }
    }

    public void Button_SelectOptionA()
    {
        // Branch A is sent to the manager as option index 0 and branch B as index 1.
        selectedOption = 0;
        manager.CompleteEvent(cityEvent, selectedOption);
        SoundManager.Instance.PlaySoundEffect("mycity_general_click");
    }

    public void Button_SelectOptionB()
    {
        selectedOption = 1;
        manager.CompleteEvent(cityEvent, selectedOption);
        SoundManager.Instance.PlaySoundEffect("mycity_general_click");
    }
}
