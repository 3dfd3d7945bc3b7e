/*
 * Prints game data into one text field for debugging: stored preferences, profile types,
 * parameters, recorded rejected sync requests, and lookups typed into an input field. ParseProfs
 * tries each lookup in a fixed order and stops at the first that succeeds, each parser writing the
 * output only on success. Profile and parameter data are read from the persistent data folder
 * first and from bundled assets when that text is empty. Long save dumps are cut to 10000
 * characters.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class ParserView : MonoBehaviour {
  [SerializeField]
  private Text outputField;

  /// <summary>
  /// Nothing in this class adds to it; DisplayAllRejectedResponses lists its entries in order.
  /// </summary>
  public List<ELVIVEX.Request> allRequestRejected = new List<ELVIVEX.Request>();


  #region Button Methods
  public void ParsePrefs() {
    var outputString = string.Empty;
    foreach (PreferenceParameters e in System.Enum.GetValues(typeof(PreferenceParameters))) {
      // Each PreferenceParameters value becomes one "name: value" line, with N/A for keys not
      // stored.
      outputString += string.Format("{0}: {1}\n", e, GetPrefAmbiguous(e));
    }

    outputField.text = outputString;
  }

  public void ParseProfs(InputField field) {
    // && stops at the first parser returning true, so an input such as "player" reaches ParseSave
    // only after the profile, type and parameter lookups all fail.
    if (!ParseProfile(field.text) &&
        !ParseProfileType(field.text) &&
        !ParseParameter(field.text) &&
        !ParseSave(field.text) &&
        !ParseSaveKey(field.text)) {
      outputField.text = "Faulty input (" + field.text + ")! Check help for usage.";
    }

    field.text = string.Empty;
  }

  public void ParseProfTypes() {
    var outputString = string.Empty;
    foreach (var profType in GameProfile.Instance.ProfileTypes) {
      // The key has "Profile" removed and its PascalCase words split before " profile" and the
      // entry count are appended.
      var typeName = NanoUtils.Utility.SplitPascalCase(profType.Key.Replace("Profile", string.Empty));
      outputString += string.Format("<b>{0} profile</b> [x{1}]\n", typeName, profType.Value.Count);
    }

    outputField.text = outputString;
  }

  public void ParseParameters() {
    var outputString = "<b>Parameters</b>\n";
    // The persisted copy wins; the bundled Config asset is used only when the loaded file text is
    // empty.
    var fileString = NanoUtils.Utility.LoadFile(Application.persistentDataPath + "/Parameters/" + "Parameters");
    if (fileString.Length == 0) {
      fileString = NanoUtils.Utility.LoadAssetTextFile("Config/" + "Parameters");
    }

    if (fileString.Length > 0) {
      var searchPattern = new JSONObject(fileString);
      outputString += searchPattern.Print(true);
    }

    outputField.text = outputString;
  }

  public void DisplayAllRejectedResponses() {
    if (allRequestRejected.Count == 0) {
      outputField.text = "No sync errors detected this session.";
    }
    else {
      var outputString = string.Empty;

      for (int i = 0; i < allRequestRejected.Count; i++) {
        var dt = NanoTime.ConvertSecondsToDateTime(allRequestRejected[i].Timestamp).ToLocalTime();

        // Entries are numbered from 1, each with its request type, local date and time in bold and
        // the request's own string form below.
        outputString += string.Format("{0}. <b>{1} ({2} {3})</b>\n\n" +
                                      "{4}\n\n", i + 1, allRequestRejected[i].RequestType, dt.ToLongDateString(), dt.ToLongTimeString(), allRequestRejected[i]);
      }

      outputField.text = outputString;
    }
  }

  public void Clear() {
    // Replaces the output with usage help rather than leaving it empty; the listed order matches
    // the order ParseProfs tries.
    var outputString = "Input field usage:\n\n" +
                       "1. profile name (both 'Manager' and 'ManagerProfile' work, check out the list of profiles to see the whole list)\n" +
                       "2. profile id ('10000', '60000', check out (1.) to find out what do you need)\n" +
                       "3. parameter key ('actionXpForLevel', or just print the whole parameters list through the button)\n" +
                       "4. one of the savegame keywords ('player', 'city', 'user', 'tutorial', 'level', 'tasks', clamped to 10k chars)\n" +
                       "5. any savegame key to filter to only those subtrees (anything from 'selectedManager' to 'playerState', clamped to 10k chars)\n\n"
                       + "Beware though, stuff that's too long may not be complete (or may even crash!). Also, only the first found usage will be triggered, in the order displayed above.";
    outputField.text = outputString;
  }
  #endregion

  #region Generic CS Methods
  /// <summary>
  /// Guesses a preference's type by probing with unlikely defaults: if GetInt with its default
  /// returns something else an int is stored, otherwise the float probe is tried, and a string read
  /// is the last resort.
  /// </summary>
  private static string GetPrefAmbiguous(PreferenceParameters pref) {
    if (NanoPrefs.HasKey(pref)) {
      if (NanoPrefs.GetInt(pref, -2478191) != -2478191) {
        return NanoPrefs.GetInt(pref).ToString();
      }
      if (NanoPrefs.GetFloat(pref, -247819.05f) != -247819.05f) {
        return NanoPrefs.GetFloat(pref).ToString();
      }
      return NanoPrefs.GetString(pref, "The stored value is not of a known type");
    }

    return "N/A";
  }
  #endregion

  #region Parsing Helpers
  protected bool ParseProfile(string profileIdString) {
    // The lookup succeeds only if a profile exists for the id ParseInt returns.
    var profileId = NanoUtils.Utility.ParseInt(profileIdString);

    var successful = false;
    var profile = GameProfile.Instance.GetProfile<Profile>(profileId);
    var outputString = string.Empty;
    if (profile != null) {
      outputString = string.Format("<b>{0}</b> ({1}) - {2}\n\n", profile.Name, profile.ProfileId, profile.GetType());
      // The profile's JSON is found by file name: persisted copy first, bundled Profiles asset
      // when that text is empty.
      string profileFile = GameProfile.Instance.FilenameOfProfile(profileId);
      if (!string.IsNullOrEmpty(profileFile)) {
        string fileLocation = Application.persistentDataPath + "/Profiles/" + profileFile;
        var fileString = NanoUtils.Utility.LoadFile(fileLocation);
        if (fileString.Length == 0) {
          fileString = NanoUtils.Utility.LoadAssetTextFile("Profiles/" + profileFile);
        }
        if (fileString.Length > 0) {
          var wholeFile = new JSONObject(fileString);
          if (wholeFile.IsObject && wholeFile.Count > 0) {
            // Only the first top-level value is searched, as the array of profile entries; the
            // first entry whose profileId matches is printed.
            var profsArray = wholeFile.list[0];
            foreach (var prof in profsArray.list) {
              if (prof.HasField("profileId") && (int)prof.GetField("profileId").i == profileId) {
                outputString += prof.Print(true);
                successful = true;
                break;
              }
            }
          }
        }
      }
    }

    if (successful) {
      outputField.text = outputString;
    }

    return successful;
  }

  protected bool ParseProfileType(string profileType) {
    var outputString = string.Empty;

    var successful = GameProfile.Instance.ProfileTypes.ContainsKey(profileType);
    // Retries with the suffix added, so "Manager" matches the key "ManagerProfile"; a name already
    // ending in Profile is not retried.
    if (!successful && !profileType.EndsWith("Profile")) {
      profileType += "Profile";
      successful = GameProfile.Instance.ProfileTypes.ContainsKey(profileType);
    }

    if (successful) {
      outputString += string.Format("<b>{0}</b>\n", profileType);

      var typeProf = GameProfile.Instance.ProfileTypes[profileType];
      for (int i = 0; i < typeProf.Count; i++) {
        outputString += string.Format("    {0} ({1})\n", typeProf[i].Name, typeProf[i].ProfileId);
      }
    }

    if (successful) {
      outputField.text = outputString;
    }

    return successful;
  }

  protected bool ParseParameter(string parameter) {
    var successful = false;
    var outputString = "<b>" + parameter + "</b>\n";
    var fileString = NanoUtils.Utility.LoadFile(Application.persistentDataPath + "/Parameters/" + "Parameters");
    if (fileString.Length == 0) {
      fileString = NanoUtils.Utility.LoadAssetTextFile("Config/" + "Parameters");
    }

    if (fileString.Length > 0) {
      var searchPattern = new JSONObject(fileString);
      if (searchPattern.HasField(parameter)) {
        outputString += searchPattern.GetField(parameter).Print(true);
        successful = true;
      }
    }

    if (successful) {
      outputField.text = outputString;
    }

    return successful;
  }

  protected bool ParseSave(string stateString) {
    var successful = true;
    var encoder = new JSONEncoder();

    switch (stateString) {
      case "player":
        encoder.Add(GameState.Instance.PlayerState);
        break;
      case "city":
        encoder.Add(GameState.Instance.CityState);
        break;
      case "user":
        encoder.Add(GameState.Instance.UserState);
        break;
      case "tutorial":
        encoder.Add(GameState.Instance.TutorialState);
        break;
      case "level":
        encoder.Add(GameState.Instance.LevelState);
        break;
      case "tasks":
        encoder.Add(GameState.Instance.TasksState);
        break;
      default:
        successful = false;
        break;
    }

    if (successful) {
      var unformattedJSON = encoder.GetString(true);
      // Clamping the length keeps Substring in range when the text is shorter than 10000
      // characters.
      unformattedJSON = unformattedJSON.Substring(0, Mathf.Clamp(unformattedJSON.Length, 0, 10000));
      outputField.text = unformattedJSON;
    }

    return successful;
  }

  protected bool ParseSaveKey(string searchString) {
    var outputString = string.Empty;

    var encoder = new JSONEncoder();
    // The whole GameState is encoded and re-parsed so its tree can be walked key by key.
    encoder.Add(GameState.Instance);

    var successful = ParseSaveNode(new JSONObject(encoder.GetString(false)), searchString, ref outputString);
    if (successful) {
      outputString = outputString.Substring(0, Mathf.Clamp(outputString.Length, 0, 10000));
      outputField.text = outputString;
    }

    return successful;
  }

  /// <summary>
  /// Depth-first search: every entry whose key equals searchString has its value printed into
  /// result, and any other entry is searched recursively, so all matches at any depth are
  /// collected. Array items have no keys and are always descended into; a matched subtree is not
  /// searched further. Returns true if at least one match was added.
  /// </summary>
  protected bool ParseSaveNode(JSONObject node, string searchString, ref string result) {
    var successful = false;
    if (node != null && node.list != null && node.list.Count > 0) {
      for (int i = 0; i < node.Count; i++) {
        if (node.keys == null || node.keys.Count <= i || (node.keys.Count > i && node.keys[i] != searchString)) {
          var nodeSuccessful = ParseSaveNode(node.list[i], searchString, ref result);
          if (nodeSuccessful) {
            successful = true;
          }
        }
        else if (node.keys.Count > i && node.keys[i] == searchString) {
          result += node.list[i].Print(true) + "\n";
          successful = true;
        }
      }
    }

    return successful;
  }
  #endregion
}
