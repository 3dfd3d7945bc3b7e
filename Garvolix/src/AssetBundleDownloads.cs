/*
 * Builds the bundle download list from JSON. A server copy under persistentDataPath is preferred
 * when the server and server profiles are enabled; otherwise that folder is deleted. The bundled
 * Config asset is used when no server copy loads. UpdateProfiles decodes JSON sent by the server
 * and, on success, replaces the stored copy with it. Hashes hashes the last decoded JSON.
 */
using System.Collections.Generic;
using NanoUtils;
using UnityEngine;
using ELVIVEX;
using System.IO;

public class AssetBundleDownloads : IGameData, IDecodable
{
	public List<AssetBundleDownloadData> DownloadLinks = new List<AssetBundleDownloadData>();
	
	private static NanoLog logger = NanoLog.CreateLogger("AssetBundleDownloads", Color.yellow, startLogging: true);
	
	private JSONObject cache;
	
	private readonly string filename = "downloads";
	private readonly string assetsPath = "Config/";
	private readonly string serverPath = Application.persistentDataPath + "/Downloads/";

	public void Load()
	{
		bool loaded = false;
		
		if(GameController.Instance.Config.ServerEnabled && GameController.Instance.Config.ServerProfilesEnabled)
		{
			string json = Utility.LoadFile(serverPath + filename);
			
			// An empty file means no server copy, so the bundled asset is tried next.
			if(json.Length > 0)
			{
				loaded = LoadFromJSON(JSONObject.Create(json));
			}
		}
		else
		{
			RemoveServerDownloads();
		}
		
		if(!loaded)
		{
			string json = Utility.LoadAssetTextFile(assetsPath + filename);
			if(json.Length > 0)
			{
				loaded = LoadFromJSON(JSONObject.Create(json));
			}
		}
		
		if(!loaded)
		{
			logger.W("Loading local downloads.json failed.");
			return;
		}

		logger.I("Loaded {0} download links!", DownloadLinks.Count);
	}
	
	private bool LoadFromJSON(JSONObject json)
	{
		if(Decode(new JSONDecoder(json)))
		{
			cache = json;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Without a "downloads" array it returns false and leaves the current list untouched; with
	/// one, the list is cleared and refilled in order.
	/// </summary>
	public bool Decode(IDecoder coder)
	{
		IDecoder array;
        if (coder.Get("downloads", out array))
    	{
    		DownloadLinks.Clear();
    		for(int i = 0; i < array.Count; ++i)
    		{
    			AssetBundleDownloadData data = new AssetBundleDownloadData();
    			array.Get<AssetBundleDownloadData>(i, ref data);
                DownloadLinks.Add(data);
    		}
    		
    		return true;
    	}
		
		return false;
	}
	
	public Dictionary<string, string> Hashes(string secretKey)
	{
		Dictionary<string, string> hashes = new Dictionary<string,string>();
		
		if(cache == null)
		{
			Load();
		}
		
		if(cache != null)
		{
			string downloadHash = Utility.GetHash(cache, secretKey);
			hashes["downloads"] = downloadHash;
			// The JSON is dropped after hashing, so the next call loads the files again.
			cache = null;
		}

		return hashes;
	}
	
	public void UpdateProfiles(Dictionary<string, string> profiles)
	{
		if(profiles.ContainsKey("downloads"))
		{
			JSONObject json = new JSONObject(profiles["downloads"], int.MaxValue);
			bool loaded = LoadFromJSON(json);

			if(loaded)
			{
				// The folder is deleted and recreated before writing, so only the new file remains
				// in it.
				RemoveServerDownloads();
				CreateServerDirectory();
				WriteServerDownloads(json);
			}
			else
			{
				logger.W("Loading server downloads failed.");
			}
		}
	}
	
	private void CreateServerDirectory()
	{
		if(!Directory.Exists(serverPath))
		{
			Directory.CreateDirectory(serverPath);
		}
	}
	
	private void RemoveServerDownloads()
	{
		if(Directory.Exists(serverPath))
		{
			Directory.Delete(serverPath, true);
		}
	}
	
	private void WriteServerDownloads(JSONObject json)
	{
		File.WriteAllText(serverPath + filename, json.ToString());
	}
}
