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
		[SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		[SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public Gradient() { }

		public GradientColorKey[] colorKeys { get { return m_ColorKeys; } set { m_ColorKeys = value; } }
		public GradientAlphaKey[] alphaKeys { get { return m_AlphaKeys; } set { m_AlphaKeys = value; } }
		public GradientMode mode { get; set; }

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) {
			m_ColorKeys = colorKeys;
			m_AlphaKeys = alphaKeys;
		}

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
		public static string ToHtmlStringRGB(Color color) {
			Color32 c = color;
			return string.Format(CultureInfo.InvariantCulture, "{0:X2}{1:X2}{2:X2}", c.r, c.g, c.b);
		}

		public static string ToHtmlStringRGBA(Color color) {
			Color32 c = color;
			return string.Format(CultureInfo.InvariantCulture, "{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
		}

		/// <summary>Reads #RGB, #RGBA, #RRGGBB, #RRGGBBAA or a few colour names.</summary>
		public static bool TryParseHtmlString(string htmlString, out Color color) {
			color = new Color(0f, 0f, 0f, 1f);
			if (string.IsNullOrEmpty(htmlString)) return false;
			string s = htmlString;
			if (s[0] != '#') {
				switch (s.ToLowerInvariant()) {
					case "red": color = Color.red; return true;
					case "green": color = Color.green; return true;
					case "blue": color = Color.blue; return true;
					case "white": color = Color.white; return true;
					case "black": color = Color.black; return true;
					case "yellow": color = Color.yellow; return true;
					case "cyan": color = Color.cyan; return true;
					case "magenta": color = Color.magenta; return true;
					case "grey": case "gray": color = Color.gray; return true;
					default: return false;
				}
			}
			s = s.Substring(1);
			if (s.Length == 3 || s.Length == 4) {
				string e = string.Empty;
				foreach (char ch in s) e += new string(ch, 2);
				s = e;
			}
			if (s.Length != 6 && s.Length != 8) return false;
			uint v;
			if (!uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v)) return false;
			if (s.Length == 6) v = (v << 8) | 0xFF;
			color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
			return true;
		}
	}
}
