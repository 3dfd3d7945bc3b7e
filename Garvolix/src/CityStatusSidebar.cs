/*
 * Lays out the sidebar's fixed cells over a window of the ordered status list, then moves the glow
 * and background fill to the current status's cell.
 */
using System.Collections.Generic;
using NanoUtils;
using UnityEngine;
using UnityEngine.UI;

public class CityStatusSidebar : BaseUIElement {

	#region Components

	[SerializeField]
	private Image backgroundFill;

	[SerializeField]
	private RectTransform glow;

	[SerializeField]
	private List<CityStatusCell> cells = new List<CityStatusCell>();

	#endregion
	
	public void Init(CityStatusProfile current, List<CityStatusProfile> allProfiles) {
		int start = 0;
		int index = allProfiles.IndexOf(current);

		// From the fifth status on the window scrolls: with 6 cells and the current at index 5 of
		// 10, start is 1, putting it in the second-to-last cell; a current last status ends the
		// window at the list's end.
		if (index >= 4) {
			if (allProfiles.Count > index + 1) {
				start = index - (cells.Count - 2);
			} else {
				start = Mathf.Max(allProfiles.Count - cells.Count, 0);
			}
		}

		for (int i = 0; i < cells.Count; i++) {
			CityStatusCell cell = cells[i];
			CityStatusProfile profile = allProfiles[start + i];

			// Relation compares profile ids, not list positions.
			int relationToCurrent = current.ProfileId == profile.ProfileId ? 0 :
										current.ProfileId < profile.ProfileId ? 1 : -1;

			cell.Init(profile, relationToCurrent);

			if (relationToCurrent == 0) {
				DetermineSidebarFillPosition(cell.GetComponent<RectTransform>(), cell.Border);
			}
		}
	}

	private void DetermineSidebarFillPosition(RectTransform cell, RectTransform cellBorder) {
		glow.position = cellBorder.position;
		glow.sizeDelta = new Vector2(cell.rect.width + 20, glow.sizeDelta.y);
		glow.gameObject.SetActive(cellBorder.gameObject.activeSelf);

		float height = GetComponent<RectTransform>().rect.height;
		float currentYPos = glow.anchoredPosition.y;
		// The fill is the glow's anchored y as a fraction of the sidebar height.
		float fillAmount = currentYPos / height;

		backgroundFill.fillAmount = fillAmount;
	}
}
