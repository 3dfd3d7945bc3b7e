// Stand-in for DOTween's TweenSettingsExtensions and TweenExtensions (DG.Tweening): the chained
// settings (ease, id, delay, loops, callbacks, sequence building, path options) and the controls
// (Play, Pause, Restart, Kill, ForceInit, IsActive).
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.easeType = ease;
			return t;
		}

		public static T SetId<T>(this T t, object id) where T : Tween
		{
			t.id = id;
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			t.delay = delay;
			return t;
		}

		public static T SetLoops<T>(this T t, int loops) where T : Tween
		{
			t.loops = loops == 0 ? 1 : loops;
			return t;
		}

		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			t.loops = loops == 0 ? 1 : loops;
			t.loopType = loopType;
			return t;
		}

		public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
		{
			t.autoKill = autoKillOnCompletion;
			return t;
		}

		/// <summary>The duration given at creation becomes a speed in units per second.</summary>
		public static T SetSpeedBased<T>(this T t) where T : Tween
		{
			t.isSpeedBased = true;
			return t;
		}

		public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onStart = action;
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onComplete = action;
			return t;
		}

		public static Sequence Append(this Sequence s, Tween t)
		{
			s.AddTween(s.Duration, t);
			return s;
		}

		public static Sequence Join(this Sequence s, Tween t)
		{
			s.AddTween(s.LastInsertTime, t);
			return s;
		}

		public static Sequence AppendInterval(this Sequence s, float interval)
		{
			s.AddInterval(interval);
			return s;
		}

		public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
		{
			s.AddCallback(s.Duration, callback);
			return s;
		}

		public static TweenerCore<Vector3, Path, PathOptions> SetOptions(this TweenerCore<Vector3, Path, PathOptions> t, AxisConstraint lockPosition, AxisConstraint lockRotation = AxisConstraint.None)
		{
			// This stub stores lockPositionAxis, but its path tween never reads it; DOTween keeps
			// the position fixed on the locked axes.
			t.plugOptions.lockPositionAxis = lockPosition;
			t.plugOptions.lockRotationAxis = lockRotation;
			return t;
		}

		public static TweenerCore<Vector3, Path, PathOptions> SetOptions(this TweenerCore<Vector3, Path, PathOptions> t, bool closePath, AxisConstraint lockPosition = AxisConstraint.None, AxisConstraint lockRotation = AxisConstraint.None)
		{
			t.plugOptions.isClosedPath = closePath;
			t.plugOptions.lockPositionAxis = lockPosition;
			t.plugOptions.lockRotationAxis = lockRotation;
			return t;
		}

		/// <summary>The target looks at the point of the path <paramref name="lookAhead"/> (0..1) further on.</summary>
		public static TweenerCore<Vector3, Path, PathOptions> SetLookAt(this TweenerCore<Vector3, Path, PathOptions> t, float lookAhead, Vector3? forwardDirection = null, Vector3? up = null)
		{
			t.plugOptions.hasLookAt = true;
			t.plugOptions.lookAhead = lookAhead;
			t.plugOptions.forward = forwardDirection ?? Vector3.forward;
			t.plugOptions.up = up ?? Vector3.up;
			return t;
		}
	}

	public static class TweenExtensions
	{
		public static T Play<T>(this T t) where T : Tween
		{
			if (t != null && t.active && !t.isComplete) t.isPlaying = true;
			return t;
		}

		public static T Pause<T>(this T t) where T : Tween
		{
			if (t != null && t.active) t.isPlaying = false;
			return t;
		}

		public static void Restart(this Tween t, bool includeDelay = true, float changeDelayTo = -1)
		{
			if (t == null || !t.active) return;
			if (changeDelayTo >= 0) t.delay = changeDelayTo;
			t.Rewind(includeDelay);
			t.isPlaying = true;
		}

		public static void Kill(this Tween t, bool complete = false)
		{
			if (t == null || !t.active) return;
			if (complete) t.CompleteNow();
			t.DoKill();
		}

		/// <summary>Reads the start values now instead of at the first step.</summary>
		public static void ForceInit(this Tween t)
		{
			if (t == null || !t.active || t.startupDone) return;
			t.Startup();
			t.startupDone = true;
		}
	}
}
