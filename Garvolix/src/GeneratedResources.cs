/*
 * Holds, for each int id, a map of int keys to int amounts, together with the end time of the
 * current refresh, and saves and loads both through IEncoder and IDecoder.
 */
using UnityEngine;
using System.Collections.Generic;

public class GeneratedResources : IMultiSerializable
{
    /// <summary>
    /// Inner maps are stored as the references passed to Set, not copied.
    /// </summary>
    public Dictionary<int, Dictionary<int, int>> ResourcesPerId = new Dictionary<int, Dictionary<int, int>>();

    /// <summary>
    /// When the running refresh (shuffle) of these resources ends; in the past when none runs.
    /// </summary>
    public long LastRefreshEndTime;

    public GeneratedResources()
    {

    }

    public bool Contains(int profileId)
    {
        return this.ResourcesPerId.ContainsKey(profileId);
    }

    /// <summary>
    /// An unknown id gets a new empty map that is not stored, so changes to it are kept only if it
    /// is passed to Set.
    /// </summary>
    public Dictionary<int, int> Get(int id)
    {
        Dictionary<int, int> collectibles = null;

        if (!this.ResourcesPerId.TryGetValue(id, out collectibles))
        {
            collectibles = new Dictionary<int, int>();
        }

        return collectibles;
    }

    public void Reset()
    {
        this.ResourcesPerId.Clear();
    }

    public void Set(int id, Dictionary<int, int> collectibles)
    {
        if (!this.ResourcesPerId.ContainsKey(id))
        {
            this.ResourcesPerId.Add(id, collectibles);
        }
        else
        {
            this.ResourcesPerId[id] = collectibles;
        }
    }

    #region IDecodable Members

    public bool Decode(IDecoder coder)
    {
        Dictionary<int, Dictionary<int, int>> resources = null;
        // When the key is absent the current map is kept, which matches Encode leaving an empty
        // map out.
        if (coder.Get("resourcesPerId", out resources))
        {
            ResourcesPerId = resources;
        }
        // A missing time reads as 0.
        coder.Get("lastRefreshEndTime", out LastRefreshEndTime, 0L);
        return true;
    }

    #endregion

    #region IEncodable Members

    public void Encode(IEncoder coder)
    {
        if (this.ResourcesPerId.Count > 0)
        {
            coder.Add("resourcesPerId", this.ResourcesPerId);
        }
        coder.Add("lastRefreshEndTime", LastRefreshEndTime);
    }

    #endregion
}
