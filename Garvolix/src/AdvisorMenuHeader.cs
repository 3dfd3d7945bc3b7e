/*
 * Header strip of advisor category cells. Init hands every cell the game state and city event
 * manager, and selection matches cells by their category name. A clicked cell raises
 * OnAdvisorCategorySelected, which AdvisorMenu handles. UpdateCells refreshes every cell's
 * markers.
 */
using UnityEngine;

public class AdvisorMenuHeader : MenuSidebar <AdvisorMenuHeaderCell>
{
	[SerializeField]
	AdvisorMenuHeaderCell[] cells;

	GameState gameState;
	CityEventManager eventManager;

	public delegate void AdvisorCategorySelected (string category);
	public event AdvisorCategorySelected OnAdvisorCategorySelected;

	#region Initialization
	public void InitializeWithAdvisorCategory (string category)
	{
		Init ();
		SelectAdvisorCategory (category);
	}

	void Init()
	{
		gameState = GameState.Instance;
		eventManager = CityEventManager.Instance;
		foreach (var cell in cells) {
			cell.Init (gameState, eventManager);
		}
	}
	#endregion

	public void SetAdvisorCategorySelected (string category)
	{
		// Reselects only when nothing is selected or the name differs; a name matching no cell
		// leaves the selection as it was.
		if (selectedCell == null || selectedCell.Category.ToString() != category) {
			SelectAdvisorCategory (category);
		}
	}

	private void SelectAdvisorCategory (string category)
	{
		foreach (var cell in cells) {
			if (cell.Category.ToString() == category) {
				SetSelected (cell);
			}
		}
	}

	public void UpdateCells ()
	{
		foreach (var cell in cells) {
			cell.UpdateState (gameState, eventManager);
		}
	}

	#region Callbacks
	/// <summary>
	/// Reports the newly selected cell's category to subscribers, then plays the click sound.
	/// </summary>
	protected override void OnCellClicked ()
	{
		if (OnAdvisorCategorySelected != null) {
			OnAdvisorCategorySelected (selectedCell.Category.ToString ());
		}

		SoundManager.Instance.PlaySoundEffect ("mycity_general_click");
	}
	#endregion

	protected override AdvisorMenuHeaderCell[] Cells {
		get {
			return cells;
		}
	}
}
