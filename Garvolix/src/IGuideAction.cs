/// <summary>
/// A node of a tutorial (a primitive step or a sequence of steps). Stored actions are templates:
/// GuideManager runs a Copy, so the stored ones stay in their starting state.
/// </summary>
public interface IGuideAction
{
	string Name { get; }

	/// <summary>
	/// Starts the action with the parent to notify when it ends. The checkpoint lets a sequence
	/// resume from a saved point. Returns true when the action finished at once.
	/// </summary>
	bool Activate(IGuideActionListener parent, GuideParameters parameters, int checkpoint = 0);

	IGuideAction Copy();
}
