/*
 * Keeps one selected cell in a sidebar, updates every cell's selected look and tweens the selector
 * to the selected cell over 0.2 seconds.
 */
using UnityEngine;
using DG.Tweening;

public abstract class MenuSidebar<T> : BaseUIElement where T : MenuSidebarCell
{
    [SerializeField]
    private RectTransform selector;

    protected T selectedCell;

    void Start()
    {
        ExecuteNextFrame(MoveSelector);
    }

    protected virtual void SetSelected(T newCell)
    {
        selectedCell = newCell;

        foreach(T cell in Cells)
        {
            cell.SetSelected(cell == selectedCell);
        }

        MoveSelector();
    }

    private void MoveSelector()
    {
        if (selectedCell != null)
        {
            // No selection leaves the selector where it is.
            selector.DOLocalMove(selectedCell.transform.localPosition, .2f).SetEase(Ease.InOutSine);
        }
    }

    public void Button_CellSelected(T sender)
    {
        // Clicking the cell that is already selected neither reselects it nor calls OnCellClicked.
        if (selectedCell != sender)
        {
            SetSelected(sender);
            OnCellClicked();
        }
    }

    protected abstract void OnCellClicked();
    protected abstract T[] Cells { get; }
}
