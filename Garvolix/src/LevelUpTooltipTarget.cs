/*
 * Opens at most one copy of the tooltip prefab, placed under the prefab's parent, and closes it
 * through that copy.
 */
using UnityEngine;

public class LevelUpTooltipTarget : TooltipTarget
{
    [SerializeField]
    private LevelUpTooltip tooltip;

    private LevelUpTooltip instance;

    public int BuildingId;
    protected override void OpenTooltip()
    {
        if (instance == null && tooltip != null)
        {
            instance = Instantiate(tooltip);
            instance.gameObject.SetActive(true);
            // SetParent keeps the world position by default.
            instance.transform.SetParent(tooltip.transform.parent);
            instance.Expand(this);
        }
    }

    protected override void CloseTooltip()
    {
        if (instance != null)
        {
            instance.Close();
        }
    }
    public override Vector3 TooltipPosition()
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        if (corners.Length >= 4)
        {
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so the anchor
            // is centred between the bottom corners and three quarters up. For a rect spanning y 0
            // to 100, it sits at y 75.
            return new Vector3((corners[0].x + corners[3].x) * 0.5f, Mathf.Lerp(corners[0].y, corners[1].y, 0.75f), rectTransform.position.z);
        }
        else
        {
            return Vector3.zero;
        }
    }
}
