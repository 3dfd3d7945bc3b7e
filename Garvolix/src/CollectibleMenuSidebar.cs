/*
 * Shows one sidebar cell per market tab and reports clicks as tab selections. InitializeWithTab
 * hides the cells whose tab is not openable and highlights the cell of the starting tab.
 * OnCellClicked passes the clicked cell's tab to OnTabSelected subscribers only when that tab is
 * openable.
 */
using UnityEngine;
public class CollectibleMenuSidebar : MenuSidebar<CollectibleMenuSidebarCell>
{
    public delegate void TabSelected(CollectibleMenuTab _tab);

    [SerializeField]
    private CollectibleMenuSidebarCell[] cells;

    protected override CollectibleMenuSidebarCell[] Cells
    {
        get
        {
            return cells;
        }
    }

    public event TabSelected OnTabSelected;

    public void InitializeWithTab(CollectibleMenuTab _tab)
    {
        foreach (CollectibleMenuSidebarCell collectibleMenuSidebarCell in cells)
        {
            collectibleMenuSidebarCell.gameObject.SetActive(collectibleMenuSidebarCell.Tab.IsOpenable);
        }
        SelectTab(_tab);
    }

    private void SelectTab(CollectibleMenuTab _tab)
    {
        // Every cell whose Tab matches is passed to SetSelected; when none matches, nothing is
        // selected.
        foreach (CollectibleMenuSidebarCell collectibleMenuSidebarCell in cells)
        {
            if (collectibleMenuSidebarCell.Tab == _tab)
            {
                SetSelected(collectibleMenuSidebarCell);
            }
        }
    }

    protected override void OnCellClicked()
    {
        if (this.OnTabSelected != null && selectedCell.Tab.IsOpenable)
        {
            this.OnTabSelected(selectedCell.Tab);
        }
    }
}
