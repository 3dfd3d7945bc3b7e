/*
 * Shows the shuffle of a residential building's upgrade cost. While the cost is refreshing, a
 * wheel of collectible icons spins and then eases to a stop as the refresh end time approaches.
 * Initialize generates the cost and starts the shuffle if a refresh is under way; BeginShuffle
 * reveals one mystery slot per cost collectible and builds the wheel. The owner feeds Tick with
 * the remaining seconds, and CheckTime reads that value after each one-second turn to choose
 * between another turn and the final slowdown. AnimateCollectibles flies one icon per collectible
 * to its slot, at most once per wheel.
 */
using System;
using DG.Tweening;
using NanoUtils;
using UnityEngine;
using UnityEngine.UI;

public class ResidentialUpgradeShuffleComponent : BaseUIElement
{
	[Header("Layout or whatever")] [SerializeField]
	private Transform mysteryLayout;

	[SerializeField] [Header("The god damn wheel of shame")]
	private GameObject wheelHolder;

	[SerializeField] private Transform wheel;
	[SerializeField] private Transform wheelBackground;
	[SerializeField] private Transform pointer;
	[SerializeField] private Transform placeholderHolder;
	[SerializeField] private Transform costLayout;
	[SerializeField] private ShuffleTrailedIcon trailedIconPrefab;
	[SerializeField] private Transform thisTransformHelpsMeGetThisPositionBecauseChildsOfLayoutsGiveBadInfo;

	/// <summary>
	/// One full turn around z, used as the rotation target in both spin modes.
	/// </summary>
	private readonly Vector3 ROTATION_VECTOR = new Vector3(0, 0, 360);
	/// <summary>
	/// The number of seconds before the end at which the steady spin gives way to the easing stop.
	/// </summary>
	private readonly int SLOWDOWN_TIME = 3;

	private bool shuffleOngoing = false;
	private ResourceDictionary cost;
	private Sequence sequence;
	private ResidentialBuildingState state;
	/// <summary>
	/// Holds int.MaxValue until BeginShuffle computes the real value from the refresh end time.
	/// </summary>
	private int timeRemaining = int.MaxValue;
	private bool collectiblesStarted;

	public void Initialize(ResidentialBuildingState buildingState, UpgradeProfile selectedUpgrade)
	{
		state = buildingState;
		cost = selectedUpgrade.Cost.Generate(buildingState.GetGeneratedUpgradeCost(selectedUpgrade.ProfileId));
		RandomizeWheelBackground();

		if (buildingState.IsRefreshingUpgradeCost)
		{
			BeginShuffle();
		}
		else
		{
			wheelHolder.SetActive(false);
			wheelHolder.transform.localScale = Vector3.zero;
		}
	}

	private void RandomizeWheelBackground()
	{
		// The integer Random.Range excludes its maximum, so the angle is one of 0, 45, …, 270
		// degrees.
		wheelBackground.localEulerAngles = new Vector3(0, 0, 45 * UnityEngine.Random.Range(0, 7));
	}

	private void Refresh()
	{
		wheel.localEulerAngles = Vector3.zero;

		for (var i = 0; i < mysteryLayout.childCount; i++)
		{
			mysteryLayout.GetChild(i).gameObject.SetActive(false);
		}
	}

	public void BeginShuffle()
	{
		timeRemaining = (int) (state.GeneratedUpgradeCosts.LastRefreshEndTime - NanoTime.CurrentTime);
		Refresh();

		for (var i = 0; i < cost.Collectibles.Count; i++)
		{
			if (i < mysteryLayout.childCount)
			{
				mysteryLayout.GetChild(i).gameObject.SetActive(true);
			}
		}

		InitWheel();
	}

	public void Deinit()
	{
		shuffleOngoing = false;
		// SetId(wheelHolder) lets InitWheel kill this scale tween by the same id if a new shuffle
		// starts before it finishes.
		wheelHolder.transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InBack).OnComplete(() =>
		{
			wheelHolder.SetActive(false);
			DOTween.Kill(wheel);
		}).SetId(wheelHolder);

		wheel.localEulerAngles = Vector3.zero;
	}

	private void InitWheel()
	{
		wheelHolder.SetActive(true);
		// shuffleOngoing stays false until the pop-in tween completes, so Tick ignores time
		// updates while the wheel scales in.
		shuffleOngoing = false;
		collectiblesStarted = false;

		wheelHolder.transform.localScale = Vector3.zero;

		DOTween.Kill(wheelHolder);
		DOTween.Kill(wheel);

		// If the cost has no collectibles, the holder stays active at zero scale and no spin
		// starts.
		if (cost.NumberOfCollectibles() == 0) return;

		wheelHolder.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).OnComplete(() => { shuffleOngoing = true; })
			.SetId(wheelHolder);

		var collectible = GameProfile.Instance.GetProfile<CollectibleProfile>(cost.GetFirstCollectible());

		var collectionOfCollectibles = Utility.Cast<CollectibleProfile>(GameProfile.Instance.GetAllProfiles<CollectibleProfile>());
		var relevantCollectibles = collectionOfCollectibles.FindAll(cp =>
			cp.ProfileId != collectible.ProfileId && cp.Category == collectible.Category && cp.Requirements.IsFulfilled());

		for (var i = 0; i < placeholderHolder.childCount; i++)
		{
			// Slot 0 always shows the real first collectible. The other slots show random
			// collectibles of the same category whose requirements are met, or the real one when
			// none qualify.
			placeholderHolder.GetChild(i).GetComponent<Image>().sprite = IconUtility.Collectible(
				i == 0 || relevantCollectibles.Count == 0
					? collectible.ProfileId
					: Utility.Random<CollectibleProfile>(relevantCollectibles).ProfileId);
		}

		wheel.localEulerAngles = Vector3.zero;

		// With SLOWDOWN_TIME 3, four or more seconds left loops one-second linear turns; fewer
		// than four jumps to a partial angle and eases out.
		if (timeRemaining >= SLOWDOWN_TIME + 1)
		{
			sequence = DOTween.Sequence();
			sequence.Append(wheel.DORotate(ROTATION_VECTOR, 1f, RotateMode.FastBeyond360).SetEase(Ease.Linear));
			sequence.AppendCallback(CheckTime);
			sequence.SetId(wheel);
		}
		else
		{
			// The wheel is pre-rotated in proportion to the time left. For example, timeRemaining
			// 1 gives 360 − 360·(1/3) = 240 degrees, and the tween then runs 2 seconds to 360.
			wheel.localEulerAngles = ROTATION_VECTOR - ROTATION_VECTOR * ((float) timeRemaining / SLOWDOWN_TIME);
			wheel.DORotate(ROTATION_VECTOR, timeRemaining + 1, RotateMode.FastBeyond360).SetEase(Ease.OutBack).SetId(wheel);
		}
	}

	public void Tick(int _timeRemaining)
	{
		if (shuffleOngoing)
		{
			timeRemaining = _timeRemaining;
		}
	}

	private void CheckTime()
	{
		// timeRemaining is whatever Tick stored last. Below 3 seconds, the final eased turn lasts
		// timeRemaining + 1 seconds; otherwise the one-second sequence replays.
		if (timeRemaining < SLOWDOWN_TIME)
		{
			wheel.DORotate(ROTATION_VECTOR, timeRemaining + 1, RotateMode.FastBeyond360).SetEase(Ease.OutBack).SetId(wheel);
		}
		else
		{
			sequence.Restart(true);
		}
	}

	public void AnimateCollectibles(Action callback)
	{
		// The guard keeps repeat calls during one wheel from spawning duplicate icons; InitWheel
		// clears it.
		if (collectiblesStarted) return;
		collectiblesStarted = true;

		var delay = 0.2f;
		var i = 0;
		foreach (var resource in cost.Collectibles)
		{
			var shuffleTrailedIconInstance = Instantiate(trailedIconPrefab);
			shuffleTrailedIconInstance.transform.SetParent(MenuManager.Instance.SpecialLayer, false);

			var from = thisTransformHelpsMeGetThisPositionBecauseChildsOfLayoutsGiveBadInfo.position;
			// The i-th cost collectible flies to the i-th mystery slot, so the layout needs a
			// child for each collectible.
			var to = mysteryLayout.GetChild(i).GetComponent<ResourceLayoutCell>().Icon.transform.position;
			shuffleTrailedIconInstance.Init(GameResource.Collectible(GameProfile.Instance.GetProfile<CollectibleProfile>(resource.Key)), delay, from, to);
			i++;
			// Icons are staggered: the first starts at 0.2 s and each later one 0.1 s after the
			// previous. The same callback is handed to every icon.
			delay += 0.1f;
			shuffleTrailedIconInstance.BeginAnimation(callback);
		}

		SoundManager.Instance.PlaySoundEffect("mycity_quest_tap_new_quest_pin");
	}
}
