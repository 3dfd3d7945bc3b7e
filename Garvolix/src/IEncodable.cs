/// <summary>
/// Lets a type write itself into an IEncoder, the counterpart of IDecodable.
/// </summary>
public interface IEncodable
{
    void Encode(IEncoder coder);
}
