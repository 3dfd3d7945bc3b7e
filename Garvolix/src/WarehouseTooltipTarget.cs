/*
 * Opens one clone of a tooltip template beside the template, expanded for this target, and closes
 * it on request. The tooltip is placed at the horizontal centre of the target's rect, three
 * quarters of the way up.
 */
using UnityEngine;
using UnityEngine.UI;

public class WarehouseTooltipTarget : TooltipTarget
{
	[SerializeField] private WarehouseTooltip tooltip;
	private WarehouseTooltip instance;

	public int ContractId;

	protected override void OpenTooltip()
	{
		// Opening again while the clone exists does nothing.
		if (instance == null && tooltip != null)
		{
			instance = Instantiate(tooltip, tooltip.transform.parent);
			instance.gameObject.SetActive(true);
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

	public void Open()
	{
		OpenTooltip();
	}

	public void Close()
	{
		CloseTooltip();
	}

	public override Vector3 TooltipPosition()
	{
		Vector3[] worldCorners = new Vector3[4];
		rectTransform.GetWorldCorners(worldCorners);

		if (worldCorners.Length < 4) return Vector3.zero;
		// The corners come in the order bottom-left, top-left, top-right, bottom-right. With a
		// bottom y of 100 and a top y of 200, y is 175.
		return new Vector3((worldCorners[0].x + worldCorners[3].x) / 2f,
			Mathf.Lerp(worldCorners[0].y, worldCorners[1].y, 0.75f), rectTransform.position.z);
	}
}
