/*
 * Lists the active celebrities as sidebar cells and reports the chosen one through the static
 * OnCelebritySelected event. InitializeWithCelebrity builds the cells and selects the given
 * celebrity, or the first cell when none is given. Later clicks come through the base class's
 * OnCellClicked, which reads selectedCell. The text-node methods let only the selected cell's
 * speech bubble appear.
 */
using System.Collections.Generic;
using UnityEngine;

public class AirportMenuSidebar : MenuSidebar<AirportMenuSidebarCell> {
    public delegate void CelebritySelected(CelebrityState state);

    public static event CelebritySelected OnCelebritySelected;

    [SerializeField] private AirportMenuSidebarCell cellPrefab;

    private AirportMenuSidebarCell[] cells;

    public void InitializeWithCelebrity(CelebrityState state) {
        Init();

        // With null and no active celebrities, nothing is selected and no event fires.
        if (state == null) {
            if (cells.Length > 0)
                Select(cells[0].Celebrity);
        }
        else {
            Select(state);
        }
    }

    public void Init() {
        List<CelebrityState> activeCelebrities = GameState.Instance.TasksState.Airport.ActiveCelebrities;

        // One cell per active celebrity, cloned from the prefab and placed beside it. The prefab
        // is hidden afterwards so only the clones show.
        cells = new AirportMenuSidebarCell[activeCelebrities.Count];
        for (int i = 0; i < activeCelebrities.Count; i++) {
            CelebrityState state = activeCelebrities[i];

            AirportMenuSidebarCell cell = Instantiate(cellPrefab);
            cell.Init(state);

            cell.transform.SetParent(cellPrefab.transform.parent, false);

            cells[i] = cell;
        }

        cellPrefab.gameObject.SetActive(false);
    }

    public void UpdateCells(bool animate = true) {
        foreach (AirportMenuSidebarCell cell in cells)
            cell.UpdateLabels(animate);
    }

    public void UpdateCell(int profileId) {
        foreach (AirportMenuSidebarCell cell in cells) {
            // Refreshes only the cells whose celebrity profile id matches.
            if (cell.Celebrity.Profile.ProfileId == profileId)
                cell.UpdateLabels();
        }
    }

    private void Select(CelebrityState state) {
        foreach (AirportMenuSidebarCell cell in cells) {
            // Matched by reference; the event fires for each match.
            if (cell.Celebrity == state) {
                SetSelected(cell);
                if (OnCelebritySelected != null)
                    OnCelebritySelected(selectedCell.Celebrity);
            }
        }
    }

    protected override void OnCellClicked() {
        if (OnCelebritySelected != null) {
            OnCelebritySelected(selectedCell.Celebrity);
        }
    }

    protected override AirportMenuSidebarCell[] Cells {
        get { return cells; }
    }

    public void ShowTextNode() {
        foreach (var cell in cells)
        {
            // Compared as Unity objects, so a destroyed selected cell matches no cell. Every other
            // cell also drops any pending delayed show.
            if ((cell as Object) == (selectedCell as Object))
                cell.ShowTextNode();
            else
                cell.HideAndCancelTextNode();
        }
    }

    public void HideTextNodes()
    {
        foreach (var cell in cells)
            cell.HideAndCancelTextNode();
    }

    public void OnScroll()
    {
        // Hides the bubbles but leaves pending delayed shows running, unlike HideTextNodes.
        foreach (var cell in cells)
            cell.HideTextNode();
    }
}
