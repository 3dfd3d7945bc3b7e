// Stand-in for DOTween's DG.Tweening.Core (TweenerCore<T1,T2,TPlugOptions>, DOGetter, DOSetter):
// a tweener that reads its start value through the getter when it starts and writes the eased
// value through the setter each step, ending on the exact end value.
using System;

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();

	public delegate void DOSetter<in T>(T pNewValue);

	public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
	{
		public T2 startValue;
		public T2 endValue;
		public TPlugOptions plugOptions;
		public DOGetter<T1> getter;
		public DOSetter<T1> setter;

		/// <summary>Turns the value read by the getter into the start value.</summary>
		internal Func<T1, T2> toStart;
		/// <summary>Completes the end value once the start is known (axis-only and alpha-only tweens).</summary>
		internal Action<TweenerCore<T1, T2, TPlugOptions>> afterStartup;
		/// <summary>The value at an eased fraction (1 = the exact end).</summary>
		internal Func<TweenerCore<T1, T2, TPlugOptions>, float, T1> evaluate;
		/// <summary>Distance from start to end, for speed-based tweens.</summary>
		internal Func<TweenerCore<T1, T2, TPlugOptions>, float> length;
		bool startGiven;

		internal TweenerCore()
		{
		}

		internal override void Startup()
		{
			if (!startGiven) {
				try {
					startValue = toStart(getter());
				} catch (Exception e) {
					Missing(e);
					return;
				}
			}
			if (afterStartup != null) afterStartup(this);
			if (isSpeedBased && length != null) {
				float speed = duration;
				duration = speed > 0 ? length(this) / speed : 0;
			}
		}

		internal override void ApplyAt(float position)
		{
			float fraction = duration > 0 ? position / duration : 1f;
			float eased = fraction >= 1f ? 1f : EaseCalc.Evaluate(easeType, fraction);
			try {
				setter(evaluate(this, eased));
			} catch (Exception e) {
				Missing(e);
			}
		}

		/// <summary>DOTween's safe mode: a getter or setter that fails (its object is gone) kills the tween with a warning.</summary>
		void Missing(Exception e)
		{
			UnityEngine.Debug.LogWarning("DOTween: the target or field of a tween is missing; the tween is killed. " + e.Message);
			DoKill();
		}

		public override Tweener ChangeValues(object newStartValue, object newEndValue, float newDuration = -1)
		{
			startValue = (T2)newStartValue;
			endValue = (T2)newEndValue;
			if (newDuration > 0) duration = newDuration;
			startGiven = true;
			startupDone = true;
			if (afterStartup != null) afterStartup(this);
			elapsed = 0;
			completedLoops = 0;
			isComplete = false;
			ApplyAt(0);
			return this;
		}
	}
}

namespace DG.Tweening
{
	/// <summary>The standard easing equations (Penner), overshoot 1.70158 as DOTween's default.</summary>
	internal static class EaseCalc
	{
		const float Overshoot = 1.70158f;

		internal static float Evaluate(Ease ease, float t)
		{
			switch (ease) {
			case Ease.Linear:
				return t;
			case Ease.InSine:
				return 1f - (float)Math.Cos(t * Math.PI / 2);
			case Ease.OutSine:
				return (float)Math.Sin(t * Math.PI / 2);
			case Ease.InOutSine:
				return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
			case Ease.InQuad:
				return t * t;
			case Ease.InOutQuad:
				return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
			case Ease.InCubic:
				return t * t * t;
			case Ease.OutCubic: {
				float u = t - 1f;
				return u * u * u + 1f;
			}
			case Ease.InBack:
				return t * t * ((Overshoot + 1f) * t - Overshoot);
			case Ease.OutBack: {
				float u = t - 1f;
				return u * u * ((Overshoot + 1f) * u + Overshoot) + 1f;
			}
			case Ease.InOutBack: {
				float s = Overshoot * 1.525f;
				float u = t * 2f;
				if (u < 1f) return 0.5f * (u * u * ((s + 1f) * u - s));
				u -= 2f;
				return 0.5f * (u * u * ((s + 1f) * u + s) + 2f);
			}
			default: // OutQuad, DOTween's default ease
				return -t * (t - 2f);
			}
		}
	}
}
