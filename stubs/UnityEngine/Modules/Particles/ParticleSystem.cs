// Stands in for Unity's ParticleSystem (+ its module structs, MinMaxCurve, MinMaxGradient, Burst): settings and play state kept, no particles are simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

	public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }

	public sealed class ParticleSystem : Component
	{
		#region Data kept by the modules

		internal float m_Duration = 5f;
		internal MinMaxCurve m_StartLifetime = 5f;
		internal MinMaxCurve m_StartSize = 1f;
		internal MinMaxGradient m_StartColor = Color.white;
		internal Burst[] m_Bursts = new Burst[0];
		internal Vector3 m_Box = Vector3.one;

		#endregion

		/// <summary>
		/// Unity reports this state through isPlaying and isPaused. No member here reads it, so
		/// Play and Pause have no visible effect.
		/// </summary>
		bool m_Playing;
		bool m_Paused;

		public MainModule main { get { return new MainModule(this); } }
		public EmissionModule emission { get { return new EmissionModule(this); } }
		public ShapeModule shape { get { return new ShapeModule(this); } }

		IEnumerable<ParticleSystem> WithChildren(bool withChildren) {
			yield return this;
			if (!withChildren) yield break;
			foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true)) if (ps != this) yield return ps;
		}

		public void Play() { Play(true); }
		public void Play(bool withChildren) {
			foreach (ParticleSystem ps in WithChildren(withChildren)) { ps.m_Playing = true; ps.m_Paused = false; }
		}

		public void Pause() { Pause(true); }
		public void Pause(bool withChildren) {
			foreach (ParticleSystem ps in WithChildren(withChildren)) if (ps.m_Playing) ps.m_Paused = true;
		}

		#region Modules

		public struct MainModule
		{
			readonly ParticleSystem m_Ps;
			internal MainModule(ParticleSystem ps) { m_Ps = ps; }

			/// <summary>
			/// Unity refuses to change the duration while the system is playing and logs a warning.
			/// This stub sets the duration in any state.
			/// </summary>
			public float duration { get { return m_Ps.m_Duration; } set { m_Ps.m_Duration = value; } }
			public MinMaxCurve startLifetime { get { return m_Ps.m_StartLifetime; } set { m_Ps.m_StartLifetime = value; } }
			public MinMaxCurve startSize { get { return m_Ps.m_StartSize; } set { m_Ps.m_StartSize = value; } }
			public MinMaxGradient startColor { get { return m_Ps.m_StartColor; } set { m_Ps.m_StartColor = value; } }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem m_Ps;
			internal EmissionModule(ParticleSystem ps) { m_Ps = ps; }

			/// <summary>Copies the bursts into the array, as many as fit; returns how many.</summary>
			public int GetBursts(Burst[] bursts) {
				int n = Math.Min(bursts.Length, m_Ps.m_Bursts.Length);
				Array.Copy(m_Ps.m_Bursts, bursts, n);
				return n;
			}

			public void SetBursts(Burst[] bursts) { SetBursts(bursts, bursts.Length); }
			public void SetBursts(Burst[] bursts, int size) {
				m_Ps.m_Bursts = new Burst[size];
				Array.Copy(bursts, m_Ps.m_Bursts, size);
			}
		}

		public struct ShapeModule
		{
			readonly ParticleSystem m_Ps;
			internal ShapeModule(ParticleSystem ps) { m_Ps = ps; }

			public Vector3 box { get { return m_Ps.m_Box; } set { m_Ps.m_Box = value; } }
		}

		public struct Burst
		{
			public short minCount { get; set; }
			public short maxCount { get; set; }
		}

		public struct MinMaxCurve
		{
			public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = constant; constantMax = constant; curveMultiplier = 1f; }

			public ParticleSystemCurveMode mode { get; set; }
			public float constantMin { get; set; }
			public float constantMax { get; set; }
			public float curveMultiplier { get; set; }

			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}

		public struct MinMaxGradient
		{
			public MinMaxGradient(Color color) { mode = ParticleSystemGradientMode.Color; colorMin = color; colorMax = color; }

			public ParticleSystemGradientMode mode { get; set; }
			public Color colorMin { get; set; }
			public Color colorMax { get; set; }

			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
		}

		#endregion
	}
}
