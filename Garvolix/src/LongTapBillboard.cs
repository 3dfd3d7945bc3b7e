using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tutorial pointer asking for a long tap on a level object (a road or building to move). It
/// closes itself once the object has been long-tapped.
/// </summary>
public class LongTapBillboard : AbstractTutorialBillboard {
	/// <summary>
	/// The pointing hand (the billboard's first child).
	/// </summary>
	[SerializeField]
	private Image pointer;

	protected LevelObjectController targetObject;

	public override int ZOffset { get { return -11111; } }

	public static LongTapBillboard Create(LevelObjectController levelObject) {
		LongTapBillboard billboard = Load<LongTapBillboard>();
		billboard.targetObject = levelObject;
		billboard.TrackedObject = levelObject.gameObject;
		billboard.Offset = levelObject.GetBottomPosition();

		return billboard;
	}

	private void OnEnable() {
		if (LevelTouchController.Instance != null) {
			LevelTouchController.Instance.LevelLongTap -= OnLevelLongTap;
			LevelTouchController.Instance.LevelLongTap += OnLevelLongTap;
		}
	}

	protected override void OnDisable() {
		if (LevelTouchController.Instance != null) {
			LevelTouchController.Instance.LevelLongTap -= OnLevelLongTap;
		}
		base.OnDisable();
	}

	/// <summary>
	/// Lets every long tap through; a long tap on the target closes the pointer.
	/// </summary>
	private bool OnLevelLongTap() {
		if (!IsClosing && targetObject != null) {
			LevelGrid grid = LevelController.Instance.Grid;
			Vector2 touched = grid.GetGridPosition(grid.ScreenToLevelPosition(Input.mousePosition));
			if (grid.GetLevelObjectOnGridPosition(touched) == targetObject) {
				Close();
			}
		}
		return true;
	}

	public override void RefreshOffset() {
		Offset = targetObject.GetBottomPosition();
	}
}
