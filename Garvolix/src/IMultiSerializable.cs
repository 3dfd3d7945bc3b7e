/// <summary>
/// State that is both written to and read back from a save: Encode and Decode must agree on the
/// keys. The encoder tags subclasses with their class name so Decode can rebuild the same type.
/// </summary>
public interface IMultiSerializable : IEncodable, IDecodable
{
}
