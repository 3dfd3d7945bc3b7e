/*
 * Draws one airport terminal in the menu header: greyed when it has no order, a countdown for
 * timed orders, a checkmark for shippable orders, and an enlarged selected state.
 */
using UnityEngine;
using UnityEngine.UI;
using NanoUtils;

public class AirportMenuHeaderCell : BaseUIElement
{
    [SerializeField] private Transform image = null;
    [SerializeField] private GameObject timer = null;
    [SerializeField] private Text timerText = null;
    [SerializeField] private Animator animator = null;
    [SerializeField] private GameObject checkmark = null;

    /// <summary>
    /// Selected terminals are drawn 10% larger on every axis.
    /// </summary>
    private readonly Vector3 selectedScale = new Vector3(1.1f, 1.1f, 1.1f);
    private readonly Vector3 deselectedScale = new Vector3(1, 1, 1);

    public void Init(bool active)
    {
        image.GetComponent<Image>().material = active ? null : Utility.GreyscaleUIMaterial;
    }

    public void Tick(AirportOrderData order, bool isShipped)
    {
        float remainingTime = 0;
        remainingTime = order.OrderEndTime - NanoTime.CurrentTime;
        // The timer shows only while time remains on a timed order that is neither shuffling nor
        // shipped.
        timer.SetActive(remainingTime > 0 && order.IsTimed && !order.IsShuffling && !isShipped);
        // The text is updated for every timed order, even while the timer object is hidden.
        if (order.IsTimed) timerText.text = NanoTime.TimeToString((int)remainingTime, true);
    }

    public void ToggleTimer(bool showTimer)
    {
        timer.SetActive(showTimer);
    }

    public void RefreshCompletedStatus(bool showCheckmark)
    {
        checkmark.SetActive(showCheckmark);
    }

    public void SetSelected(bool selected)
    {
        image.localScale = selected ? selectedScale : deselectedScale;
        animator.SetBool("Selected", selected);
    }
}
