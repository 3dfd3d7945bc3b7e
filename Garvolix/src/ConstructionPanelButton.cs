/*
 * Inspector references for a category button. Setup shows the badge only for a positive count but
 * always writes the number text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConstructionPanelButton : BaseUIElement
{
	public ConstructionMenuCategory Type;

	public Animator Animator;

	public Image Image;

	public RectTransform RectTransform;

	public Vector3 DefaultPosition;

	[SerializeField]
	private GameObject numberHolder;

	[SerializeField]
	private Text number;

	public void Setup(int amount)
	{
		numberHolder.gameObject.SetActive(amount > 0);
		number.text = amount.ToString();
	}
}
