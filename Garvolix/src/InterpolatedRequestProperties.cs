/*
 * Maps integer thresholds to RequestProperties and returns the entry for an input as a step
 * function. Decode reads each key as an int threshold with a RequestProperties value, and
 * assigning Points sorts the entries by key. RequestProperties decodes its own fields, with every
 * numeric field falling back to 1.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InterpolatedRequestProperties : IDecodable
{
    /// <summary>
    /// Kept in ascending key order once assigned through Points.
    /// </summary>
    private List<KeyValuePair<int, RequestProperties>> points;

    public InterpolatedRequestProperties()
    {
    }

    public List<KeyValuePair<int, RequestProperties>> Points
    {
        get { return this.points; }
        set
        {
            points = value;
            SortPoints();
        }
    }

    /// <summary>
    /// Selection sort by key, done in place on the assigned list.
    /// </summary>
    private void SortPoints()
    {
        for (int i = 0; i < this.points.Count; i++)
        {
            var minValueAtIndex = i;
            for (int j = i; j < this.points.Count; j++)
            {
                if (this.points[j].Key < this.points[minValueAtIndex].Key)
                {
                    minValueAtIndex = j;
                }
            }
            if (minValueAtIndex != i)
            {
                var temp = this.points[i];
                this.points[i] = this.points[minValueAtIndex];
                this.points[minValueAtIndex] = temp;
            }
        }
    }

    public bool Decode(IDecoder coder)
    {
        List<KeyValuePair<int, RequestProperties>> decodedPoints = new List<KeyValuePair<int, RequestProperties>>();
        for (int i = 0; i < coder.Count; i++)
        {
            string key;
            if (coder.GetKey(i, out key))
            {
                RequestProperties value = null;
                int intKey;
                // Entries whose value fails to decode or whose key is not an integer are skipped
                // without failing the whole decode.
                if (coder.Get<RequestProperties>(key, ref value) && Int32.TryParse(key, out intKey))
                {
                    decodedPoints.Add(new KeyValuePair<int, RequestProperties>(intKey, value));
                }
            }
        }

        this.Points = decodedPoints;

        return true;
    } 

    /// <summary>
    /// Example with keys 1, 5 and 10: input 3 gives the entry for 1, 5 gives 5, 12 gives 10, and 0
    /// gives 1, since an input below the first key still returns the first entry.
    /// </summary>
    public RequestProperties GetStepValue(float input)
    {
        if (this.points.Count == 0)
        {
            // With no entries a new RequestProperties holding the defaults is returned, never
            // null.
            return new RequestProperties();
        }

        if (this.points.Count == 1)
        {
            // A single entry is returned for any input.
            return this.points[0].Value;
        }

        if (input < points[0].Key)
        {
            return this.points[0].Value;
        }
        if (input >= points[points.Count - 1].Key)
        {
            return points[points.Count - 1].Value;
        }
        for (int i = 0; i < this.points.Count - 1; i++)
        {
            if (input >= this.points[i].Key)
            {
                if (input < this.points[i + 1].Key)
                {
                    return this.points[i].Value;
                }
            }
        }
        return new RequestProperties();
    }
}

public class RequestProperties : IDecodable
{
    public ResourceInfo RewardInfo;
    // the resource which was requested
    public ResourceInfo RequestInfo;
    public int Amount = 1;
    // the minumum amount of resources requested
    public int MinRequest = 1;
    // the maximum amount of resources requested
    public int MaxRequest = 1;
    public int MinReward = 1;
    public int MaxReward = 1;
    public float TimeFactor = 1f;
    public int WaitingTime = 1;

    public RequestProperties()
    {

    }

    /// <summary>
    /// Each numeric key missing from the data falls back to 1, or 1f for timeFactor; both
    /// ResourceInfo fields are passed by ref.
    /// </summary>
    public bool Decode(IDecoder coder)
    {
        coder.Get("amount", out this.Amount, 1);
        coder.Get("minRequest", out this.MinRequest, 1);
        coder.Get("maxRequest", out this.MaxRequest, 1);
        coder.Get("minReward", out this.MinReward, 1);
        coder.Get("maxReward", out this.MaxReward, 1);
        coder.Get<ResourceInfo>("reward", ref this.RewardInfo);
        coder.Get<ResourceInfo>("request", ref this.RequestInfo);
        coder.Get("timeFactor", out this.TimeFactor, 1f);
        coder.Get("waitingTime", out this.WaitingTime, 1);

        return true;
    }
}
