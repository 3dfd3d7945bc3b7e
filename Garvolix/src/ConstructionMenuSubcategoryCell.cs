/*
 * A subcategory tab. Init stores the subcategory and loads its icon. Setup shows the count badge
 * only for positive amounts but always writes the number text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConstructionMenuSubcategoryCell : BaseUIElement
{
	public ConstructionMenuSubcategory Subcategory;

	public RectTransform Transform;

	public Image Icon;

	public Button Button;

	[SerializeField]
	private GameObject numberHolder;

	[SerializeField]
	private Text number;

	public void Init(ConstructionMenuSubcategory category)
	{
		Subcategory = category;
		Icon.sprite = IconUtility.SubcategoryIcon(Subcategory);
	}

	public void Setup(int amount)
	{
		numberHolder.gameObject.SetActive(amount > 0);
		number.text = amount.ToString();
	}
}
