/*
 * Holds resource bundles keyed by integer and sorts them ascending by key whenever the Points list
 * is assigned, either directly or at the end of Decode. GetStepValue returns the bundle of the
 * highest key not above the input. GetValues can blend chosen resource types, and optionally
 * category amounts, linearly between the two keys around the input. Both lookups rely on the
 * sorted order and need Points to have been assigned first. With one point, at or above the last
 * key, or without types to blend, they return the stored instance itself, so callers share it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Resource bundles picked by integer key, in steps or interpolated between neighbouring keys.
/// </summary>
public class InterpolatedResources : IDecodable
{
    /// <summary>
    /// Stays null until Points is assigned, and the lookups read its Count directly.
    /// </summary>
    private List<KeyValuePair<int, ResourceInfo>> points;

    public InterpolatedResources()
    {
    }

    public List<KeyValuePair<int, ResourceInfo>> Points
    {
        get { return this.points; }
        set
        {
            points = value;
            SortPoints();
        }
    }

    /// <summary>
    /// Each pass finds the smallest remaining key and swaps it into position i. Keys 30, 10, 20
    /// become 10, 30, 20 and then 10, 20, 30, using two swaps.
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
        List<KeyValuePair<int, ResourceInfo>> decodedPoints = new List<KeyValuePair<int, ResourceInfo>>();
        for (int i = 0; i < coder.Count; i++)
        {
            string key;
            if (coder.GetKey(i, out key))
            {
                ResourceInfo value = null;
                int intKey;
                // The value is decoded before the key is checked. A key that is not an integer,
                // such as "1.5", drops the entry even when its value decodes.
                if (coder.Get<ResourceInfo>(key, ref value) && Int32.TryParse(key, out intKey))
                {
                    decodedPoints.Add(new KeyValuePair<int, ResourceInfo>(intKey, value));
                }
            }
        }

        // Assigning through the property sorts the decoded list, so the lookups do not depend on
        // the order the decoder yields keys in.
        this.Points = decodedPoints;

        return true;
    }

    /// <summary>
    /// With sorted keys 0, 10 and 20, an input of 15 returns the bundle at 10, and 25 returns the
    /// bundle at 20.
    /// </summary>
    public ResourceInfo GetStepValue(float input)
    {
        if (this.points.Count == 0)
        {
            return new ResourceInfo();
        }

        if (this.points.Count == 1)
        {
            return this.points[0].Value;
        }

        // Unlike the request version, there is no lower clamp. An input below the first key
        // returns an empty ResourceInfo.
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
        return new ResourceInfo();
    }

    public ResourceInfo GetValues(float input, List<GameResource> interpolated, bool interpolateCategoryAmounts = false)
    {
        if (this.points.Count == 0)
        {
            return new ResourceInfo();
        }

        if (this.points.Count == 1)
        {
            return this.points[0].Value;
        }

        // An input below the first key matches no pair in the loop and ends at the empty
        // ResourceInfo at the bottom, as in GetStepValue.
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
                    // Without a list of types to interpolate, this returns the lower point's
                    // shared instance, not a copy.
                    if (interpolated != null && interpolated.Count > 0)
                    {
                        // Copies before adding so the stored point is not changed.
                        var returnedValue = points[i].Value.Copy();
                        var nextValue = points[i + 1].Value;

                        // f=(x−x_0)/(x_1−x_0)
                        float f = (input - this.points[i].Key) / (this.points[i + 1].Key - this.points[i].Key);

                        // With keys 10 and 20 and input 15, f is 0.5, so an amount rising from 100
                        // to 200 gets 50 added to the copied 100, giving 150. Types not in the
                        // list keep the lower point's amounts.
                        foreach (var type in interpolated)
                        {
                            // y=y_0+f(y_1−y_0)
                            returnedValue.Add(type, Mathf.RoundToInt((nextValue.Get(type) - returnedValue.Get(type)) * f));
                        }

                        if (interpolateCategoryAmounts)
                        {
                            var newCategories = new Dictionary<int, int>();
                            // Categories are read from the stored points, not from the copy, and
                            // the new map replaces the copy's categories as a whole.
                            var currentCategory = points[i].Value.Categories;
                            var nextCategories = points[i + 1].Value.Categories;
                            foreach (var category in currentCategory)
                            {
                                int nextAmount;
                                nextCategories.TryGetValue(category.Key, out nextAmount);
                                // A category missing from the next point counts as 0 there, so it
                                // shrinks toward 0.
                                newCategories.Add(category.Key, Mathf.RoundToInt((category.Value + (nextAmount - category.Value) * f)));
                            }
                            foreach (var nextCategory in nextCategories)
                            {
                                if (!newCategories.ContainsKey(nextCategory.Key))
                                {
                                    // A category only in the next point grows from 0, e.g. 40 at f
                                    // = 0.5 gives 20.
                                    newCategories.Add(nextCategory.Key, Mathf.RoundToInt((nextCategory.Value * f)));
                                }
                            }
                            returnedValue.Categories = newCategories;
                        }
                        return returnedValue;
                    }

                    return points[i].Value;
                }
            }
        }
        return new ResourceInfo();
    }
}
