// Stand-in for DOTween's ShortcutExtensions (DG.Tweening): the Transform, Material and Component
// shortcuts the game calls (DOScale, DOMove, DORotate, DOPunchScale, DOShakePosition, DOPath,
// DOKill...).
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		#region Transform

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return TweenFactory.Vector(target, () => target.localScale, x => target.localScale = x, endValue, duration);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
		{
			return TweenFactory.Vector(target, () => target.localScale, x => target.localScale = x, new Vector3(endValue, endValue, endValue), duration);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleX(this Transform target, float endValue, float duration)
		{
			return TweenFactory.Axis(target, () => target.localScale, x => target.localScale = x, AxisConstraint.X, endValue, duration);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleY(this Transform target, float endValue, float duration)
		{
			return TweenFactory.Axis(target, () => target.localScale, x => target.localScale = x, AxisConstraint.Y, endValue, duration);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			// The snapping argument is ignored in this stub; DOTween rounds the tweened values to
			// whole numbers when it is true.
			return TweenFactory.Vector(target, () => target.position, x => target.position = x, endValue, duration);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return TweenFactory.Vector(target, () => target.localPosition, x => target.localPosition = x, endValue, duration);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return TweenFactory.Axis(target, () => target.localPosition, x => target.localPosition = x, AxisConstraint.X, endValue, duration);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return TweenFactory.Axis(target, () => target.localPosition, x => target.localPosition = x, AxisConstraint.Y, endValue, duration);
		}

		/// <summary>Rotates to the euler angles <paramref name="endValue"/>; Fast takes the shortest way, FastBeyond360 turns the full difference.</summary>
		public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			TweenerCore<Quaternion, Vector3, QuaternionOptions> t = TweenFactory.Make<Quaternion, Vector3, QuaternionOptions>(target, () => target.rotation, x => target.rotation = x, endValue, duration,
				q => q.eulerAngles,
				(tw, e) => {
					if (e == 1f) return Quaternion.Euler(tw.endValue);
					Vector3 diff = tw.endValue - tw.startValue;
					// Any mode other than Fast turns the full difference in this stub,
					// WorldAxisAdd and LocalAxisAdd included; DOTween treats those two as a
					// rotation added to the current one.
					if (tw.plugOptions.rotateMode == RotateMode.Fast) diff = new Vector3(Shortest(diff.x), Shortest(diff.y), Shortest(diff.z));
					return Quaternion.Euler(tw.startValue + diff * e);
				});
			t.plugOptions.rotateMode = mode;
			return t;
		}

		static float Shortest(float angle)
		{
			angle %= 360f;
			if (angle > 180f) angle -= 360f;
			else if (angle < -180f) angle += 360f;
			return angle;
		}

		public static TweenerCore<Quaternion, Quaternion, NoOptions> DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
		{
			return TweenFactory.Make<Quaternion, Quaternion, NoOptions>(target, () => target.rotation, x => target.rotation = x, endValue, duration, q => q,
				(tw, e) => e == 1f ? tw.endValue : Quaternion.SlerpUnclamped(tw.startValue, tw.endValue, e));
		}

		/// <summary>Moves by <paramref name="byValue"/>, adding to the local position each step so other tweens on it can blend.</summary>
		public static Tweener DOBlendableLocalMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false)
		{
			Vector3 to = Vector3.zero;
			return TweenFactory.Vector(target, () => to, x => {
				Vector3 diff = x - to;
				to = x;
				target.localPosition += diff;
			}, byValue, duration);
		}

		/// <summary>Punches the scale towards <paramref name="punch"/> and back, swinging <paramref name="vibrato"/> times; <paramref name="elasticity"/> (0..1) is how far it swings back past the start.</summary>
		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
		{
			int swings = Math.Max(1, vibrato);
			TweenerCore<Vector3, Vector3, VectorOptions> t = TweenFactory.Make<Vector3, Vector3, VectorOptions>(target, () => target.localScale, x => target.localScale = x, Vector3.zero, duration,
				v => v,
				(tw, e) => {
					if (e == 1f) return tw.startValue;
					float f = (float)Math.Sin(e * Math.PI * 2 * swings) * (1f - e);
					if (f < 0) f *= elasticity;
					return tw.startValue + punch * f;
				});
			t.easeType = Ease.Linear;
			return t;
		}

		/// <summary>Shakes the position around its start, <paramref name="vibrato"/> moves of up to <paramref name="strength"/>, back on the start at the end.</summary>
		public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
		{
			int moves = Math.Max(1, vibrato);
			// The randomness and snapping arguments are ignored in this stub; in DOTween,
			// randomness sets how far the direction of each shake may vary.
			System.Random random = new System.Random();
			List<Vector3> offsets = new List<Vector3>();
			for (int i = 0; i < moves; i++) {
				double angle = random.NextDouble() * Math.PI * 2;
				offsets.Add(new Vector3((float)Math.Cos(angle), (float)Math.Sin(angle), 0) * strength);
			}
			TweenerCore<Vector3, Vector3, VectorOptions> t = TweenFactory.Make<Vector3, Vector3, VectorOptions>(target, () => target.position, x => target.position = x, Vector3.zero, duration,
				v => v,
				(tw, e) => {
					if (e == 1f) return tw.startValue;
					float fade = fadeOut ? 1f - e : 1f;
					return tw.startValue + offsets[Math.Min(moves - 1, (int)(e * moves))] * fade;
				});
			t.easeType = Ease.Linear;
			return t;
		}

		public static TweenerCore<Vector3, Path, PathOptions> DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
		{
			// This stub ignores resolution and gizmoColor, and Path always moves in straight
			// lines, so a CatmullRom pathType gives no curve, unlike DOTween.
			return PathTween(target, false, path, duration, pathType, pathMode);
		}

		public static TweenerCore<Vector3, Path, PathOptions> DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
		{
			return PathTween(target, true, path, duration, pathType, pathMode);
		}

		/// <summary>A path from the current position through the waypoints (and back to the start if closed).</summary>
		static TweenerCore<Vector3, Path, PathOptions> PathTween(Transform target, bool local, Vector3[] path, float duration, PathType pathType, PathMode pathMode)
		{
			TweenerCore<Vector3, Path, PathOptions> t = null;
			DOGetter<Vector3> getter = () => local ? target.localPosition : target.position;
			t = TweenFactory.Make<Vector3, Path, PathOptions>(target, getter, x => {
				if (local) target.localPosition = x;
				else target.position = x;
			}, new Path(pathType, path), duration,
				start => {
					List<Vector3> wps = new List<Vector3>();
					wps.Add(start);
					wps.AddRange(path);
					if (t.plugOptions.isClosedPath) wps.Add(start);
					return new Path(pathType, wps.ToArray());
				},
				(tw, e) => {
					Vector3 point = tw.startValue.GetPoint(e);
					if (tw.plugOptions.hasLookAt) LookAlong(target, local, tw, point, e);
					return point;
				});
			t.plugOptions.mode = pathMode;
			t.plugOptions.isLocal = local;
			t.length = tw => tw.startValue.length;
			return t;
		}

		/// <summary>Turns the target towards the point <c>lookAhead</c> further along the path.</summary>
		static void LookAlong(Transform target, bool local, TweenerCore<Vector3, Path, PathOptions> t, Vector3 point, float e)
		{
			PathOptions o = t.plugOptions;
			Vector3 ahead = t.startValue.GetPoint(Math.Min(1f, e + o.lookAhead));
			Vector3 dir = ahead - point;
			if ((o.lockRotationAxis & AxisConstraint.X) != 0) dir.y = 0;
			if ((o.lockRotationAxis & AxisConstraint.Y) != 0) dir.x = 0;
			if (dir.sqrMagnitude < 1e-10f) return;
			Quaternion rotation = Quaternion.LookRotation(dir, o.up) * Quaternion.Inverse(Quaternion.LookRotation(o.forward, o.up));
			if (local) target.localRotation = rotation;
			else target.rotation = rotation;
		}

		#endregion

		#region Material

		public static TweenerCore<Color, Color, ColorOptions> DOColor(this Material target, Color endValue, float duration)
		{
			return TweenFactory.Color(target, () => target.color, x => target.color = x, endValue, duration);
		}

		#endregion

		#region Component

		/// <summary>Kills every tween whose target or id is <paramref name="target"/>.</summary>
		public static int DOKill(this Component target, bool complete = false)
		{
			return DOTween.Kill(target, complete);
		}

		#endregion
	}
}
