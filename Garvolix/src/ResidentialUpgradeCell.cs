/*
 * Base cell for upgrade menus that tracks one pointer at a time. A press fires CellFocused, and a
 * release fires CellReleased with the screen position when the cell is not selected. Once
 * RefreshBase has armed drag-and-drop, a drag lifts a scaled copy of the cell image that follows
 * the pointer, while the original is hidden. Releasing or cancelling removes the copy and restores
 * the original. Subscribe and Unsubscribe turn plain actions into the event delegate types through
 * Bind.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ResidentialUpgradeCell : MonoBehaviour
    , IPointerDownHandler
    , IPointerUpHandler
    , IDragHandler
    , IBeginDragHandler
{
    [SerializeField] protected Image cellImage;

    /// <summary>
    /// Set by RefreshBase and cleared by each accepted press.
    /// </summary>
    [HideInInspector] public bool touchDirty;
    [HideInInspector] public bool IsSubscribed;
    [HideInInspector] public bool IsSelected;

    /// <summary>
    /// Off until RefreshBase runs. While off, a drag neither creates nor moves a floating copy.
    /// </summary>
    private bool dragAndDrop = false;

    private Image floatingImage;
    /// <summary>
    /// The pointer that owns the cell; null means free. Only events carrying this same
    /// PointerEventData are handled.
    /// </summary>
    protected PointerEventData touch;

    public delegate void CellFocusedHandler(ResidentialUpgradeCell cell);
    public event CellFocusedHandler CellFocused;

    public delegate void CellReleasedHandler(ResidentialUpgradeCell cell, Vector2 screenPosition);
    public event CellReleasedHandler CellReleased;

    protected void RefreshBase()
    {
        touchDirty = true;
        dragAndDrop = true;
    }

    public virtual void Select()
    {
        IsSelected = true;
    }

    public virtual void Deselect()
    {
        IsSelected = false;
    }

    public void Subscribe(System.Action<ResidentialUpgradeCell> onFocus, System.Action<ResidentialUpgradeCell, Vector2> onRelease)
    {
        CellFocused += Bind<CellFocusedHandler>(onFocus);
        CellReleased += Bind<CellReleasedHandler>(onRelease);
        IsSubscribed = true;
    }

    public void Unsubscribe(System.Action<ResidentialUpgradeCell> onFocus, System.Action<ResidentialUpgradeCell, Vector2> onRelease)
    {
        // The handlers built here equal the ones the matching Subscribe added, so they are removed.
        CellFocused -= Bind<CellFocusedHandler>(onFocus);
        CellReleased -= Bind<CellReleasedHandler>(onRelease);
        IsSubscribed = false;
    }

    private static T Bind<T>(System.Delegate callback) where T : class
    {
        // Single-target callbacks bind to their own method, so equal callbacks give equal handlers.
        if (callback.GetInvocationList().Length == 1)
            return System.Delegate.CreateDelegate(typeof(T), callback.Target, callback.Method) as T;
        // A multi-target callback is wrapped through its Invoke method, so the handler calls its
        // whole invocation list.
        return System.Delegate.CreateDelegate(typeof(T), callback, "Invoke") as T;
    }

    public void ResetLiftedItemAndCancelTouch()
    {
        // Clearing touch lets the next press be accepted even if no pointer-up arrives.
        touch = null;

        if (floatingImage != null)
        {
            Destroy(floatingImage.gameObject);
            cellImage.transform.DOScale(1, 0.1f);
            cellImage.gameObject.SetActive(true);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // A second pointer is ignored while one holds the cell.
        if (touch != null)
            return;

        touchDirty = false;

        touch = eventData;

        if (CellFocused != null)
            CellFocused.Invoke(this);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (touch != eventData)
            return;

        ResetLiftedItemAndCancelTouch();

        // Release is reported only for an unselected cell, after the floating copy has been
        // removed.
        if (CellReleased != null && !IsSelected)
            CellReleased.Invoke(this, eventData.position);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (touch != eventData)
            return;

        if (dragAndDrop && floatingImage != null)
        {
            Vector2 pos;
            // The copy sits under this cell's parent, so the pointer is converted into that
            // rectangle's local space with the UI camera and used as the anchored position.
            RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)floatingImage.rectTransform.parent, eventData.position, GameController.Instance.UICamera, out pos);

            floatingImage.rectTransform.anchoredPosition = pos;
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (touch != eventData)
            return;

        if (dragAndDrop)
        {
            // The clone goes under the same parent at 1.4x scale, and the original stays hidden
            // until ResetLiftedItemAndCancelTouch restores it.
            floatingImage = Instantiate(cellImage);
            floatingImage.transform.SetParent(transform.parent, false);
            floatingImage.transform.localScale = new Vector3(1.4f, 1.4f, 1.4f);
            cellImage.gameObject.SetActive(false);
        }
    }

}
