/// <summary>
/// Reads the traffic type ids a vehicle type may head for. Without that key it keeps an empty array
/// and reports failure, after still decoding the base profile.
/// </summary>
public class VehicleTypeProfile : Profile
{
    public int[] DestinationTrafficTypeIds { get; private set; }

    public override bool Decode(IDecoder coder)
    {
        bool success = true;

        IDecoder destinationIds;
        if (coder.Get("destinationTrafficTypeIds", out destinationIds))
        {
            DestinationTrafficTypeIds = new int[destinationIds.Count];
            for (int i = 0; i < destinationIds.Count; i++)
            { 
                int destinationId;
                destinationIds.Get(i , out destinationId);
                DestinationTrafficTypeIds[i] = destinationId;
            }
        }
        else
        {
            DestinationTrafficTypeIds = new int[0];
            success = false;
        }

        return base.Decode(coder) && success;
    }
}
