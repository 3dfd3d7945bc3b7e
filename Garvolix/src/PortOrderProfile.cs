/// <summary>
/// Adds a destination name, "New York" when absent, before the order's cost, reward and base fields
/// are read.
/// </summary>
public class PortOrderProfile : OrderProfile
{
    public string Destination;

    public override bool Decode(IDecoder coder)
    {
        coder.Get("destination", out Destination, "New York");
        return base.Decode(coder);
    }
}
