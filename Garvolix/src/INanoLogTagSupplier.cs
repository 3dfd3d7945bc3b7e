/// <summary>
/// A NanoLog sender that names its own tag. NanoLog asks for it on every message, so the tag may
/// change over the sender's life.
/// </summary>
public interface INanoLogTagSupplier
{
	string Tag { get; }
}
