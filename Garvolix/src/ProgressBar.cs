/*
 * Shows progress against a requirement as grouped numbers and as a fill whose width scales with
 * the ratio clamped to 0 through 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour
{
	[SerializeField]
	private Text amountText;
	[SerializeField]
	private RectTransform fill;
	[SerializeField]
	private float width;

	public void Init( int progress, int requirement )
	{
		amountText.text = string.Format("{0:n0}/{1:n0}", progress, requirement);

		float progAmount = Mathf.Clamp01((float) progress / (float) requirement);

		if( progAmount > 0.0f )
		{
			// Any progress above zero is drawn at least 40 wide: 1 of 100 with a width of 300
			// gives 3, which is raised to 40.
			fill.sizeDelta = new Vector2(Mathf.Max(progAmount * width, 40), fill.sizeDelta.y);
		}
		else
		{
			fill.sizeDelta = new Vector2(0, fill.sizeDelta.y);
		}
	}

	public void InitMax(int displayNumber = int.MinValue)
	{
		// int.MinValue means no number was given, so MAX is shown.
		amountText.text = displayNumber > int.MinValue ? NanoText.ToThousandsString(displayNumber) : "MAX";
		fill.sizeDelta = new Vector2(Mathf.Max(width, 40), fill.sizeDelta.y);
	}
}
