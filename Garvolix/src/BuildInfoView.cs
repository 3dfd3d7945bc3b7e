/*
 * Builds a multi-line diagnostic text once at startup and writes it into infoLabel. The text holds
 * the build type, version and build number, flags from the GameController config, a username and
 * device and graphics capabilities. AddUserInfo reads the username from the bridge and swaps it
 * with a stored preference in both directions. DeleteSaveGame is a separate action that deletes
 * the save, logs the player out and reloads the game.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildInfoView : MonoBehaviour
{
    public Text infoLabel;

    /// <summary>
    /// Unity calls Start once, before the first frame this component is enabled, so the label shows
    /// the values of that moment and is not refreshed later.
    /// </summary>
    private void Start()
    {
        var buildInfo = string.Empty;

        if (Garvolix.Build.IsDebug())
        {
            buildInfo += "Debug build";
        }
        else
        {
            buildInfo += "\nRelease build";
        }

        buildInfo += "\nDISTRIBUTION build";
        buildInfo += "\n Version: " + Application.version;
        buildInfo += "\n Build Number: " + Garvolix.BuildInfo.BuildNumber;

        // GameController.Instance must already exist when this runs; if it is null, reading Config
        // throws a NullReferenceException.
        var config = GameController.Instance.Config;

        buildInfo += "\n\nConfig: " +
            "\n ServerEnabled:" + config.ServerEnabled +
            "\n ServerProfilesEnabled:" + config.ServerProfilesEnabled +
            "\n TutorialEnabled:" + config.TutorialEnabled +
            "\n EnableIntroAnimation:" + config.EnableIntroAnimation +
            "\n SpeedUpConstructionAnimation:" + config.SpeedUpConstructionAnimation;

        buildInfo = AddUserInfo(buildInfo);

        // The device tier line checks the high-end flag first, so a device reported as both high
        // and low end is shown as high end; "neither" appears only when both checks are false.
        buildInfo += "\n\nSystem Info: " +
            "\n deviceModel:" + SystemInfo.deviceModel +
            "\n deviceName:" + SystemInfo.deviceName +
            "\n deviceType:" + SystemInfo.deviceType +
            "\n graphicsDeviceName:" + SystemInfo.graphicsDeviceName +
            "\n graphicsDeviceType:" + SystemInfo.graphicsDeviceType +
            "\n graphicsMemorySize:" + SystemInfo.graphicsMemorySize +
            "\n graphicsShaderLevel:" + SystemInfo.graphicsShaderLevel +
            "\n npotSupport:" + SystemInfo.npotSupport +
            "\n maxTextureSize:" + SystemInfo.maxTextureSize +
            "\n operatingSystem:" + SystemInfo.operatingSystem +
            "\n supportsInstancing:" + SystemInfo.supportsInstancing +
            "\n supportsRawShadowDepthSampling:" + SystemInfo.supportsRawShadowDepthSampling +
            "\n systemMemorySize:" + SystemInfo.systemMemorySize +
            "\n processorCount" + SystemInfo.processorCount +
            "\n processorFrequency" + SystemInfo.processorFrequency +
            "\n SupportsTextureFormatASTC:" + SystemInfo.SupportsTextureFormat(TextureFormat.ASTC_RGBA_4x4) +
            "\n Your device is considered to be " + (Garvolix.Build.IsHighEndDevice() ? "a high end device." : (Garvolix.Build.IsLowEndDevice() ? " a low end device." : "neither high end nor low end."));

        infoLabel.text = buildInfo;
    }

    /// <summary>
    /// Returns a new string with the username line appended. If neither the bridge nor the stored
    /// preference has a name, the preference default is empty, so the line ends after "Username: ".
    /// </summary>
    public string AddUserInfo(string text)
    {
        var username = ELVIVEX.GameBridge.Instance.Username;
        if (string.IsNullOrEmpty(username))
        {
            username = NanoPrefs.GetString(PreferenceParameters.DebugUsername, string.Empty);
        }
        else
        {
            // A non-empty bridge name is stored so that a later call, made while the bridge has no
            // name, can still show it.
            NanoPrefs.SetString(PreferenceParameters.DebugUsername, username);
        }
        text += "\n Username: " + username;

        return text;
    }

    public void AddDeviceInfo()
    {

    }

    public void AddGameSettings()
    {

    }

    public void AddGraphicsSettings()
    {

    }

    /// <summary>
    /// The save is deleted and the player logged out before the reload, so the reloaded game starts
    /// without the "SaveGame" entry.
    /// </summary>
    public void DeleteSaveGame()
    {
        SaveGameController.DeleteSave("SaveGame");
        FacebookManager.Logout();
        GameController.Instance.ReloadGame();
    }
}
