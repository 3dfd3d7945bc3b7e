/*
 * Shows a celebrity's speech bubble for five seconds, and only while the order is running with
 * nothing delivered yet. The text comes from a string key per character, stage and order. When
 * that key is missing, the celebrity's own message is used, but only on the first order of a
 * stage.
 */
using UnityEngine;

public class CelebrityTextNode : MonoBehaviour {
    [SerializeField] private RunningText line;
    [SerializeField] private Animator textboxAnimator;

    public void ShowLine(CelebrityState celebrity)
    {
        if (celebrity != null && ShouldShowForOrder(celebrity))
        {
            GameStrings gameStrings = GameController.Instance.Strings;
            // Character 7, stage 1, order 2 gives the key AirportMenu.7.1.2.
            string textKey = "AirportMenu." + celebrity.Profile.CharacterId + "." + celebrity.CurrentStageIndex() + "." + celebrity.OngoingOrder.OrderIndex;
            if (gameStrings.HasKeyForString(textKey))
            {
                Show(gameStrings.Get(textKey));
            }
            else if(ShouldShowForStage(celebrity))
            {
                Show(celebrity.GetMessage());
            }
            
        }
    }

    private bool ShouldShowForOrder(CelebrityState celebrity)
    {
        return celebrity.OngoingOrder != null && celebrity.OngoingOrder.IsInProgress &&
               celebrity.OngoingOrder.Filled.IsEmpty();
    }

    private bool ShouldShowForStage(CelebrityState celebrity)
    {
        return celebrity.OngoingOrder.OrderIndex == 0;
    }

    private void Show(string text)
    {
        line.text = NanoText.Format(text);
        textboxAnimator.gameObject.SetActive(true);
        // Sizes the box to the number of wrapped lines before the animator opens it.
        textboxAnimator.GetComponent<TextboxSizer>().Resize(line.Lines);

        textboxAnimator.SetBool("Active", true);
        Invoke("Hide", 5f);
    }

    public void Hide() {
        // Cancels the pending auto-hide. The animator is touched only while it is active and
        // enabled.
        CancelInvoke("Hide");
        if (textboxAnimator.isActiveAndEnabled) textboxAnimator.SetBool("Active", false);
    }
}
