/*
 * Upgrade cell for one addon. Refresh stores the addon, titles the cell, rearms base touch
 * handling and then applies the selection state.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ResidentialAddonCell : ResidentialUpgradeCell
{
    [SerializeField] private Image selectedCircle;
    [SerializeField] private Text title;

    public AddonUpgradeProfile Addon;

    public void Refresh(AddonUpgradeProfile addon, bool isSelected)
    {
        Addon = addon;
        title.text = addon.Name;
        RefreshBase();

        if (isSelected)
            Select();
        else
            Deselect();
    }

    public override void Select()
    {
        selectedCircle.DOKill();
        selectedCircle.gameObject.SetActive(true);
        selectedCircle.DOFillAmount(1, 0.5f);
        base.Select();
    }

    public override void Deselect()
    {
        selectedCircle.DOKill();
        // The circle is hidden only once the fill reaches 0. Select kills this tween first, so a
        // quick reselect keeps the circle visible.
        selectedCircle.DOFillAmount(0, 0.5f).OnComplete(()=>
        {
            selectedCircle.gameObject.SetActive(false);
        });
        base.Deselect();
    }
}
