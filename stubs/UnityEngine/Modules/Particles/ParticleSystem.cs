// Stands in for Unity's ParticleSystem (+ its module structs, MinMaxCurve, MinMaxGradient, Burst): settings and play state kept, no particles are simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

	public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }

	public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

	public sealed class ParticleSystem : Component
	{
		#region Data kept by the modules

		internal float m_Duration = 5f;
		internal bool m_Loop = true;
		internal bool m_PlayOnAwake = true;
		internal MinMaxCurve m_StartLifetime = 5f;
		internal MinMaxCurve m_StartSize = 1f;
		internal MinMaxGradient m_StartColor = Color.white;
		internal int m_MaxParticles = 1000;
		internal bool m_EmissionEnabled = true;
		internal Burst[] m_Bursts = new Burst[0];
		internal bool m_ShapeEnabled = true;
		internal Vector3 m_Box = Vector3.one;

		#endregion

		bool m_Playing;
		bool m_Paused;
		int m_ParticleCount;

		public MainModule main { get { return new MainModule(this); } }
		public EmissionModule emission { get { return new EmissionModule(this); } }
		public ShapeModule shape { get { return new ShapeModule(this); } }

		public bool isPlaying { get { return m_Playing && !m_Paused; } }
		public int particleCount { get { return m_ParticleCount; } }

		IEnumerable<ParticleSystem> WithChildren(bool withChildren) {
			yield return this;
			if (!withChildren) yield break;
			foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true)) if (ps != this) yield return ps;
		}

		public void Play() { Play(true); }
		public void Play(bool withChildren) {
			foreach (ParticleSystem ps in WithChildren(withChildren)) { ps.m_Playing = true; ps.m_Paused = false; }
		}

		public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
		public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) {
			foreach (ParticleSystem ps in WithChildren(withChildren)) {
				ps.m_Playing = false;
				ps.m_Paused = false;
				if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) ps.m_ParticleCount = 0;
			}
		}

		public void Pause() { Pause(true); }
		public void Pause(bool withChildren) {
			foreach (ParticleSystem ps in WithChildren(withChildren)) if (ps.m_Playing) ps.m_Paused = true;
		}

		public void Clear() { Clear(true); }
		public void Clear(bool withChildren) {
			foreach (ParticleSystem ps in WithChildren(withChildren)) ps.m_ParticleCount = 0;
		}

		public bool IsAlive() { return IsAlive(true); }
		public bool IsAlive(bool withChildren) {
			foreach (ParticleSystem ps in WithChildren(withChildren)) if (ps.m_Playing || ps.m_ParticleCount > 0) return true;
			return false;
		}

		/// <summary>Counts the emitted particles, up to the maximum.</summary>
		public void Emit(int count) { m_ParticleCount = Math.Min(m_MaxParticles, m_ParticleCount + Math.Max(0, count)); }

		#region Modules

		public struct MainModule
		{
			readonly ParticleSystem m_Ps;
			internal MainModule(ParticleSystem ps) { m_Ps = ps; }

			public float duration { get { return m_Ps.m_Duration; } set { m_Ps.m_Duration = value; } }
			public bool loop { get { return m_Ps.m_Loop; } set { m_Ps.m_Loop = value; } }
			public bool playOnAwake { get { return m_Ps.m_PlayOnAwake; } set { m_Ps.m_PlayOnAwake = value; } }
			public MinMaxCurve startLifetime { get { return m_Ps.m_StartLifetime; } set { m_Ps.m_StartLifetime = value; } }
			public MinMaxCurve startSize { get { return m_Ps.m_StartSize; } set { m_Ps.m_StartSize = value; } }
			public MinMaxGradient startColor { get { return m_Ps.m_StartColor; } set { m_Ps.m_StartColor = value; } }
			public int maxParticles { get { return m_Ps.m_MaxParticles; } set { m_Ps.m_MaxParticles = value; } }
		}

		public struct EmissionModule
		{
			readonly ParticleSystem m_Ps;
			internal EmissionModule(ParticleSystem ps) { m_Ps = ps; }

			public bool enabled { get { return m_Ps.m_EmissionEnabled; } set { m_Ps.m_EmissionEnabled = value; } }
			public int burstCount { get { return m_Ps.m_Bursts.Length; } }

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

			public bool enabled { get { return m_Ps.m_ShapeEnabled; } set { m_Ps.m_ShapeEnabled = value; } }
			public Vector3 box { get { return m_Ps.m_Box; } set { m_Ps.m_Box = value; } }
		}

		public struct Burst
		{
			public Burst(float time, short count) { this.time = time; minCount = count; maxCount = count; cycleCount = 1; repeatInterval = 0.01f; }
			public Burst(float time, short minCount, short maxCount) { this.time = time; this.minCount = minCount; this.maxCount = maxCount; cycleCount = 1; repeatInterval = 0.01f; }

			public float time { get; set; }
			public short minCount { get; set; }
			public short maxCount { get; set; }
			public int cycleCount { get; set; }
			public float repeatInterval { get; set; }
		}

		public struct MinMaxCurve
		{
			public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = constant; constantMax = constant; curveMultiplier = 1f; }
			public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 1f; }

			public ParticleSystemCurveMode mode { get; set; }
			public float constantMin { get; set; }
			public float constantMax { get; set; }
			public float curveMultiplier { get; set; }
			public float constant { get { return constantMax; } set { constantMin = value; constantMax = value; } }

			public float Evaluate(float time) { return mode == ParticleSystemCurveMode.Constant ? constantMax : Mathf.Lerp(constantMin, constantMax, 0.5f); }

			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}

		public struct MinMaxGradient
		{
			public MinMaxGradient(Color color) { mode = ParticleSystemGradientMode.Color; colorMin = color; colorMax = color; }
			public MinMaxGradient(Color min, Color max) { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }

			public ParticleSystemGradientMode mode { get; set; }
			public Color colorMin { get; set; }
			public Color colorMax { get; set; }
			public Color color { get { return colorMax; } set { colorMin = value; colorMax = value; } }

			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
		}

		#endregion
	}
}
