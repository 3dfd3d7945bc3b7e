/*
 * Samples a triangular distribution by inverting its cumulative distribution: with min 0, max 10
 * and mid 2, a roll of 0.1 gives about 1.41.
 */
using System;
using UnityEngine;

public class Distribution
{
	public static float GetTriangularDistributionValue(float minValue, float maxValue, float midValue)
	{
		var rnd = UnityEngine.Random.value;
		var testVal = (midValue - minValue) / (maxValue - minValue);

		if (rnd < testVal)
		{
			return minValue + Mathf.Sqrt(rnd * (maxValue - minValue) * (midValue - minValue));
		}
		else
		{
			return maxValue - Mathf.Sqrt((1f - rnd) * (maxValue - minValue) * (maxValue - midValue));
		}
	}
}
