/// <summary>
/// Reads a boost's duration and amount, each defaulting to 0, and its cost, which starts null and
/// keeps whatever the decoder fills in. It then has Profile read the id and name.
/// </summary>
public class HRBoostProfile : Profile
{
    public int Duration { get; protected set; }
    public int Amount { get; protected set; }
    public ResourceDictionary Cost { get; protected set; }

    public override bool Decode(IDecoder coder)
    {
        int val;
        coder.Get("duration", out val, 0);
        Duration = val;
        coder.Get("amount", out val, 0);
        Amount = val;
        ResourceDictionary valDict = null;
        coder.Get<ResourceDictionary>("cost", ref valDict);
        Cost = valDict;
        return base.Decode(coder);
    }
}
