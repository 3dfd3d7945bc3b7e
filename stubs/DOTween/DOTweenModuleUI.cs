// Stand-in for DOTween's UI module (DOTweenModuleUI): CanvasGroup, Graphic (Image, RawImage, Text,
// Spine's SkeletonGraphic), Image and RectTransform shortcuts.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	/// <summary>
	/// Tweens CanvasGroup, Graphic, Image and RectTransform values through the tween factory;
	/// unlike DOTween, where snapping true rounds the tweened values to whole numbers,
	/// DOAnchorPosX, DOAnchorPosY and DOSizeDelta ignore their snapping argument here.
	/// </summary>
	public static class DOTweenModuleUI
	{
		public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
		{
			return TweenFactory.Float(target, () => target.alpha, x => target.alpha = x, endValue, duration);
		}

		public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
		{
			return TweenFactory.Color(target, () => target.color, x => target.color = x, endValue, duration);
		}

		public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration)
		{
			return TweenFactory.Alpha(target, () => target.color, x => target.color = x, endValue, duration);
		}

		public static TweenerCore<float, float, FloatOptions> DOFillAmount(this Image target, float endValue, float duration)
		{
			if (endValue > 1) endValue = 1;
			else if (endValue < 0) endValue = 0;
			return TweenFactory.Float(target, () => target.fillAmount, x => target.fillAmount = x, endValue, duration);
		}

		public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
		{
			return TweenFactory.Vector2Axis(target, () => target.anchoredPosition, x => target.anchoredPosition = x, AxisConstraint.X, endValue, duration);
		}

		public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
		{
			return TweenFactory.Vector2Axis(target, () => target.anchoredPosition, x => target.anchoredPosition = x, AxisConstraint.Y, endValue, duration);
		}

		public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
		{
			return TweenFactory.Make<Vector2, Vector2, VectorOptions>(target, () => target.sizeDelta, x => target.sizeDelta = x, endValue, duration, v => v,
				(tw, e) => TweenFactory.Lerp(tw.startValue, tw.endValue, e));
		}
	}
}
