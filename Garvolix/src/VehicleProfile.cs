public class VehicleProfile : Profile
{
    public string TypePrefabName { get; private set; }
    public int VehicleTypeId { get; private set; }
    private VehicleTypeProfile typeProfile;
    /// <summary>
    /// Resolved lazily on first read, so the type profile must be loaded by then; a null lookup
    /// result is retried on every access.
    /// </summary>
    public VehicleTypeProfile VehicleTypeProfile {
        get {
            if (typeProfile == null) {
                typeProfile = GameProfile.Instance.GetProfile<VehicleTypeProfile>(VehicleTypeId);
            }
            return typeProfile;
        }
    }

    public override bool Decode(IDecoder coder)
    {
        bool success = true;

        int currentValue;
        // A missing "vehicleTypeId" still leaves VehicleTypeId at 0 but makes Decode report
        // failure.
        success &= coder.Get("vehicleTypeId", out currentValue, 0);
        VehicleTypeId = currentValue;

        TypePrefabName = "Vehicles/VehiclePrefab";

        return base.Decode(coder) && success;
    }

    // Info: One vehicle is split into two resources, a model and a prefab.
    // They share the same name, the prefab has a "-prefab"-suffix.
    // The material has a static path and just uses the diffuse texture.
    public string GetModelPath()
    {
        return "Vehicles/Cars/" + ProfileId;
    }

    public string GetPrefabPath()
    {
        return "Vehicles/Cars/" + ProfileId + "-prefab";
    }

    public string GetDiffPath()
    {
        // Every vehicle shares this one diffuse texture path, independent of ProfileId.
        return "Vehicles/Cars/30000-diffuse";
    }
}
