/*
 * In-game toast built from a prefab under the main UI canvas. Create instantiates it hidden and
 * registers it in a static list, and ShowToast runs a fade-and-scale sequence. When the sequence
 * finishes, the toast removes itself from the list and is destroyed.
 */
using System.Collections.Generic;

using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

#region ToastPopup
	public class ToastPopup : MonoBehaviour
	{
		#region Constants
		/// <summary>
		/// These are fractions of the toast's total duration, not seconds.
		/// </summary>
		private const float FADE_IN_DURATION = 0.2f;
		private const float FADE_OUT_DURATION = 0.2f;
		private const string PREFAB_PATH = "Prefabs/ToastPopup";
		#endregion
		#region Private / Serialized Members
		[SerializeField] Text Label;
		ToastDuration Duration;

		static List<ToastPopup> activeToasts = new List<ToastPopup>();
		static GameObject toastPrefab;
		#endregion
		#region Creation / Hiding Logic
		#region Creates a toast on runtime
		public static ToastPopup Create(string label, ToastDuration duration)
		{
			LazyLoadToastPrefab();
			LazyLoadToastList();

			var obj = GameObject.Instantiate(toastPrefab);
			obj.transform.SetParent(MenuManager.Instance.MainUICanvas.transform, false);
			// Kept inactive until ShowToast, yet it is added to the list just below, so
			// IsToastShown reports it before it appears.
			obj.SetActive(false);
			var toast = obj.GetComponent<ToastPopup>();
			toast.Init(label, duration);
			activeToasts.Add(toast);

			return toast;
		}
		#endregion
		#region Hides a toast
		private static void HideToast(ToastPopup toastPopup)
		{
			LazyLoadToastList();
			activeToasts.Remove(toastPopup);
			GameObject.Destroy(toastPopup.gameObject);
		}
		#endregion
		#region Checks if any toast is showing
		public static bool IsToastShown(string filterMessage = null) 
		{
			LazyLoadToastList();
			// A null filter matches any toast; otherwise the label text must match exactly.
			return activeToasts.Exists(tp => filterMessage == null || tp.Label.text == filterMessage);
		}
		#endregion
		#region checks if the toast is instanciated in any class
		private static void LazyLoadToastList()
		{
			if (activeToasts == null)
			{
				activeToasts = new List<ToastPopup>();
			}
		}

		private static void LazyLoadToastPrefab()
		{
			if (toastPrefab == null)
			{
				// Loaded once from a Resources folder and reused for every toast.
				toastPrefab = Resources.Load<GameObject>(PREFAB_PATH);
			}
		}
		#endregion
		#endregion
		#region Toast Logic
		#region Sets up the toast
		private void Init(string label, ToastDuration duration)
		{
			this.Label.text = label;
			this.Duration = duration;
		}
		#endregion
		#region Shows the toast
		public void ShowToast()
		{
			gameObject.SetActive(true);
			// The prefab needs a CanvasGroup for the fade and a RectTransform for the scale.
			var cg = GetComponent<CanvasGroup>();
			var rect = GetComponent<RectTransform>();

			var fadeInDuration = (float)NanoToaster.DurationInSeconds(Duration) * FADE_IN_DURATION;
			var fadeOutDuration = (float)NanoToaster.DurationInSeconds(Duration) * FADE_OUT_DURATION;
			// For a Long toast of 3.5 seconds this gives 0.7 in, 2.1 held and 0.7 out; a Short one
			// gives 0.4, 1.2 and 0.4.
			var waitDuration = (float)NanoToaster.DurationInSeconds(Duration) * (1-(FADE_IN_DURATION+FADE_OUT_DURATION));

			var seq = DG.Tweening.DOTween.Sequence()
				.OnStart(() =>
					{
						cg.alpha = 0;
						rect.localScale = Vector3.zero;
					})
				.Append(
					cg.DOFade(1f, fadeInDuration)
				)
				.Join(
					rect.DOScale(1f, fadeInDuration)
						.SetEase(DG.Tweening.Ease.OutBack)
				)
				.AppendInterval(waitDuration)
				.Append(
					cg.DOFade(0f, fadeOutDuration)
				)
				.Join(
					rect.DOScale(0f, fadeOutDuration)
						.SetEase(DG.Tweening.Ease.InBack)
				)
				.OnComplete( 
					() => 
						HideToast(this)
				);
		}
		#endregion
		#endregion
	}
#endregion
