/*
 * Road pieces share one prefab name and one material and choose their model by shape; model paths
 * combine ProfileId with a suffix for each RoadType.
 */
using UnityEngine;



public class RoadProfile : LevelObjectProfile
{
    public static readonly int Default = 20000;

    public enum RoadType : byte
    {
        Road_I,
        Road_L,
        Road_U,
        Road_T,
        Road_X,
        Road_Empty
    };

    public RoadProfile()
    {
    }

    /// <summary>
    /// Indexed by the RoadType byte, so its order must follow the enum.
    /// </summary>
    private static readonly string[] RoadTypeExtension = 
    {
        "-I",
        "-L",
        "-U",
        "-T",
        "-X",
        "-Empty"
    };

    public override bool Decode(IDecoder coder)
    {

        TypePrefabName = "Roads/RoadPrefab";
        return base.Decode(coder);
    }

    public string GetModelPath(RoadType type)
    {
        // ProfileId 20000 with Road_L gives "Roads/20000-L", and GetPrefabPath adds "-prefab".
        return "Roads/" + ProfileId + RoadTypeExtension[(byte)type];
    }

    public string GetPrefabPath(RoadType type)
    {
        return GetModelPath(type) + "-prefab";
    }

    public string GetDiffPath()
    {
        return "Roads/20000-diffuse";
    }

    public override string GetPrefabPath()
    {
        logger.W("RoadProfile:GetPrefabPath should not be called without specifying road type!");
        // Logs a warning and falls back to the straight piece.
        return GetPrefabPath(RoadType.Road_I);
    }

    public override string GetMaterialPath()
    {
        return "Roads/RoadMaterial";
    }
    public int GetNextUpgradeId()
    {
        // The next upgrade is the profile with the following id.
        return ProfileId + 1;
    }
    public int GetUpgradeLevel()
    {
        return 0;
    }
}
