/*
 * Holds localized text loaded from a JSON document with a "strings" object of single values and a
 * "stringLists" object of string arrays. Load uses a copy saved under the persistent data path
 * when both server flags are on; otherwise it deletes that copy. It falls back to the bundled
 * "Config/strings" asset. UpdateProfiles replaces the in-memory text with server-supplied JSON and
 * saves it for the next Load. The parsed root is kept in cache so Hashes works on exactly what was
 * decoded, while lookups read the two dictionaries that Decode clears and refills.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using System.IO;
using NanoUtils;


public class GameStrings : IDecodable, ELVIVEX.IGameData
{
    /// <summary>
    /// Root of the last parsed document. It is null until a load succeeds and is reset to null
    /// after UpdateProfiles, which makes the next Hashes call run Load again.
    /// </summary>
    private JSONObject cache;
    private readonly string stringsFilename = "strings";
    private readonly string assetsStringsPath = "Config/";
    private readonly string serverStringsPath = Application.persistentDataPath + "/Strings/";

    private readonly Dictionary<string, string> strings = new Dictionary<string, string>();
    private readonly Dictionary<string, List<string>> stringLists = new Dictionary<string, List<string>>();

    /// <summary>
    /// Falls back to a random entry of the list with the same key, so a key present only in
    /// stringLists still returns text. A key in neither gives an empty string and a warning.
    /// </summary>
    public string Get(string key)
    {
        string str;
        if (!this.strings.TryGetValue(key, out str))
        {
            str = this.GetRandomStringFromList(key);
        }
        return str;
    }

    public List<string> GetList(string key)
    {
        List<string> list;
        this.stringLists.TryGetValue(key, out list);
        return list;
    }


    public int GetListCount(string key)
    {
        List<string> list = this.GetList(key);
        return list == null ? 0 : list.Count;
    }

    public string GetStringFromList(string key, int index)
    {
        List<string> list = GetList(key);
        // The index wraps around the list: index 7 on a three-item list returns item 1. A missing
        // or empty list gives an empty string.
        return list != null && list.Count > 0 ? list[index % list.Count] : string.Empty;
    }

    public string GetRandomStringFromList(string key)
    {
        List<string> strings = GetList(key);
        if (strings == null)
        {
            logger.W("Unable to find string for key: " + key);
        }
        // Random.Range with integer bounds excludes the upper bound, so any index from 0 to
        // Count-1 can be picked.
        return strings != null && strings.Count > 0 ? strings[Random.Range(0, strings.Count)] : string.Empty;
    }

    public string this[string key]
    {
        get { return Get(key); }
    }

    public bool HasKeyForString(string key)
    {
        return this.strings.ContainsKey(key);
    }

    public bool HasKeyForList(string key)
    {
        return this.stringLists.ContainsKey(key);
    }

    public void Load()
    {
        bool hasLoaded = false;

        // Both flags must be on to read the saved copy; otherwise the saved directory is deleted
        // so old server text is not read later.
        if (GameController.Instance.Config.ServerEnabled && GameController.Instance.Config.ServerProfilesEnabled)
        {
            string stringsStr = Utility.LoadFile(serverStringsPath + stringsFilename);
            if (stringsStr.Length > 0)
            {
                hasLoaded = LoadFromString(stringsStr);
            }
        }
        else
        {
            RemoveServerStrings();
        }

        // Reached when the saved copy was absent, empty, or not a non-empty JSON object.
        if (!hasLoaded)
        {

            string stringsStr = Utility.LoadAssetTextFile(assetsStringsPath + stringsFilename);
            if (stringsStr.Length > 0)
            {
                hasLoaded = LoadFromString(stringsStr);
            }
        }

        if (!hasLoaded)
        {
            logger.W("Loading local strings failed.");
        }
        else
        {
            logger.I("Loaded {0} strings!", strings.Count);
        }
    }

    private bool LoadFromString(string stringsJson)
    {
        JSONObject stringsNode = new JSONObject(stringsJson, int.MaxValue, false, false);
        return LoadFromJson(stringsNode);
    }

    private bool LoadFromJson(JSONObject rootNode)
    {
        // Only a non-empty JSON object is accepted, and cache is set before decoding so Hashes
        // sees the same document.
        if (rootNode.IsObject && rootNode.Count > 0)
        {
            cache = rootNode;
            IDecoder decoder = new JSONDecoder(rootNode);
            return Decode(decoder);
        }
        return false;
    }

    public bool Decode(IDecoder coder)
    {
        // Both dictionaries are cleared first, so a reload replaces all text instead of merging. A
        // missing section leaves its dictionary empty.
        strings.Clear();
        IDecoder stringsDecoder;
        coder.Get("strings", out stringsDecoder);
        if (stringsDecoder != null)
        {
            for (int i = 0; i < stringsDecoder.Count; i++)
            {
                string key;
                stringsDecoder.GetKey(i, out key);
                if (key != null)
                {
                    string val;
                    stringsDecoder.Get(key, out val, string.Empty);
                    if (val != null)
                    {
                        // Dictionary.Add throws on a key that is already present.
                        strings.Add(key, val);
                    }
                }
            }
        }

        stringLists.Clear();
        IDecoder stringListsDecoder;
        coder.Get("stringLists", out stringListsDecoder);
        if (stringListsDecoder != null)
        {
            for (int i = 0; i < stringListsDecoder.Count; i++)
            {
                string key;
                stringListsDecoder.GetKey(i, out key);
                if (key != null)
                {
                    List<string> vals;
                    stringListsDecoder.Get(key, out vals);
                    if (vals != null)
                    {
                        stringLists.Add(key, vals);
                    }
                }
            }
        }
        // Always true, so loading succeeds whenever the root is a non-empty object, even with
        // neither section present.
        return true;
    }

    public Dictionary<string, string> Hashes(string secretKey)
    {
        Dictionary<string, string> hashes = new Dictionary<string, string>();
        if (cache == null)
        {
            // If Load fails, cache stays null and an empty dictionary is returned.
            Load();    // if file hasn't been loaded yet, this will load it to build the hashes
        }
        if (cache != null)
        {
            string hash = Utility.GetHash(cache, secretKey);
            hashes["strings"] = hash;
        }
        return hashes;
    }

    public void UpdateProfiles(Dictionary<string, string> profiles)
    {
        if (profiles.ContainsKey("strings"))
        {
            // Parsing here replaces the current strings immediately; the payload is persisted only
            // on success.
            bool hasLoaded = LoadFromString(profiles["strings"]);

            if (hasLoaded)
            {
                // The directory is deleted and recreated before writing because File.WriteAllText
                // does not create missing directories.
                RemoveServerStrings();
                CreateServerStringsDir();
                WriteServerStrings(profiles["strings"]);
            }
            else
            {
                logger.E("Loading server strings failed.");
            }
        }

        cache = null;
    }

    private void CreateServerStringsDir()
    {
        if (!Directory.Exists(serverStringsPath))
        {
            Directory.CreateDirectory(serverStringsPath);
        }
    }

    private void RemoveServerStrings()
    {
        if (Directory.Exists(serverStringsPath))
        {
            Directory.Delete(serverStringsPath, true);
        }
    }

    private void WriteServerStrings(string stringsStr)
    {
        File.WriteAllText(serverStringsPath + stringsFilename, stringsStr);
    }

    private static NanoLog logger = NanoLog.CreateLogger("GameStrings", new Color(0.42f, 0.32f, 1.0f), true);
}
