/*
 * Pairs a loaded AssetBundle with the URL and version it came from.
 */
using UnityEngine;

public class AssetBundleRef
{
    public string url;
    public int version;
    public AssetBundle assetBundle;

    public AssetBundleRef(string urlIn, int ver, AssetBundle assetBundleIn)
    {
        url = urlIn;
        version = ver;
        assetBundle = assetBundleIn;
    }
}
