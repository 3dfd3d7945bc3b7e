// Stands in for Unity's Gradient (colour and alpha keys, evaluated by linear blending) and ColorUtility.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;
		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;
		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	public enum GradientMode { Blend = 0, Fixed = 1 }

	[Serializable]
	public class Gradient
	{
		/// <summary>
		/// Unity's Gradient sets its keys through colorKeys, alphaKeys and SetKeys. This one has
		/// none of these, so a gradient made in code keeps these default white, opaque keys.
		/// </summary>
		[SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		[SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public Gradient() { }

		public GradientMode mode { get; set; }

		/// <summary>The colour at time t (0..1): keys blended linearly, or the next key's value in Fixed mode.</summary>
		public Color Evaluate(float time) {
			Color c = EvaluateColor(time);
			c.a = EvaluateAlpha(time);
			return c;
		}

		Color EvaluateColor(float t) {
			if (m_ColorKeys == null || m_ColorKeys.Length == 0) return Color.white;
			GradientColorKey[] k = (GradientColorKey[])m_ColorKeys.Clone();
			Array.Sort(k, (a, b) => a.time.CompareTo(b.time));
			if (t <= k[0].time) return k[0].color;
			for (int i = 1; i < k.Length; i++) {
				if (t <= k[i].time) {
					if (mode == GradientMode.Fixed) return k[i].color;
					float f = (t - k[i - 1].time) / Mathf.Max(1e-6f, k[i].time - k[i - 1].time);
					return Color.Lerp(k[i - 1].color, k[i].color, f);
				}
			}
			return k[k.Length - 1].color;
		}

		float EvaluateAlpha(float t) {
			if (m_AlphaKeys == null || m_AlphaKeys.Length == 0) return 1f;
			GradientAlphaKey[] k = (GradientAlphaKey[])m_AlphaKeys.Clone();
			Array.Sort(k, (a, b) => a.time.CompareTo(b.time));
			if (t <= k[0].time) return k[0].alpha;
			for (int i = 1; i < k.Length; i++) {
				if (t <= k[i].time) {
					if (mode == GradientMode.Fixed) return k[i].alpha;
					float f = (t - k[i - 1].time) / Mathf.Max(1e-6f, k[i].time - k[i - 1].time);
					return Mathf.Lerp(k[i - 1].alpha, k[i].alpha, f);
				}
			}
			return k[k.Length - 1].alpha;
		}
	}

	public static class ColorUtility
	{
		public static string ToHtmlStringRGBA(Color color) {
			Color32 c = color;
			return string.Format(CultureInfo.InvariantCulture, "{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
		}
	}
}
