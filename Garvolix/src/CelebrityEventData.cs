// ReSharper disable once CheckNamespace
public class CelebrityEventData : IDecodable
{
    public string Name;
    public string Message;

    public CelebrityEventData()
    {
    }

    /// <summary>
    /// Reads the name and message keys, passing an empty string as each default, and always reports
    /// success.
    /// </summary>
    public bool Decode(IDecoder coder)
    {
        coder.Get("name", out Name, string.Empty);
        coder.Get("message", out Message, string.Empty);
        return true;
    }
}
