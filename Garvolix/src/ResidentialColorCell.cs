/*
 * Upgrade cell for one building colour, tinted with the colour's MenuColor. Select and Deselect
 * kill any running fill before animating the ring to 1 or 0 over 0.5 s. Unlike the addon cell, the
 * ring stays active at zero.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ResidentialColorCell : ResidentialUpgradeCell
{
    [SerializeField] private Image selected;

    public ColorUpgradeProfile.BuildingColor Color;
    public void Refresh(ColorUpgradeProfile.BuildingColor color, bool isSelected)
    {
        Color = color;
        cellImage.color = color.MenuColor;
        RefreshBase();

        if (isSelected)
            Select();
        else
            Deselect();
    }

    public override void Select()
    {
        selected.DOKill();
        selected.DOFillAmount(1, 0.5f);
        base.Select();
    }

    public override void Deselect()
    {
        selected.DOKill();
        selected.DOFillAmount(0, 0.5f);
        base.Deselect();
    }

}
