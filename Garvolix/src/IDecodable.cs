/// <summary>
/// Lets a type populate itself from an IDecoder; Decode returns a bool.
/// </summary>
public interface IDecodable
{
    bool Decode(IDecoder coder);
}
