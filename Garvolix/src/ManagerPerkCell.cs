/*
 * Shows one manager perk: icon, name, boost text for a level, and a marker when that level is
 * above the base. Fill highlights a boosted perk by wrapping the boost text in a rich-text color
 * tag from BoostedPerkColor. It also binds the touch handler, so holding the cell shows this
 * perk's tooltip.
 */
using UnityEngine;
using UnityEngine.UI;
using NanoUtils;

public class ManagerPerkCell : MonoBehaviour
{
    [SerializeField]
    private Text nameLabel;
    [SerializeField]
    private Image perkImage;
    [SerializeField]
    private Image modifiedImage;
    [SerializeField]
    private Text boostLabel;
    [SerializeField]
    private ManagerPerkTooltipTouchHandler touchComponent;

    [SerializeField]
    private string BoostedPerkColor;

    public ManagerPerkCell() { }

    public ManagerPerkCell Duplicate()
    {
        // The clone goes under the same parent with local values kept, so it joins the same
        // layout.
        ManagerPerkCell cell = Instantiate<ManagerPerkCell>(this);
        cell.transform.SetParent(transform.parent, false);

        return cell;
    }

    public void Fill(ManagerPerkProfile perk, int currentLevel, int baseLevel)
    {
        if (currentLevel > baseLevel)
        {
            boostLabel.text = "<color=" + this.BoostedPerkColor + ">" + perk.Perk.DisplayedBoost(currentLevel, perk) + "</color>";
        }
        else
        {
            boostLabel.text = perk.Perk.DisplayedBoost(currentLevel, perk);
        }

        perkImage.sprite = IconUtility.ManagerPerk(perk.ProfileId);
        nameLabel.text = perk.Name;
        modifiedImage.gameObject.SetActive(currentLevel > baseLevel);
        touchComponent.Init(perk);
    }
}
