/// <summary>
/// The parent of a guide action: told when a child action ends, normally or cut short.
/// </summary>
public interface IGuideActionListener
{
	void ActionCompleted(IGuideAction action, bool endedPrematurely = false);
}
