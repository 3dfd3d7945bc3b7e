/// <summary>
/// Reads the id of the ship that follows this one, 0 when absent, then the base Profile fields.
/// </summary>
public class ShipProfile : Profile
{
    public int NextShip;

    public override bool Decode(IDecoder coder)
    {
        coder.Get("nextShip", out NextShip, 0);
        return base.Decode(coder);
    }
}
