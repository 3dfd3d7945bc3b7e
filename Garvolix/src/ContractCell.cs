/*
 * A selectable UI cell that shows a contract's collectible image and turns pointer input into
 * focus, tap, double-tap, drag-begin and release events. A press is accepted only when no other
 * pointer is tracked and the cell is not unfocused. CellFocused fires 0.1 s after the press unless
 * the release kills that delay first. When Refresh marks the cell unlocked and gives it a floating
 * layer, starting a drag clones the image onto that layer and hides the original. Dragging moves
 * the clone, and the release then reports its screen position instead of a tap.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ContractCell : Selectable, IPointerDownHandler, IPointerUpHandler, IDragHandler, IBeginDragHandler {
    public delegate void CellFocusedHandler(ContractCell cell);
    public delegate void CellReleasedHandler(ContractCell cell, Vector2 screenPosition);
    public delegate void CellTappedHandler(ContractCell cell);
    public delegate void CellDoubleTappedHandler(ContractCell cell);
    public delegate void CellDragBeganHandler(ContractCell cell);


    /// <summary>
    /// Mirrors the unlocked flag given to Refresh, which also decides whether dragging can lift the
    /// collectible.
    /// </summary>
    public bool IsUnlocked {
        get { return dragAndDrop; }
    }

    /// <summary>
    /// True from an accepted pointer-down until its matching pointer-up or KillTouch.
    /// </summary>
    public bool IsBeingTouched {
        get { return touch != null; }
    }


    public event CellFocusedHandler CellFocused;
    public event CellReleasedHandler CellReleased;
    public event CellTappedHandler CellTapped;
    public event CellDoubleTappedHandler CellDoubleTapped;
    public event CellDragBeganHandler CellDragBegan;


    [SerializeField]
    public bool leftSide = true;

    [SerializeField]
    protected Image collectibleImage;

    [HideInInspector]
    public bool Subscribed;

    [HideInInspector]
    public bool touchDirty = true;

    /// <summary>
    /// Set by Unfocus and cleared by Focus and Restore; while set, OnPointerDown ignores new
    /// presses.
    /// </summary>
    [HideInInspector]
    private bool unfocused;

    private int tapCount;
    private const float DoubleTapInterval = 0.4f;
    /// <summary>
    /// Stays 0 until the first release, and OnPointerUp reads 0 as "no previous tap".
    /// </summary>
    private double lastTapTime;

    /// <summary>
    /// One string id for every cell's pending focus delay, so a release on any cell cancels all
    /// pending delays.
    /// </summary>
    private const string POINTER_DOWN_FOCUS_DELAY = "__pointerDownFocusDelay__";

    /// <summary>
    /// Exists only while a drag is under way; non-null is how OnPointerUp tells a drag release from
    /// a tap.
    /// </summary>
    private Image liftedCollectible;

    private Transform floatingLayer;

    public ContractProfile Contract;

    protected bool dragAndDrop;

    /// <summary>
    /// The single pointer this cell is tracking; events from other pointers are rejected by
    /// reference comparison.
    /// </summary>
    private PointerEventData touch;
    public bool DragHijacked;


    /// <summary>
    /// Rebinds the cell and destroys any clone left from a drag on the previous contract.
    /// </summary>
    public virtual void Refresh(ContractProfile contract, bool unlocked, Transform liftedCellParent) {
        this.Contract = contract;
        floatingLayer = liftedCellParent;
        dragAndDrop = unlocked;
        collectibleImage.DOKill();
        OnRefresh();
        touchDirty = true;
        ResetLiftedCollectible();
    }

    protected virtual void OnRefresh() {
    }

    public void Focus() {
        unfocused = false;
        if (Contract != null) {
            collectibleImage.DOKill();
            // Grows to 1.4, the same scale a lifted clone gets in OnBeginDrag.
            collectibleImage.transform.DOScale(1.4f, 0.1f).SetId(collectibleImage);
            OnFocus();
        }
    }

    protected virtual void OnFocus() {
    }

    public void Unfocus() {
        unfocused = true;
        if (Contract != null) {
            OnUnfocus();
        }
    }

    protected virtual void OnUnfocus() {
    }

    public void Restore() {
        unfocused = false;
        if (Contract != null) {
            if (liftedCollectible != null) {
                liftedCollectible.material = null;
            }
            collectibleImage.DOKill();
            collectibleImage.transform.DOScale(1f, 0.1f).SetId(collectibleImage);
            OnRestore();
        }
    }

    protected virtual void OnRestore() {
    }

    /// <summary>
    /// Returns true only if a clone existed. The original image is shown again only when the
    /// contract has a first collectible other than UNKNOWN.
    /// </summary>
    public bool ResetLiftedCollectible() {
        if (liftedCollectible != null) {
            Destroy(liftedCollectible.gameObject);
            collectibleImage.transform.DOScale(1f, 0.1f).SetId(collectibleImage);
            collectibleImage.gameObject.SetActive(Contract != null && Contract.Reward.GetFirstCollectible() != CollectibleId.UNKNOWN);

            return true;
        }

        return false;
    }

    public void BounceCollectible() {
        collectibleImage.DOKill();
        collectibleImage.transform.localScale = Vector3.one;
        // A 0.6 s punch followed by a 1.3 s pause gives a 1.9 s cycle that loops forever until the
        // image's tweens are killed.
        Sequence seq = DOTween.Sequence();
        seq.Append(collectibleImage.transform.DOPunchScale(new Vector3(0.3f, 0.3f, 0.3f), 0.6f, 1, 1f).SetId(collectibleImage));
        seq.AppendInterval(1.3f);
        seq.SetLoops(-1);
        seq.SetId(collectibleImage);
    }

    /// <summary>
    /// Drops the tracked pointer without firing any event, so the next press is accepted.
    /// </summary>
    public void KillTouch() {
        ResetLiftedCollectible();

        touch = null;
    }

    public void OnPointerDown(PointerEventData eventData) {
        //PointerEventData filtering
        if (!IsInteractable() || touch != null || unfocused) {
            return;
        }

        touch = eventData;
        touchDirty = false;

        // Completing rather than just stopping snaps any running scale tween to its end value.
        collectibleImage.DOKill(true);

        Sequence s = DOTween.Sequence().SetId(POINTER_DOWN_FOCUS_DELAY);

        s.AppendInterval(0.1f).OnComplete(() => {
                if (CellFocused != null) {
                    CellFocused(this);
                }
            }
        );
    }

    public void OnPointerUp(PointerEventData eventData) {
        if (!IsInteractable() || touch != eventData) {
            return;
        }
        touch = null;

        bool dragInActive = liftedCollectible == null;

        bool tapIntervalSucceeded = (Time.time - lastTapTime) <= DoubleTapInterval;
        // Example: releases at 4.7 s and 5.0 s are 0.3 s apart, within 0.4, so tapCount reaches 2.
        // With a 0.5 s gap the count restarts at 1.
        if (Math.Abs(lastTapTime) < 0.0001 || !tapIntervalSucceeded) {
            tapCount = 0;
        }
        tapCount++;
        lastTapTime = Time.time;

        if (dragInActive) {
            // A third quick tap gives tapCount 3, which fires nothing. The count is reset to 0
            // only when a double-tap listener exists.
            if (tapCount > 1) {
                if (tapCount == 2 && tapIntervalSucceeded) {
                    //handle double tap
                    if (CellDoubleTapped != null) {
                        CellDoubleTapped(this);

                        tapCount = 0;
                    }
                }
            } else {
                if (CellTapped != null) {
                    CellTapped(this);
                }
            }
        } else {
            if (CellReleased != null) {
                CellReleased(this, eventData.position);
            }
        }

        // Releasing within 0.1 s of the press means CellFocused never fires.
        DOTween.Kill(POINTER_DOWN_FOCUS_DELAY, false);

        if (!ResetLiftedCollectible()) {
            collectibleImage.transform.DOScale(1f, 0.1f).SetId(collectibleImage);
        }
    }


    public void OnDrag(PointerEventData eventData) {
        if (!IsInteractable() || touch != eventData || DragHijacked) {
            return;
        }

        if (dragAndDrop && liftedCollectible != null) {
            Vector2 screenClickPosition;
            // Converts the pointer's screen position into the clone parent's local space through
            // the UI camera.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(liftedCollectible.rectTransform.parent.GetComponent<RectTransform>(), eventData.position, GameController.Instance.UICamera, out screenClickPosition);
            liftedCollectible.rectTransform.anchoredPosition = screenClickPosition;
        }
    }

    public void OnBeginDrag(PointerEventData eventData) {
        if (!IsInteractable() || touch != eventData || DragHijacked) {
            return;
        }

        // Without the unlocked flag or a floating layer no clone is made, so the later release is
        // handled as a tap.
        if (dragAndDrop && floatingLayer != null) {
            liftedCollectible = Instantiate(collectibleImage);
            liftedCollectible.transform.SetParent(floatingLayer, false);
            liftedCollectible.transform.localScale = new Vector3(1.4f, 1.4f, 1.4f);
            collectibleImage.gameObject.SetActive(false);

            OnCellDragBegan();

            if (CellDragBegan != null) {
                CellDragBegan(this);
            }
        }
    }

    /// <summary>
    /// Subclass hook, run before the CellDragBegan event.
    /// </summary>
    protected virtual void OnCellDragBegan()
    {}
}
