/*
 * Draws one celebrity in the airport sidebar. UpdateLabels turns the order phase into a clock, a
 * progress bar or a checkmark. ShowTextNode starts a delayed coroutine that pops up the
 * celebrity's speech bubble once no dialogue is running. The coroutine handle is kept so
 * HideAndCancelTextNode and OnDestroy can stop it.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class AirportMenuSidebarCell : MenuSidebarCell {
    [SerializeField] private Image icon, activeProgress, totalProgress;
    [SerializeField] private Image stageIcon;
    [SerializeField] private GameObject clock, progressNode;
	[SerializeField] private Image checkmark;
    [SerializeField] private AirportStageTooltipTarget tooltipTarget;

    [SerializeField] private CelebrityTextNode textNode;
    [SerializeField] private RectTransform textFollowNode;
    
    public CelebrityState Celebrity;

    private CharacterLayer characterLayer;

    public void Init(CelebrityState celebrity) {
        Celebrity = celebrity;

        characterLayer = MenuManager.Instance.CharacterLayer;

        icon.sprite = IconUtility.Celebrity(celebrity.Profile.CharacterId);

        UpdateLabels(false);
    }

    public void UpdateLabels(bool animate = true) {
        // Requires an ongoing order. Each phase shows exactly one of the clock, the progress node
        // and the checkmark.
        AirportOrderData.Phase phase = Celebrity.OngoingOrder.CurrentPhase();

        clock.gameObject.SetActive(phase == AirportOrderData.Phase.Wait);
        progressNode.gameObject.SetActive(phase == AirportOrderData.Phase.Delivery);
		checkmark.gameObject.SetActive(phase == AirportOrderData.Phase.Reward);
        
        if (phase == AirportOrderData.Phase.Delivery) {
            // Each order fills a quarter of the bar. OrderIndex 2 gives 0.5 for finished orders,
            // and a current progress of 0.5 puts the active bar at 0.5 + 0.125 = 0.625.
            float overallProgress = Celebrity.OngoingOrder.OrderIndex / 4f;

            totalProgress.fillAmount = overallProgress;
            if (animate)
                activeProgress.DOFillAmount(overallProgress + Celebrity.OngoingOrder.GetProgress() / 4f, 0.5f);
            else
                activeProgress.fillAmount = overallProgress + Celebrity.OngoingOrder.GetProgress() / 4f;

            stageIcon.sprite = IconUtility.AirportStage(Celebrity.CurrentStageIndex());
        }

        // Set in every phase, unlike the stage icon.
        tooltipTarget.StageNumber = Celebrity.CurrentStageIndex();
    }

    protected override void Animate() {}

    private Coroutine showTextTicker;

    public void ShowTextNode()
    {
        showTextTicker = StartCoroutine(ShowText());
    }

    public void HideTextNode() { textNode.Hide(); }
    public void HideAndCancelTextNode()
    {
        HideTextNode();
        if (showTextTicker != null)
            StopCoroutine(showTextTicker);
    }

    private IEnumerator ShowText()
    {
        // Waits one second, then waits for any character dialogue to end so the bubble does not
        // overlap it.
        yield return new WaitForSeconds(1f);
        yield return new WaitUntil(WaitUntilWhat);
        // Points the bubble at this cell before showing it, since the node follows a transform.
        textNode.GetComponent<RectFollowComponent>().FollowTransform = textFollowNode;
        textNode.ShowLine(Celebrity);
    }

    private bool WaitUntilWhat()
    {
        return !characterLayer.DialogueInProgress;
    }

    private void OnDestroy()
    {
        if (showTextTicker != null)
            StopCoroutine(showTextTicker);
    }
}
