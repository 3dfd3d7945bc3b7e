using UnityEngine;

/// <summary>
/// Controller for a handling the sidebar in the Social menu.
/// </summary>
public class SocialMenuSidebar : MenuSidebar<SocialMenuSidebarCell> {
    #region Inspectors

    /// <summary>
    /// Small 2-state category selector buttons from the left side of the screen.
    /// </summary>
    [SerializeField] private SocialMenuSidebarCell[] cells;

    #endregion

    #region Event delegate

    /// <summary>
    /// Event triggered when the user clicks the button and a new category is selected.
    /// </summary>
    public event CategorySelectedHandler CategorySelected;
    /// <summary>
    /// Delegate definition with Social Menu Category parameter.
    /// </summary>
    /// <param name="type">Category type that's being passed along with the event.</param>
    public delegate void CategorySelectedHandler(SocialMenu.SocialMenuCategory type);

    /// <summary>
    /// Chosen by SetConnected; until it is called, selection and clicks do nothing because both
    /// delegates stay null.
    /// </summary>
    private System.Action<SocialMenuSidebarCell> selectionAction;
    private System.Action clickAction;
    private System.Action emptyClickAction;

    #endregion

    public SocialMenuSidebarCell SelectedCell {
        get {
            return this.selectedCell;
        }
    }
    protected override SocialMenuSidebarCell[] Cells {
        get {
            return this.cells;
        }
    }

    /// <summary>
    /// Selects and initiates the corresponding category.
    /// </summary>
    /// <param name="category">The category to init to</param>
    public void InitWithType(SocialMenu.SocialMenuCategory category, bool isConnected) {
        // Set the connection mode first so the selection below uses the behaviour matching
        // isConnected.
        this.SetConnected(isConnected);
        for (int i = 0; i < this.cells.Length; ++i) {
            if (this.cells[i].Category == category) {
                // Simulate button click with the correct sidebar-general setup.
                this.SetSelected(this.cells[i]);
                break;
            }
        }
    }
    /// <summary>
    /// Setups the click actions depending on whether the scene exists in current scene context.
    /// </summary>
    /// <param name="isConnected">If set to <c>true</c> is connected.</param>
    public void SetConnected(bool isConnected) {
        // Behavioral switch on init.
        if (isConnected) {
            this.selectionAction = this.SetSelectedStandard;
            this.clickAction = this.OnCellClickedStandard;
        } else {
            // When not connected, selecting a cell changes nothing and a click goes only to the
            // action given to SetOnCellClickedEmptyAction.
            this.selectionAction = this.SetSelectedEmpty;
            this.clickAction = this.OnCellClickedEmpty;
        }
    }
    /// <summary>
    /// Sets the action for when the button is clicked and the scene is empty.
    /// </summary>
    public void SetOnCellClickedEmptyAction(System.Action action) {
        this.emptyClickAction = action;
    }
    /// <summary>
    /// If the centralized selection action is assigned, it executes it with the new cell, otherwise does nothing.
    /// </summary>
    /// <param name="newCell">New category cell.</param>
    protected override void SetSelected(SocialMenuSidebarCell newCell) {
        if (this.selectionAction != null) {
            this.selectionAction.Invoke(newCell);
        }
    }
    /// <summary>
    /// Standard behaviour when scene is non-empty.
    /// </summary>
    /// <param name="newCell">New category cell.</param>
    private void SetSelectedStandard(SocialMenuSidebarCell newCell) {
        // Deactivate the previous cell before the base class replaces selectedCell, otherwise the
        // old cell keeps its active styling.
        if (this.selectedCell != null) this.selectedCell.Activate(false);
        base.SetSelected(newCell);
        this.selectedCell.Activate(true);
    }
    /// <summary>
    /// Behaviour when scene is empty.
    /// </summary>
    /// <param name="newCell">New category cell.</param>
    private void SetSelectedEmpty(SocialMenuSidebarCell newCell) {
        // Explicitly, do nothing.
    }
    /// <summary>
    /// Handles the event when any cell gets clicked.
    /// </summary>
    protected override void OnCellClicked() {
        if (this.clickAction != null) {
            this.clickAction.Invoke();
        }
    }
    private void OnCellClickedStandard() {
        // Invoke the event only when any cell gets clicked and only in standard case.
        if (this.CategorySelected != null) {
            // Reads selectedCell after selection has run, so with no cell selected yet this would
            // dereference null.
            this.CategorySelected(this.selectedCell.Category);
        }
    }
    private void OnCellClickedEmpty() {
        if (this.emptyClickAction != null) {
            this.emptyClickAction();
        }
    }
}
