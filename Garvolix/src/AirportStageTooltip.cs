/*
 * Fills the stage title with "Stage " plus the target's stage number, and fills the description
 * with a localized string whose key ends in that number.
 */
using UnityEngine;
using UnityEngine.UI;

public class AirportStageTooltip : BaseTooltip<AirportStageTooltipTarget>
{
    [SerializeField] private Text stageName;
    [SerializeField] private Text stageText;
    
    public bool Instantiated;

    protected override void Init(AirportStageTooltipTarget target)
    {
        stageName.text = "Stage " + target.StageNumber;
        stageText.text = GameController.Instance.Strings.Get($"AirportMenu.StageDescription.{target.StageNumber}");
    }
}
