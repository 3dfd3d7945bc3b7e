using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// An input mode of the level (standard selection, building placement, road construction): the
/// LevelTouchController forwards the pointer events of the level to the current handler.
/// </summary>
public interface ILevelTapHandler {
	void OnTap(PointerEventData data);

	void OnLongTap();

	void OnPointerDown(PointerEventData data);

	void OnDrag(PointerEventData data);

	void OnPointerUp(PointerEventData data);

	/// <summary>
	/// Called every frame the pointer is held still at the given screen position.
	/// </summary>
	void OnHold(Vector2 position);

	/// <summary>
	/// Called when the handler is replaced by another.
	/// </summary>
	void OnExit();
}
