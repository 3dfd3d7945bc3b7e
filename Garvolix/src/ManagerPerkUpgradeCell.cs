/*
 * Shows one manager perk upgrade row: name, icon, boost text, level label, a progress bar and a
 * cash upgrade button. The Init overload taking an upgrade state hides the button and runs a
 * per-frame coroutine until that upgrade's end time. The overload taking a perk shows the next
 * level's cash cost, and shows the button only below the maximum level. Both go through InitBase,
 * which animates the label and bar when the cell already held a level above zero and sets them
 * directly otherwise.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;
using NanoUtils;
using System;

public class ManagerPerkUpgradeCell : MonoBehaviour
{
    [SerializeField]
    private Text levelLabel;
    [SerializeField]
    private Button upgradeButton;
    [SerializeField]
    private Text perkName;
    [SerializeField]
    private Image perkImage;
    [SerializeField]
    private Text perkBoostLabel;
    [SerializeField]
    private Text cashCost;
    [SerializeField]
    private RectTransform progressBar;
    [SerializeField]
    private RectTransform progressFill;

    /// <summary>
    /// Kept so OnDisable can stop it and OnEnable can restart the same enumerator, which resumes
    /// where it stopped.
    /// </summary>
    private IEnumerator tickCoroutine;
    public ManagerPerkProfile perkProfile;
    private int perkLevel;

    public Action<ManagerPerkProfile> UpgradeManager;

    public ManagerPerkUpgradeCell() { }

    public ManagerPerkUpgradeCell Duplicate()
    {
        ManagerPerkUpgradeCell cell = Instantiate<ManagerPerkUpgradeCell>(this);
        cell.transform.SetParent(transform.parent, false);

        return cell;
    }

    public void Init(ManagerUpgradeState upgrade, int level)
    {
        InitBase(upgrade.Perk, level);
        upgradeButton.gameObject.SetActive(false);
        tickCoroutine = TickUpgrade(upgrade);
        StartCoroutine(tickCoroutine);
    }

    /// <summary>
    /// Yields once per frame and ends once the upgrade's end time has passed; it changes nothing on
    /// screen.
    /// </summary>
    private static IEnumerator TickUpgrade(ManagerUpgradeState upgrade)
    {
        while (true)
        {
            int remaining = (int)(upgrade.EndTime - NanoTime.CurrentTime);
            if (remaining <= 0)
            {
                break;
            }

            yield return null;
        }
    }

    void OnDisable()
    {
        if (tickCoroutine != null) StopCoroutine(tickCoroutine);
    }

    void OnDestroy()
    {
        if (tickCoroutine != null) StopCoroutine(tickCoroutine);
    }

    void OnEnable()
    {
        if (tickCoroutine != null) StartCoroutine(tickCoroutine);
    }

    public void Init(ManagerPerkProfile perk, int level)
    {
        InitBase(perk, level);
        this.cashCost.text = NanoText.ToThousandsString(perk.GetCostForLevel(level + 1).Cash);
        upgradeButton.gameObject.SetActive(level < perk.MaxLevel);
    }

    private void InitBase(ManagerPerkProfile perk, int level)
    {
        // perkLevel is still 0 on the first call, so only a later call, on a cell already set
        // above level 0, animates.
        bool levelIncreased = perkLevel > 0;

        perkProfile = perk;
        perkLevel = level;

        // Bar fraction, clamped to 0..1: level 3 of MaxLevel 10 on a 300-wide bar gives a width of
        // 90, and the width never goes below 40.
        float fill = Mathf.Clamp01((float)level / perk.MaxLevel);

        perkName.text = perk.Name;
        perkImage.sprite = IconUtility.ManagerPerk(perk.ProfileId);

        // Completes any earlier tweens tagged with this perk before new ones start, so they do not
        // fight over the label and bar.
        DOTween.Kill(perk, true);
        if (levelIncreased)
        {
            Sequence sequence = DOTween.Sequence();
            // The boost label grows to 1.2 over 0.3 seconds, swaps its text at full size, then
            // shrinks back over 0.7 seconds; the level label changes when the 0.7-second bar tween
            // ends.
            sequence.Append(this.perkBoostLabel.rectTransform.DOScale(Vector3.one * 1.2f, 0.3f))
                    .AppendCallback(() => this.perkBoostLabel.text = perk.Perk.DisplayedBoost(level, perk))
                    .Append(this.perkBoostLabel.rectTransform.DOScale(Vector3.one, 0.7f))
                    .SetId(perk);

            this.progressFill.DOSizeDelta(new Vector2(Mathf.Max(fill * this.progressBar.sizeDelta.x, 40), this.progressFill.sizeDelta.y), 0.7f)
                .OnComplete(() => this.levelLabel.text = level < perk.MaxLevel ? "Level " + level : "MAX Level Reached")
                .SetId(perk);
        }
        else
        {
            this.perkBoostLabel.text = perk.Perk.DisplayedBoost(level, perk);
            this.progressFill.sizeDelta = new Vector2(Mathf.Max(fill * this.progressBar.sizeDelta.x, 40), this.progressFill.sizeDelta.y);
            this.levelLabel.text = level < perk.MaxLevel ? "Level " + level : "MAX Level Reached";
        }
    }

    public void SetUpgradable(bool isUpgradable)
    {
        // The button is usable only when allowed and below the maximum level; otherwise it is also
        // drawn in greyscale. perkProfile must already be set by Init.
        this.upgradeButton.interactable = isUpgradable && perkLevel < perkProfile.MaxLevel;
        this.upgradeButton.image.material = isUpgradable && perkLevel < perkProfile.MaxLevel ? null : Utility.GreyscaleUIMaterial;
    }

    #region UI Event Handling
    public void OnUpgradeClicked()
    {
        if (UpgradeManager != null)
        {
            UpgradeManager(this.perkProfile);
        }
    }
    #endregion
}
