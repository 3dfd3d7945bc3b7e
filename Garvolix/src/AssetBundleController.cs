/*
 * Loads the asset bundles listed in AssetBundleDownloads up to the player's level and keeps them
 * by bundle name. It uses a copy in StreamingAssets when one exists and otherwise goes through
 * UnityWebRequest with Unity's versioned cache. Init must run before anything else because it
 * creates the cache. BeginDownloading starts one coroutine that prepares the cache and then starts
 * several queue coroutines. Those queues share one list, and each item is claimed by exactly one
 * queue. Progress, completion and errors are reported through static events.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using NanoUtils;
using UnityEngine;
using UnityEngine.Networking;

public class AssetBundleController : MonoBehaviour
{
    public delegate void AssetBundleDownloadingStarted();
    public delegate void AllAssetBundlesLoaded();
    public delegate void SingleAssetBundleLoaded(int count, int total);
    public delegate void AssetBundleError(string errorText);

    public static event AssetBundleDownloadingStarted OnAssetBundleDownloadingStarted;
    public static event AllAssetBundlesLoaded OnAllAssetBundlesLoaded;
    public static event SingleAssetBundleLoaded OnSingleAssetBundleLoaded;
    public static event AssetBundleError OnAssetBundleError;

    public const string ASSET_BUNDLE_PATH = "AssetBundles/";
    public const string ASSET_BUNDLE_PATH_FOR_DICT = "My City/AssetBundles/";

    public const string MANIFEST_PATH = "AssetBundles/asset-manifest.json";
    public const string DOWNLOADS_PATH = "AssetBundles/downloads.json";
 
    private static NanoLog logger = NanoLog.CreateLogger("AssetBundleController", new Color(1f, 0.78f, 0.13f), startLogging: true);
    
    /// <summary>
    /// Loaded bundles keyed by BundleName; the download list skips names already here, and
    /// UnloadAll empties it.
    /// </summary>
    private Dictionary<string, AssetBundleRef> bundleCache;
    private AssetBundleDownloads downloadData;

    private bool shouldStopDownloading;
    
    /// <summary>
    /// Number of queue coroutines started per run; the increase and decrease methods change it and
    /// save it to NanoPrefs.
    /// </summary>
    [SerializeField] private int NumberOfConcurrentDownloads = 6;
    /// <summary>
    /// Total passed to progress listeners; each run resets it to the size of that run's list.
    /// </summary>
    private int downloadSize = 1;
    private int counter;

    public bool IsLoadingBundles { get; private set; } = false;
    public static AssetBundleController Instance { get { return GameController.Instance.AssetBundleController; } }

    public void Init(AssetBundleDownloads downloads)
    {
        IsLoadingBundles = false;
        downloadData = downloads;
        bundleCache = new Dictionary<string, AssetBundleRef>();
    }

    public void SubscribeToEvents()
    {
        // The level-up hook is registered only when the config enables bundle downloading.
        if (GameController.Instance.Config.AssetBundleDownloading)
        {
            EventManager.Instance.Subscribe(EventSubscription.Create(GameEvent.LevelUpRewardCollected, OnLevelRewardCollected));
        }
    }

    public void BeginDownloading()
    {
        BeginDownloading(GameState.Instance.PlayerState.Level);
    }
    
    public void BeginDownloading(int playerLevel)
    {
        // The stop flag is cleared even when a run is already active; in that case nothing else
        // happens.
        shouldStopDownloading = false;
        if (IsLoadingBundles == false)
        {
            IsLoadingBundles = true;

            if(OnAssetBundleDownloadingStarted != null)
            {
                OnAssetBundleDownloadingStarted();
            }

            StartCoroutine(InitCacheAndLoadAllBundles(playerLevel));
        }
    }

    /// <summary>
    /// Waits until Caching is ready, turns off cache compression, then waits again in case the
    /// change makes it busy.
    /// </summary>
    private IEnumerator InitCache()
    {
        while (!Caching.ready)
        {
            Log("Caching not ready!");
            yield return null;
        }

        Log("Disabling cache compression!");
        Caching.compressionEnabled = false;

        while (!Caching.ready)
        {
            Log("Caching not ready!");
            yield return null;
        }
    }

    private IEnumerator LoadFromCacheOrDownloadBundle(AssetBundleDownloadData data, int queueId)
    {
        string url = data.URL;
        int version = data.Version;
        // Only the part after the last '/' is looked for in StreamingAssets: "My
        // City/AssetBundles/roads" becomes "roads". A name without '/' is used whole, because
        // LastIndexOf returns -1.
        string streamingPath = Application.streamingAssetsPath + "/" + data.BundleName.Substring(data.BundleName.LastIndexOf('/') + 1);

        if (File.Exists(streamingPath))
        {
            Log($"Queue {queueId} loading {data.BundleName} from: {streamingPath}");
            AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(streamingPath);
            yield return request;

            // A failed local load only logs a warning and falls through to the web path below; the
            // yield break is reached only on success.
            if (request == null || request.assetBundle == null)
            {
                logger.W($"Queue {queueId}: Error loading: {data.BundleName}from StreamingAssets");
            }
            else
            {
                AssetBundle assetBundle = request.assetBundle;
                AssetBundleRef bundleRef = new AssetBundleRef(url, version, assetBundle);

                bundleCache.Add(data.BundleName, bundleRef);

                // The counter moves whether or not anyone listens, so OnAllAssetBundlesLoaded can
                // fire without a progress listener.
                counter++;
                if(OnSingleAssetBundleLoaded != null)
                {
                    OnSingleAssetBundleLoaded(counter, downloadSize);
                }

                yield break;
            }
        }

        // This check only picks the log message; the request below uses the cached copy itself
        // when the version matches.
        if (Caching.IsVersionCached(url, version))
        {
            Log($"Queue {queueId} loading {data.BundleName}");
        }
        else
        {
            Log($"Queue {queueId} downloading {data.BundleName}");
        }

        // A CRC of 0 skips the checksum test; the using block disposes the request once the bundle
        // has been taken out.
        using (UnityWebRequest webRequest = UnityWebRequest.GetAssetBundle(url, (uint)version, 0))
        {
            yield return webRequest.Send();

            if (webRequest.error != null)
            {
                logger.W($"Queue {queueId}: Error downloading: {webRequest.error}");

                // The run is stopped only when an error listener exists; the failed bundle is not
                // counted either way.
                if (OnAssetBundleError != null)
                {
                    StopDownloading();
                    OnAssetBundleError(webRequest.error);
                }
            }
            else
            {
                AssetBundle assetBundle = DownloadHandlerAssetBundle.GetContent(webRequest);
                AssetBundleRef bundleRef = new AssetBundleRef(url, version, assetBundle);

                bundleCache.Add(data.BundleName, bundleRef);

                counter++;
                if(OnSingleAssetBundleLoaded != null)
                {
                    OnSingleAssetBundleLoaded(counter, downloadSize);
                }
            }
        }
    }

    public void StopDownloading()
    {
        shouldStopDownloading = true;
    }

    /// <summary>
    /// Picks the entries not yet loaded whose DownloadLevel is at most the given level. It then
    /// waits for every queue and reports completion only if each picked bundle was counted as
    /// loaded.
    /// </summary>
    private IEnumerator InitCacheAndLoadAllBundles(int level)
    {
        Log($"LoadFromCacheOrDownload - Level: {level}");
        yield return InitCache();

        List<AssetBundleDownloadData> downloadList = new List<AssetBundleDownloadData>();

        foreach (AssetBundleDownloadData data in downloadData.DownloadLinks)
        {
            if (!bundleCache.ContainsKey(data.BundleName) && data.DownloadLevel <= level)
            {
                downloadList.Add(data);
            }
        }

        counter = 0;
        downloadSize = downloadList.Count;

        Log($"Starting {NumberOfConcurrentDownloads} download queues!");
        List<Coroutine> downloadQueues = new List<Coroutine>(NumberOfConcurrentDownloads);

        if(downloadSize > 0)
        {
            for (int i = 1; i <= NumberOfConcurrentDownloads; i++)
            {
                Coroutine coroutine = StartCoroutine(StartDownloadQueue(i, downloadList));
                downloadQueues.Add(coroutine);
            }
        }
        else
        {
            // With nothing to load no queue starts; counter and count are both 0, so the
            // completion event below still fires.
            yield return null;
        }

        // All queues run at once, so waiting on them in order finishes when the slowest one ends.
        foreach(Coroutine queue in downloadQueues)
        {
            yield return queue;
        }

        Log("All download queues finished!");
        IsLoadingBundles = false;

        // If 10 bundles were picked and one failed, counter is 9 and the completion event stays
        // silent.
        if(counter == downloadList.Count && OnAllAssetBundlesLoaded != null)
        {
            OnAllAssetBundlesLoaded();
        }
    }

    /// <summary>
    /// Every queue walks the whole shared list, and TrySetDownloadQueueId hands each item to the
    /// first queue that asks. The stop flag is checked before each item, so a load already running
    /// still finishes.
    /// </summary>
    private IEnumerator StartDownloadQueue(int queueId, List<AssetBundleDownloadData> downloadList)
    {
        foreach (AssetBundleDownloadData data in downloadList)
        {
            if(shouldStopDownloading)
            {
                break;
            }

            if (data.TrySetDownloadQueueId(queueId))
            {
                yield return LoadFromCacheOrDownloadBundle(data, queueId);
            }
        }
        
        Log($"Queue {queueId} finished!");
    }

    /// <summary>
    /// Checks Unity's disk cache for every listed bundle at any level, and stops at the first miss;
    /// an empty list gives true.
    /// </summary>
    public bool AreAllBundlesCached()
    {
        bool allCached = true;
        foreach (AssetBundleDownloadData data in downloadData.DownloadLinks)
        {
            string url = data.URL;
            int version = data.Version;
            if (!Caching.IsVersionCached(url, version))
            {
                allCached = false;
                break;
            }
        }

        return allCached;
    }

    /// <summary>
    /// Checks the in-memory cache, not the disk, and only for entries with RequiredLevel at most
    /// userLevel: at level 5 an entry needing 6 is ignored.
    /// </summary>
    public bool AreAllRequiredBundlesCached(int userLevel)
    {
        bool allCached = true;
        foreach (AssetBundleDownloadData data in downloadData.DownloadLinks)
        {
            if (userLevel >= data.RequiredLevel && !bundleCache.ContainsKey(data.BundleName))
            {
                allCached = false;
                break;
            }
        }

        return allCached;
    }

    public AssetBundle GetBundle(string bundleName)
    {
        // Returns null for a name that is not loaded.
        if (bundleCache.ContainsKey(bundleName))
        {
            return bundleCache[bundleName].assetBundle;
        }

        return null;
    }

    public int TotalNumberOfBundles()
    {
        return downloadData.DownloadLinks.Count;
    }

    public void UnloadAll(bool unloadAllLoadedObjects)
    {
        foreach (KeyValuePair<string, AssetBundleRef> bundle in bundleCache)
        {
            // Objects taken from the bundles are destroyed only when the argument asks for it.
            bundle.Value.assetBundle.Unload(unloadAllLoadedObjects);
        }
        // After clearing, the next BeginDownloading picks every entry within the level again.
        bundleCache.Clear();
    }
    
    private void OnLevelRewardCollected(EventData data)
    {
       int level = GameState.Instance.PlayerState.Level;
        // If a bundle the new level requires is not loaded, the game reloads; otherwise the
        // entries newly within reach are downloaded in the background.
        if (!AreAllRequiredBundlesCached(level))
        {
            GameController.Instance.ReloadGame();
        }
        else
        {
            BeginDownloading();
        }
    }

    public void IncreseDownloadQueues()
    {
        NumberOfConcurrentDownloads++;
        NanoPrefs.SetInt(PreferenceParameters.NumberOfConcurrentDownloads, NumberOfConcurrentDownloads);
        Log($"Number of concurrent downloads: {NumberOfConcurrentDownloads}");
    }

    public void DecreaseDownloadQueues()
    {
        NumberOfConcurrentDownloads--;
        NanoPrefs.SetInt(PreferenceParameters.NumberOfConcurrentDownloads, NumberOfConcurrentDownloads);
        Log($"Number of concurrent downloads: {NumberOfConcurrentDownloads}");
    }

    /// <summary>
    /// The Conditional attribute removes every call, argument building included, unless LOG_INFO is
    /// defined; the body is empty in any case.
    /// </summary>
    [System.Diagnostics.Conditional("LOG_INFO")]
    static void Log(string message)
    {
       
    }
}
