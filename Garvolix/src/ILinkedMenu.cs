/// <summary>
/// A menu prefab a building's mesh points to: a tap on the building asks it for a new instance
/// of itself, which is then shown.
/// </summary>
public interface ILinkedMenu {
	/// <summary>
	/// Creates the menu for showing (a BaseMenu).
	/// </summary>
	ILinkedMenu CreateLinked();
}
