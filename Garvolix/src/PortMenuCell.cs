/*
 * Shows one port order as a selectable cell and reads the order from game state by index on every
 * access. Init stores the index and tap callback and draws the cell. Refresh picks the shuffle
 * view, with a clock and a timed redraw when the shuffle ends, or the standard view with the main
 * reward, experience, destination and shipped marker. RefreshPin sets the affordable checkmark or
 * the new marker, and OnSelected marks a non-shuffling order as seen.
 */
using System;
using NanoUtils;
using UnityEngine;
using UnityEngine.UI;

public class PortMenuCell : BaseUIElement
{
    [SerializeField]
    GameObject checkmark = null;
    [SerializeField]
    GameObject newMark = null;
    [SerializeField]
    GameObject rewardNode = null;
    [SerializeField]
    Text cityName = null;
    [SerializeField]
    GameObject clock = null;
    [SerializeField]
    Animator animator = null;
    [SerializeField]
    Image completedImage = null;
    [SerializeField]
    Image firstLayoutImage = null;
    [SerializeField]
    Text firstLayoutAmount = null;
    [SerializeField]
    Image secondLayoutImage = null;
    [SerializeField]
    Text secondLayoutAmount = null;

    /// <summary>
    /// Public so PortMenu can match cells to the selected index.
    /// </summary>
    public int OrderIndex;
    Action<int> onSelect;

    /// <summary>
    /// No order is cached, so the cell shows whatever order is at OrderIndex, including one
    /// replaced by a shuffle.
    /// </summary>
    public PortOrderData Order
    {
        get { return GameState.Instance.TasksState.Port.Orders[OrderIndex]; }
    }

    public void Init(int orderIndex, Action<int> selectAction)
    {
        OrderIndex = orderIndex;
        onSelect = selectAction;
        Refresh();
    }

    public void Refresh()
    {
        if (Order.IsShuffling)
        {
            SetupShuffle();
        }
        else
        {
            SetupStandard();
        }
    }

    public void RefreshPin()
    {
        var completable = StateManager.Instance.TransactionManager.CanTake(Order.Cost);
        // Checkmark only for an affordable, non-shuffling order that has been seen; the new marker
        // only for an unseen, non-shuffling one; both are hidden while shuffling.
        checkmark.SetActive(completable && !Order.IsShuffling && Order.IsSeen);
        newMark.SetActive(!Order.IsShuffling && !Order.IsSeen);
    }

    void SetupStandard()
    {
        var port = GameState.Instance.TasksState.Port;
        var shipped = port.ShippedOrder == Order;

        clock.SetActive(false);
        // The shipped order hides its reward preview and shows the completed image instead.
        rewardNode.SetActive(!shipped);

        // Main reward priority is cash, then gold, then the first collectible; a reward with 0
        // cash and 50 gold shows "+ 50" with the gold icon.
        if (Order.Reward.Cash > 0)
        {
            firstLayoutImage.sprite = GameResource.Cash.Sprite;
            firstLayoutAmount.text = "+ " + NanoText.ToThousandsString(Order.Reward.Cash);
        }
        else if (Order.Reward.Gold > 0)
        {
            firstLayoutImage.sprite = GameResource.Gold.Sprite;
            firstLayoutAmount.text = "+ " + NanoText.ToThousandsString(Order.Reward.Gold);
        }
        else if (Order.Reward.Collectibles.Count > 0)
        {
            var key = Order.Reward.GetFirstCollectible();
            firstLayoutImage.sprite = IconUtility.Collectible(key);
            firstLayoutAmount.text = "+ " + Order.Reward.GetCollectibleAmount(key);
        }
        else 
        {
            rewardNode.SetActive(false);
        }


        if(Order.Reward.Experience > 0)
        {
            secondLayoutImage.sprite = GameResource.Experience.Sprite;
            secondLayoutAmount.text = "+ " + NanoText.ToThousandsString(Order.Reward.Experience);
        }
        else
        {
            // The reward node stays visible only when the order has both a main reward and
            // experience.
            rewardNode.SetActive(false);
        }

        cityName.text = Order.Destination;
        completedImage.gameObject.SetActive(shipped);
        RefreshPin();
    }

    void SetupShuffle()
    {
        clock.SetActive(true);
        rewardNode.SetActive(false);
        checkmark.SetActive(false);
        newMark.SetActive(false);

        cityName.text = "Please wait";
        completedImage.gameObject.SetActive(false);

        // Schedules a redraw when the shuffle ends; MonoBehaviour.Invoke uses scaled time, unlike
        // the menu's realtime countdown.
        Invoke("OnShuffleEnd", (float)(Order.ShuffleEndTime - NanoTime.CurrentTime));
    }

    void OnShuffleEnd()
    {
        Refresh();
    }

    public void CellTapped()
    {
        if (onSelect != null)
        {
            onSelect(OrderIndex);
        }
    }

    public void OnSelected()
    {
        animator.SetBool("Selected", true);
        // A shuffling order is not marked seen, so its new marker can appear once the shuffle
        // ends.
        if (!Order.IsShuffling)
        {
            Order.IsSeen = true;
        }

        RefreshPin();
    }

    public void OnDeselected()
    {
        animator.SetBool("Selected", false);
    }
}
