/// <summary>
/// A level object the standard tap handler can select: it answers a tap and a long tap.
/// </summary>
public interface IStandardSelectable {
	void OnTap();

	void OnLongTap();
}
