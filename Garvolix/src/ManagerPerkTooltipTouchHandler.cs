/*
 * Turns press-and-hold on a perk cell into the shared tooltip. A press schedules DisplayTooltip
 * after 0.2 seconds, and a release, the start of a drag or disabling the cell cancels it; release
 * and disable also close the tooltip. Init must set the perk before the delay ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ManagerPerkTooltipTouchHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler, IBeginDragHandler
{
    [SerializeField]
    private Transform tooltipPositionParent;
    [SerializeField]
    private Transform tooltipOrderingParent;
    [SerializeField]
    private ManagerPerkTooltip tooltip;

    private ManagerPerkProfile perk;

    public void Init(ManagerPerkProfile perk)
    {
        this.perk = perk;
    }

    public void OnPointerUp(PointerEventData data)
    {
        CancelInvoke("DisplayTooltip");
        tooltip.Close();
    }

    public void OnPointerDown(PointerEventData data)
    {
        Invoke("DisplayTooltip", 0.2f);
    }

    /// <summary>
    /// Empty, but Unity's event system delivers begin-drag only to objects that also handle drag.
    /// </summary>
    public void OnDrag(PointerEventData data) { }

    public void OnBeginDrag(PointerEventData data)
    {
        CancelInvoke("DisplayTooltip");
    }

    public void DisplayTooltip()
    {
        tooltip.Open(perk, tooltipPositionParent, tooltipOrderingParent);
    }

    protected void OnDisable()
    {
        CancelInvoke("DisplayTooltip");
        tooltip.Close();
    }
}
