using DG.Tweening;
using NanoUtils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Background alpha is lower when satisfied, 0x80, about half, and fully opaque when unsatisfied.
/// </summary>
[RequireComponent(typeof(LayoutElement))]
public class ResourceLayoutCell : Selectable, IPointerDownHandler, IPointerUpHandler
{
    public const string COLOR_SATISFIED = "#FFFFFF80";
    public const string COLOR_UNSATISFIED = "#FFFFFFFF";

    public Image Icon;
    public Text Text;
    public GameResource Resource;

    //Sets the background image of the Cell
    public Image Background;
    //Sets the Sprite to be used on the background when this is satisfied
    public Sprite SatisfiedSprite;
    //Sets the Sprite to be used on the background when this is unsatisfied
    public Sprite UnsatisfiedSprite;
    public Sprite SatisfiedBackgroundSprite;
    public Sprite UnsatisfiedBackgroundSprite;

    public GameObject Checkmark;
    public Image AmountBackground;

    public bool ShouldActivate = true;
    public bool IsTextClamped = true;

    private ResourceInfoTooltip tooltip;

    /// <summary>
    /// Icon, text and resource are set here; the returned cell allows chaining after Instantiate.
    /// </summary>
    public ResourceLayoutCell Init(Sprite icon, string text, GameResource resource)
    {
        Icon.sprite = icon;
        // Measured before the text changes, so the width below can change by exactly the text's
        // growth.
        var origTextPreferredWidth = Text.preferredWidth;
        Text.text = text;
        if (IsTextClamped)
        {
            //Resizes the size of the cell based on the text in it. (adding text will make the cell larger)
            GetComponent<LayoutElement>().preferredWidth -= origTextPreferredWidth - Text.preferredWidth;
        }

        this.Resource = resource;

        return this;
    }

    /// <summary>
    /// Background and icon tint follow the colour constants; each optional part is changed only
    /// when assigned.
    /// </summary>
    public void SetSatisfied(bool isSatisfied)
    {
        if (Background != null)
        {
            string colorHexValue = isSatisfied ? COLOR_SATISFIED : COLOR_UNSATISFIED;
            Background.color = colorHexValue.ColorFromHTML();
            Icon.color = colorHexValue.ColorFromHTML();

            //Not required but allows you to change the background sprites if needed depending on the state
            //  You still need to set the sprite to display on the Background Image in the Inspector
            if(SatisfiedBackgroundSprite != null && UnsatisfiedBackgroundSprite != null)
            {
                Background.sprite = isSatisfied ? SatisfiedBackgroundSprite : UnsatisfiedBackgroundSprite;
            }
        }

        if (AmountBackground != null)
        {
            AmountBackground.sprite = isSatisfied ? SatisfiedSprite : UnsatisfiedSprite;
        }

        if (Checkmark != null)
        {
            Checkmark.SetActive(isSatisfied);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        RemoveTooltip();

        // Tooltips open only after the find-collectible feature is unlocked for the player.
        if (ShouldActivate && GameState.Instance.PlayerState.IsUnlocked(Feature.FindCollectible))
        {
            Activate();
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // Closing on release as well as press means the tooltip shows only while the pointer is
        // held.
        RemoveTooltip();
    }

    // Remove the tooltip if it exists
    // The tooltips show up when the resource icon is clicked
    // Setting the tooltip to null allows the tooltip to be recreated the next time it is selected
    private void RemoveTooltip()
    {
        if(tooltip != null)
        {
            tooltip.Close();
            tooltip = null;
        }
    }

    public void Activate()
    {
        // ID zero is the empty collectible placeholder, which has no info to show.
        if (Resource == null || Resource.ID == 0 || !IsInteractable())
        {
            return;
        }

        var newTooltip = ResourceInfoTooltip.Create(transform as RectTransform, Resource.ID);
        // The earlier reference is kept if Create returns null.
        if (newTooltip != null)
        {
            tooltip = newTooltip;
        }
    }
}
