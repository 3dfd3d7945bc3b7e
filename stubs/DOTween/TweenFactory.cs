// Stand-in for DOTween's tween creation and value plugins (DG.Tweening): builds a TweenerCore for
// a getter/setter pair and interpolates floats, vectors, colors and rotations.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	internal static class TweenFactory
	{
		internal static TweenerCore<T1, T2, TP> Make<T1, T2, TP>(object target, DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration,
			Func<T1, T2> toStart, Func<TweenerCore<T1, T2, TP>, float, T1> evaluate) where TP : struct
		{
			TweenerCore<T1, T2, TP> t = new TweenerCore<T1, T2, TP>();
			t.target = target;
			t.getter = getter;
			t.setter = setter;
			t.endValue = endValue;
			t.duration = duration;
			t.toStart = toStart;
			t.evaluate = evaluate;
			TweenManager.Add(t);
			return t;
		}

		internal static float Lerp(float a, float b, float e)
		{
			return e == 1f ? b : a + (b - a) * e;
		}

		internal static Vector3 Lerp(Vector3 a, Vector3 b, float e)
		{
			return e == 1f ? b : new Vector3(a.x + (b.x - a.x) * e, a.y + (b.y - a.y) * e, a.z + (b.z - a.z) * e);
		}

		internal static Vector2 Lerp(Vector2 a, Vector2 b, float e)
		{
			return e == 1f ? b : new Vector2(a.x + (b.x - a.x) * e, a.y + (b.y - a.y) * e);
		}

		internal static Color Lerp(Color a, Color b, float e)
		{
			return e == 1f ? b : new Color(a.r + (b.r - a.r) * e, a.g + (b.g - a.g) * e, a.b + (b.b - a.b) * e, a.a + (b.a - a.a) * e);
		}

		internal static float Distance(Vector3 a, Vector3 b)
		{
			float x = b.x - a.x, y = b.y - a.y, z = b.z - a.z;
			return (float)Math.Sqrt(x * x + y * y + z * z);
		}

		internal static TweenerCore<float, float, FloatOptions> Float(object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			TweenerCore<float, float, FloatOptions> t = Make<float, float, FloatOptions>(target, getter, setter, endValue, duration, v => v,
				(tw, e) => Lerp(tw.startValue, tw.endValue, e));
			t.length = tw => Math.Abs(tw.endValue - tw.startValue);
			return t;
		}

		internal static TweenerCore<Vector3, Vector3, VectorOptions> Vector(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
		{
			TweenerCore<Vector3, Vector3, VectorOptions> t = Make<Vector3, Vector3, VectorOptions>(target, getter, setter, endValue, duration, v => v,
				(tw, e) => Lerp(tw.startValue, tw.endValue, e));
			t.length = tw => Distance(tw.startValue, tw.endValue);
			return t;
		}

		/// <summary>A Vector3 tween of one axis: the other axes keep their start values.</summary>
		internal static TweenerCore<Vector3, Vector3, VectorOptions> Axis(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, AxisConstraint axis, float endValue, float duration)
		{
			TweenerCore<Vector3, Vector3, VectorOptions> t = Vector(target, getter, setter, new Vector3(endValue, endValue, endValue), duration);
			t.plugOptions.axisConstraint = axis;
			// Each step of this stub writes the other axes back at their start values; DOTween
			// reads the current value and sets only the tweened axis, so two single-axis tweens on
			// one target can run together there.
			t.afterStartup = tw => {
				Vector3 end = tw.startValue;
				if (axis == AxisConstraint.X) end.x = endValue;
				else if (axis == AxisConstraint.Y) end.y = endValue;
				else end.z = endValue;
				tw.endValue = end;
			};
			return t;
		}

		internal static TweenerCore<Vector2, Vector2, VectorOptions> Vector2Axis(object target, DOGetter<Vector2> getter, DOSetter<Vector2> setter, AxisConstraint axis, float endValue, float duration)
		{
			TweenerCore<Vector2, Vector2, VectorOptions> t = Make<Vector2, Vector2, VectorOptions>(target, getter, setter, new Vector2(endValue, endValue), duration, v => v,
				(tw, e) => Lerp(tw.startValue, tw.endValue, e));
			t.plugOptions.axisConstraint = axis;
			t.afterStartup = tw => {
				Vector2 end = tw.startValue;
				if (axis == AxisConstraint.X) end.x = endValue;
				else end.y = endValue;
				tw.endValue = end;
			};
			return t;
		}

		internal static TweenerCore<Color, Color, ColorOptions> Color(object target, DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
		{
			// No length is set here, so SetSpeedBased leaves a color tween's duration as given;
			// DOTween turns the duration into a speed for colors too.
			return Make<Color, Color, ColorOptions>(target, getter, setter, endValue, duration, v => v,
				(tw, e) => Lerp(tw.startValue, tw.endValue, e));
		}

		/// <summary>A color tween of the alpha only: the end value takes the start's r, g, b.</summary>
		internal static TweenerCore<Color, Color, ColorOptions> Alpha(object target, DOGetter<Color> getter, DOSetter<Color> setter, float endAlpha, float duration)
		{
			TweenerCore<Color, Color, ColorOptions> t = Color(target, getter, setter, new Color(0, 0, 0, endAlpha), duration);
			t.plugOptions.alphaOnly = true;
			t.afterStartup = tw => {
				Color end = tw.startValue;
				end.a = endAlpha;
				tw.endValue = end;
			};
			return t;
		}
	}
}
