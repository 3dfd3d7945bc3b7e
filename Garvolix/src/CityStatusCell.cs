/*
 * Draws one step of the status sidebar in a look picked by relationToCurrent: -1 shows the
 * inactive cell, 0 the active cell with its border, and 1 the active cell without glow, faded to
 * half alpha. Any other value leaves the cell as it was.
 */
using UnityEngine;
using UnityEngine.UI;

public class CityStatusCell : BaseUIElement {

	public RectTransform Border;

	[Header("Active Cell")]

	[SerializeField]
	private GameObject activeCell;

	[SerializeField]
	private Image activeIcon;

	[SerializeField]
	private Text activeText;

	[SerializeField]
	private GameObject glow;

	[SerializeField]
	private Image labelBackground;

	[Header("Inactive Cell")]

	[SerializeField]
	private GameObject inactiveCell;

	[SerializeField]
	private Image inactiveIcon;

	[SerializeField]
	private Text inactiveText;

	public void Init(CityStatusProfile profile, int relationToCurrent) {
		switch (relationToCurrent) {
			case -1:
				inactiveCell.SetActive(true);
				activeCell.SetActive(false);
				
				inactiveIcon.sprite = IconUtility.IconForCityStatusInactive(profile.ProfileId);
				inactiveText.text = profile.Name;
				break;

			case 0:
				inactiveCell.SetActive(false);
				activeCell.SetActive(true);
				
				activeIcon.sprite = IconUtility.IconForCityStatus(profile.ProfileId);
				activeText.text = profile.Name;

				Border.gameObject.SetActive(true);
				break;

			case 1:
				inactiveCell.SetActive(false);
				activeCell.SetActive(true);
				glow.SetActive(false);

				activeIcon.sprite = IconUtility.IconForCityStatus(profile.ProfileId);
				activeText.text = profile.Name;

				// Icon and label background become white at half alpha, while the text keeps its
				// own colour and only its alpha drops to 0.5.
				activeIcon.color = new Color(1, 1, 1, 0.5f);
				activeText.color = new Color(activeText.color.r, activeText.color.g, activeText.color.b, 0.5f);
				labelBackground.color = new Color(1, 1, 1, 0.5f);

				break;
		}
	}
}
