/*
 * Stores the game's configurations as Unity assets: a meta asset loaded from Resources holds a
 * list of per-build configurations, each found by its user id, such as "Release" or "Debug". Each
 * configuration carries the switches for server access, locale, development features, popups and
 * logging, and the active one is reached through GameController.
 */
using System.Collections.Generic;
using UnityEngine;

public class MetaConfiguration : ScriptableObject {

    public const string RESOURCES_PATH  = "Config/GameConfiguration";
    public const string ASSETS_PATH     = "Assets/Resources/Config/GameConfiguration.asset";

    public const string RELEASE_ID      = "Release";
    public const string DEBUG_ID        = "Debug";

    [SerializeField]
    private List<NanoConfiguration> configurations = new List<NanoConfiguration>();

    /// <summary>
    /// Returns the first configuration whose UserID equals id, or null when none matches.
    /// </summary>
    public NanoConfiguration GetConfiguration(string id){
        NanoConfiguration res = null;
        
        foreach(NanoConfiguration conf in configurations){
            if(conf.UserID == id){
                res = conf;
                break;
            }
        }

        return res;
    }
}

public class NanoConfiguration : ScriptableObject {
    /// <summary>
    /// Shown read-only in the Inspector; the shown code sets it only in CreateWithID.
    /// </summary>
    [ReadOnlyField]
    [SerializeField]
    private string userID;
    public string UserID { get { return userID; } }

    
    public bool SpeedUpConstructionAnimation = false;

    public bool PerformContractAnalysis = false;

    public bool ForceEnableCommercialMenuVideo = false;

    [Header("User locale")]
    public string DeviceLocale;

    [Header("Server")]
    public bool ServerEnabled   = true;
    public bool ServerProfilesEnabled = true;
    public string VerificationServerUrl;
    public string ServerUrl;
    
    [Header("Development Features")]
    public bool EnableIntroAnimation = true;
    public bool AssetBundleDownloading = true;
    public bool TutorialEnabled = true;
    public bool EnableZeppelin = true;

    [Header("Quality of Life")]
    public bool EnableAllNewBuildingPopups = true;
    public bool EnableAchievementPopup = true;
    public bool EnableRatePopup = true;
    public bool EnableLikeUsPopup = true;

    [Header("Logging")]
    public bool GameControllerLogging = true;

    public static NanoConfiguration Instance { get { return GameController.Instance.Config; } }

    /// <summary>
    /// Both the id and the asset name are set to uniqueID, so the asset shows up under its id.
    /// </summary>
    public static NanoConfiguration CreateWithID(string uniqueID){
        NanoConfiguration conf = CreateInstance<NanoConfiguration>();
        conf.userID = uniqueID;
        conf.name = uniqueID;

        return conf;
    }
}
