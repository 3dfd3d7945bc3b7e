/*
 * Base for UI elements that show a tooltip only while pressed: pointer down calls the subclass's
 * OpenTooltip, and pointer up calls its CloseTooltip.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class TooltipTarget : BaseUIElement, IPointerDownHandler, IPointerUpHandler
{
    protected abstract void OpenTooltip();

    protected abstract void CloseTooltip();

    public abstract Vector3 TooltipPosition();

    /// <summary>
    /// Serialized for subclasses; this base class does not read it.
    /// </summary>
    [SerializeField]
    protected RectTransform rectTransform;

    #region

    public void OnPointerDown(PointerEventData eventData)
    {
        OpenTooltip();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        CloseTooltip();
    }

    #endregion
}
