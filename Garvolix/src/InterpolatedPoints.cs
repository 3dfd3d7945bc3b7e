/*
 * Holds (x, y) points sorted by x and reads values from them either by linear interpolation or as
 * a step function. Decode turns each key/value text pair into a point, and assigning Points sorts
 * the list, so every lookup can scan segments in ascending x.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public class InterpolatedPoints : IDecodable
{
    /// <summary>
    /// Null until Points is set or Decode runs; the lookups read Count directly, so IsEmpty is the
    /// check to use first.
    /// </summary>
    private List<Vector2> points;

    public InterpolatedPoints()
    {
    }

    public List<Vector2> Points
    {
        get { return this.points; }
        set
        {
            points = value;
            // Sorts the assigned list itself, so the caller's list is reordered as well.
            SortPoints();
        }
    }

    public bool IsEmpty()
    {
        return points == null || points.Count == 0;
    }

    public bool Decode(IDecoder coder)
    {
        List<Vector2> decodedPoints = new List<Vector2>();
        for (int i = 0; i < coder.Count; i++)
        {
            string key;
            coder.GetKey(i, out key);
            string value;
            coder.Get(key, out value, string.Empty);

            Vector2 point = new Vector2();
            // Keys and values are parsed with the invariant culture and throw on bad text.
            point.x = float.Parse(key, CultureInfo.InvariantCulture);
            point.y = float.Parse(value, CultureInfo.InvariantCulture);

            decodedPoints.Add(point);
        }
        this.Points = decodedPoints;
        return true;
    }

    /// <summary>
    /// Selection sort into ascending x; points with equal x may change their relative order.
    /// </summary>
    public void SortPoints()
    {
        for (int i = 0; i < this.points.Count; i++)
        {
            var minValueAtIndex = i;
            for (int j = i; j < this.points.Count; j++)
            {
                if (this.points[j].x < this.points[minValueAtIndex].x)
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

    /// <summary>
    /// Clamps to the end y values outside the range. Example with points (0,10) and (10,30): input
    /// 5 gives f = 0.5 and 20, input -1 gives 10, input 12 gives 30.
    /// </summary>
    public float GetValue(float input)
    {
        if (this.points.Count == 0)
        {
            return 0;
        }
        if (input < points[0].x)
        {
            return this.points[0].y;
        }
        if (input >= points[points.Count - 1].x)
        {
            return points[points.Count - 1].y;
        }
        for (int i = 0; i < this.points.Count - 1; i++)
        {
            if (this.points[i].x <= input)
            {
                if (this.points[i + 1].x > input)
                {
                    float f = (input - this.points[i].x) / (this.points[i + 1].x - this.points[i].x);
                    return this.points[i].y + (f * (this.points[i + 1].y - this.points[i].y));
                }
            }
        }
        return 0;
    }

    public int GetRoundedValue(float input, int nearest = 1)
    {
        // Example: a value of 23 with nearest 5 gives RoundToInt(4.6) = 5, then 25.
        return Mathf.RoundToInt(this.GetValue(input) / nearest) * nearest;
    }

    /// <summary>
    /// Returns the y of the segment the input falls in. With (0,10) and (10,30): 5 gives 10, 10
    /// gives 30, and -1 gives 0, not the first y as in GetValue.
    /// </summary>
    public float GetStepValue(float input)
    {
        if (this.points.Count == 0)
        {
            return 0;
        }
        if (input < points[0].x)
        {
            return 0;
        }
        if (input >= points[points.Count - 1].x)
        {
            return points[points.Count - 1].y;
        }
        for (int i = 0; i < this.points.Count - 1; i++)
        {
            if (input >= this.points[i].x)
            {
                if (input < this.points[i + 1].x)
                {
                    return this.points[i].y;
                }
            }
        }
        return 0;
    }

    public int GetRoundedStepValue(float input, int nearest = 1)
    {
        return Mathf.RoundToInt(this.GetStepValue(input) / nearest) * nearest;
    }
}
