using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Construction category cell.
/// </summary>
/// <remarks>
/// This is the control that handles each of the category cell. It's fairly simple, and reacts upon setup activating
/// (or deactivating) the specified GameObject, and change the Unlocked building number.
/// </remarks>
public class ConstructionCategoryCell : MonoBehaviour
{
    public ConstructionMenuCategory Category;

    [SerializeField] GameObject numberHolder = null;
    [SerializeField] Text number = null;

    /// <summary>
    /// Setup the number of newly unlocked buildings from
    /// a specific type of building.
    /// </summary>
    public void Setup(int amount)
    {
        // Zero hides the badge but the text is still set, so re-showing it later reads 0 until
        // Setup is called again.
        numberHolder.gameObject.SetActive(amount > 0);
        number.text = amount.ToString();
    }

    /// <summary>
    /// Show an exclamation mark instead of the number of buildings.
    /// </summary>
    public void SetupExclamationMark(bool isActive)
    {
        numberHolder.gameObject.SetActive(isActive);
        // The text is replaced even when hidden, so a later Setup is needed to restore the number.
        number.text = "!";     
    }
}
