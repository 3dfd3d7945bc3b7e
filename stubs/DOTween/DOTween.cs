// Stand-in for DOTween (Demigiant, DG.Tweening): the DOTween entry class, its enums and delegates,
// and the tween clock. Tweens advance when the engine stand-in's frame driver raises
// UnityEngine.FrameDriver.TweenStep, once a frame, after updates and coroutines.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum Ease
	{
		Unset,
		Linear,
		InSine,
		OutSine,
		InOutSine,
		InQuad,
		OutQuad,
		InOutQuad,
		InCubic,
		OutCubic,
		InBack,
		OutBack,
		InOutBack
	}

	public enum LoopType
	{
		Restart,
		Yoyo
	}

	public enum PathType
	{
		Linear,
		CatmullRom
	}

	public enum PathMode
	{
		Ignore,
		Full3D,
		TopDown2D,
		Sidescroller2D
	}

	public enum RotateMode
	{
		Fast,
		FastBeyond360
	}

	[Flags]
	public enum AxisConstraint
	{
		None = 0,
		X = 2,
		Y = 4,
		Z = 8,
		W = 16
	}

	public static class DOTween
	{
		/// <summary>Creates a new, empty Sequence that plays from the next frame.</summary>
		public static Sequence Sequence()
		{
			Sequence s = new Sequence();
			TweenManager.Add(s);
			return s;
		}

		/// <summary>Kills every running tween whose id or target equals <paramref name="targetOrId"/>; returns how many.</summary>
		public static int Kill(object targetOrId, bool complete = false)
		{
			if (targetOrId == null) return 0;
			int count = 0;
			foreach (Tween t in TweenManager.Snapshot()) {
				if (!t.active) continue;
				if (!targetOrId.Equals(t.id) && !targetOrId.Equals(t.target)) continue;
				if (complete) t.CompleteNow();
				t.DoKill();
				count++;
			}
			return count;
		}

		public static DG.Tweening.Core.TweenerCore<float, float, DG.Tweening.Plugins.Options.FloatOptions> To(DG.Tweening.Core.DOGetter<float> getter, DG.Tweening.Core.DOSetter<float> setter, float endValue, float duration)
		{
			return TweenFactory.Float(null, getter, setter, endValue, duration);
		}

		public static DG.Tweening.Core.TweenerCore<int, int, DG.Tweening.Plugins.Options.NoOptions> To(DG.Tweening.Core.DOGetter<int> getter, DG.Tweening.Core.DOSetter<int> setter, int endValue, float duration)
		{
			return TweenFactory.Make<int, int, DG.Tweening.Plugins.Options.NoOptions>(null, getter, setter, endValue, duration, v => v,
				(tw, e) => e == 1f ? tw.endValue : (int)Math.Round(tw.startValue + (tw.endValue - tw.startValue) * (double)e));
		}
	}

	/// <summary>The clock: every tween that runs on its own (not inside a Sequence).</summary>
	internal static class TweenManager
	{
		static readonly List<Tween> tweens = new List<Tween>();

		static TweenManager()
		{
			UnityEngine.FrameDriver.TweenStep += Step;
		}

		internal static void Add(Tween t)
		{
			tweens.Add(t);
		}

		internal static void Remove(Tween t)
		{
			tweens.Remove(t);
		}

		/// <summary>Drops every tween without completing it (for the frame driver's Reset).</summary>
		internal static void Clear()
		{
			foreach (Tween t in Snapshot()) t.DoKill();
			tweens.Clear();
		}

		internal static List<Tween> Snapshot()
		{
			return new List<Tween>(tweens);
		}

		static void Step(float deltaTime, float unscaledDeltaTime)
		{
			foreach (Tween t in Snapshot()) {
				if (!t.active || t.sequenceParent != null) continue;
				if (t.TargetDestroyed()) {
					t.DoKill();
					continue;
				}
				if (!t.isPlaying || t.isComplete) continue;
				float dt = deltaTime * t.timeScale;
				t.GotoElapsed(t.elapsed + dt);
			}
			tweens.RemoveAll(t => !t.active);
		}
	}
}
