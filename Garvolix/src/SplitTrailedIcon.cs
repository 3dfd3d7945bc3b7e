using DG.Tweening;
using UnityEngine;

/// <summary>
/// The trailed icon of population and tourists: it bursts out to a random point near its start
/// before it flies to the HUD, so several of them spread like a crowd.
/// </summary>
public class SplitTrailedIcon : TrailedIcon {
	public static new string Path = "Prefabs/SplitTrailedIcon";

	private const float SpreadRadius = 60f;
	private const float SpreadDuration = 0.25f;

	public override void BeginAnimation() {
		float angle = Random.Range(0f, 2f * Mathf.PI);
		float radius = Random.Range(0f, SpreadRadius);
		Vector3 burstPosition = startPosition + new Vector3(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius, 0);

		DOTween.Sequence()
			.AppendInterval(delay)
			.Append(transform.DOScale(Vector3.one, PopDuration).SetEase(Ease.OutBack))
			.Join(transform.DOLocalMove(burstPosition, SpreadDuration).SetEase(Ease.OutCubic))
			.Append(transform.DOLocalMove(endPosition, FlightDuration).SetEase(Ease.InCubic))
			.AppendCallback(Arrive);
	}
}
