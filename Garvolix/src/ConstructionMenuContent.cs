/*
 * Holds the building cells of one construction menu group, keyed by profile id, and forwards group
 * selection, deselection and refresh requests to every cell. OnScroll rescales each cell's icon by
 * the cell's horizontal world position between the viewport's left and right edges.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ConstructionMenuContent : BaseUIElement
{
	public RectTransform Transform;
	public CanvasGroup CanvasGroup;
	public ScrollRect ScrollRect;
	public RectTransform Content;
	public Dictionary<int, ConstructionMenuCell> BuildingCells = new Dictionary<int, ConstructionMenuCell>();

	public void OnScroll()
	{
		Vector3[] array = new Vector3[2];
		array[0] = ScrollRect.viewport.TransformPoint(ScrollRect.viewport.rect.min);
		array[1] = ScrollRect.viewport.TransformPoint(ScrollRect.viewport.rect.max);
		foreach (KeyValuePair<int, ConstructionMenuCell> buildingCell in BuildingCells)
		{
			buildingCell.Value.IconTransform.localScale = GetCellScale(0.6f, 1f, array[0].x, array[1].x, buildingCell.Value.Transform.position.x);
		}
	}

	/// <summary>
	/// Maps the position to a fraction t across the viewport and scales along a sine arch, so t of
	/// 0 or 1 gives minScale and t of 0.5 gives maxScale. For example, with 0.6 and 1, t = 0.25
	/// gives 0.6 + 0.4 × 0.707 ≈ 0.88. Beyond the edges, t leaves 0..1, the sine turns negative,
	/// and the scale falls below minScale.
	/// </summary>
	private Vector2 GetCellScale(float minScale, float maxScale, float minPosX, float maxPosX, float currentPosX)
	{
		float t = (currentPosX - minPosX) / (maxPosX - minPosX);
		float scale = minScale + (maxScale - minScale) * Mathf.Sin((float)Math.PI * t);
		return new Vector2(scale, scale);
	}

	public void SetActive(bool active)
	{
		base.gameObject.SetActive(active);
	}

	public bool GetCell(int profileId, out ConstructionMenuCell cell)
	{
		return BuildingCells.TryGetValue(profileId, out cell);
	}

	public void OnSelected()
	{
		foreach (KeyValuePair<int, ConstructionMenuCell> buildingCell in BuildingCells)
		{
			buildingCell.Value.OnGroupSelected();
		}
	}

	public void OnDeselected()
	{
		foreach (KeyValuePair<int, ConstructionMenuCell> buildingCell in BuildingCells)
		{
			buildingCell.Value.OnGroupDeselected();
		}
	}

	public void OnRefreshNeeded()
	{
		foreach (KeyValuePair<int, ConstructionMenuCell> buildingCell in BuildingCells)
		{
			buildingCell.Value.OnContainerMarkedForRefresh();
		}
	}
}
