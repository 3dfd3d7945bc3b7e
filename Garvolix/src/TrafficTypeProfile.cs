/// <summary>
/// Lists the vehicle type ids a traffic type spawns. Without spawnVehicleTypeIds, decoding fails
/// and the array stays null; otherwise the array is sized to the entry count and filled in order.
/// </summary>
public class TrafficTypeProfile : Profile
{
    public int[] SpawnVehicleTypeIds { get; private set; }

    public override bool Decode(IDecoder coder)
    {
        bool success = true;

        IDecoder spawnProfilesDecoder;
        if (coder.Get("spawnVehicleTypeIds", out spawnProfilesDecoder))
        {
            SpawnVehicleTypeIds = new int[spawnProfilesDecoder.Count];
            for (int i = 0; i < spawnProfilesDecoder.Count; i++)
            {
                int id;
                spawnProfilesDecoder.Get(i, out id);
                SpawnVehicleTypeIds[i] = id;
            }
        }
        else
        {
            success = false;
        }

        return base.Decode(coder) && success;
    }
}
