/*
 * Holds one decoded download entry: where a bundle comes from, its cache version, and the levels
 * at which it is fetched and required.
 */
using UnityEngine;

public class AssetBundleDownloadData : IDecodable
{
    public string URL;
    public string BundleName;
    public int Version;
    public int DownloadLevel;
    public int RequiredLevel;

    private int downloadQueueId = -1;

    /// <summary>
    /// Only the first call succeeds, because the id starts at -1 and any claimed id is at least 1;
    /// later callers get false.
    /// </summary>
    public bool TrySetDownloadQueueId(int queueId)
    {
        if (downloadQueueId >= 0)
        {
            return false;
        }

        downloadQueueId = queueId;

        return true;
    }

    public bool Decode(IDecoder coder)
    {
        coder.Get("url", out URL, string.Empty);
        coder.Get("bundle", out BundleName, string.Empty);
        // Missing fields fall back to version 1 and level 1, and Decode always reports success.
        coder.Get("version", out Version, 1);
        coder.Get("downloadLevel", out DownloadLevel, 1);
        coder.Get("requiredLevel", out RequiredLevel, 1);

        return true;
    }
}
