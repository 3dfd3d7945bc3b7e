/*
 * Sets a title and a number formatted by NanoText.ToThousandsString.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdvisorMenuInfoCell : BaseUIElement {

	[SerializeField]
	Text titleLabel;

	[SerializeField]
	Text numberLabel;

	public void Init (string title, int number)
	{
		titleLabel.text = title;
		numberLabel.text = NanoText.ToThousandsString (number);
	}
}
