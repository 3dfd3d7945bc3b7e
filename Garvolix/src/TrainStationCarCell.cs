/*
 * One train car in the station menu. It switches between child views (waiting, uncollected reward,
 * packed or collected, locked) according to its TrainStep and the train's state. While a step is
 * in progress, the car shows owned versus required collectibles: the count turns white and the
 * instant-pack button hides once enough are owned, and it stays orange otherwise. Pressing the car
 * while still short, with FindCollectible unlocked, opens a resource tooltip that the next press
 * or release closes.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

public class TrainStationCarCell : BaseUIElement, IPointerDownHandler, IPointerUpHandler
{
	[SerializeField] private GameObject waiting;
	[SerializeField] private GameObject packed;
	[SerializeField] private GameObject uncollected;
	[SerializeField] private GameObject locked;
	[SerializeField] private GameObject shuffling;
	[SerializeField] private GameObject collected;

	[SerializeField] private Image collectible;
	[SerializeField] private Image collectibleAlso;
	[SerializeField] private Text amount;
	[SerializeField] private Text rewardAmount;
	
	[SerializeField] private Text skipCost;
	[SerializeField] private Text carUnlockLevel;
	[SerializeField] private GameObject instantPackButton;

	[SerializeField] private Text shuffleSkipCost;

	[SerializeField] private Color white;
	[SerializeField] private Color orange;

	public TrainStep Step;
	private ResourceInfoTooltip tooltip;

	/// <summary>
	/// Every view setup reassigns this flag. Only an in-progress step still short of its
	/// requirement leaves it true.
	/// </summary>
	private bool ShouldActivate = true;

	public Vector2 RewardPosition
	{
		// Viewport coordinates (0 to 1) of the reward icon, taken through the UI camera.
		get { return GameController.Instance.UICamera.WorldToViewportPoint(collectibleAlso.transform.position); }
	}

	public void Init(TrainState state, TrainStep step)
	{
		gameObject.SetActive(true);
		Step = step;
		if (step.IsInProgress)
		{
			waiting.SetActive(true);
			uncollected.SetActive(false);
			collected.SetActive(false);
			packed.SetActive(false);
			locked.SetActive(false);
			shuffling.SetActive(false);
			var CollectibleAmount = GameState.Instance.CityState.GetCollectibleAmount(Step.Collectible);
			ShouldActivate = CollectibleAmount < Step.Requirement;
			// The image's Button is enabled only once the requirement is met, the inverse of
			// ShouldActivate. For example, 3 owned against a requirement of 5 gives an orange
			// "3/5", a visible instant-pack button, and a tooltip on press.
			collectible.GetComponent<Button>().enabled = CollectibleAmount >= Step.Requirement;
			amount.text = CollectibleAmount + "/" + step.Requirement;
			amount.color = CollectibleAmount >= step.Requirement ? white : orange;
			instantPackButton.SetActive(CollectibleAmount < step.Requirement);
			collectible.sprite = IconUtility.Collectible(step.Request.GetFirstCollectible());
			skipCost.text = NanoText.ToThousandsString(step.SkipCost);
		}
		else if (step.IsPacked && state.IsReadyToLeave)
		{
			uncollected.SetActive(true);
			collected.SetActive(false);
			waiting.SetActive(false);
			packed.SetActive(false);
			locked.SetActive(false);
			shuffling.SetActive(false);
			ShouldActivate = false;
			if (step.Reward != null)
			{
				collectibleAlso.sprite = IconUtility.Collectible(step.Reward.GetFirstCollectible());
				var amount = 0;
				// TryGetValue leaves amount at 0 when the first collectible has no entry, so the
				// label then reads 0.
				step.Reward.Collectibles.TryGetValue(step.Reward.GetFirstCollectible(), out amount);
				rewardAmount.text = NanoText.ToThousandsString(amount);
			}
		}
		else
		{
			InitReady();
		}
	}

	public void InitReady()
	{
		uncollected.SetActive(false);
		// Packed and collected are mutually exclusive: a step with a reward shows packed, and a
		// step without one shows collected.
		collected.SetActive(Step.Reward == null);
		waiting.SetActive(false);
		packed.SetActive(Step.Reward != null);
		locked.SetActive(false);
		shuffling.SetActive(false);
		ShouldActivate = false;
	}

	public void InitLocked(int slotNumber, TrainProfile profile, bool disable = true)
	{
		// With disable set, the whole cell is hidden. Otherwise it stays visible and shows the
		// locked view.
		if (disable)
		{
			gameObject.SetActive(false);
		}

		collected.SetActive(false);
		uncollected.SetActive(false);
		waiting.SetActive(false);
		packed.SetActive(false);
		locked.SetActive(true);
		ShouldActivate = false;
	}

	public void UpdateCell(TrainState state)
	{
		// Only the counts of an in-progress step are refreshed; the icon sprite and other views
		// keep what Init set.
		if (Step != null && Step.IsInProgress)
		{
			var CollectibleAmount = GameState.Instance.CityState.GetCollectibleAmount(Step.Collectible);
			ShouldActivate = CollectibleAmount < Step.Requirement;
			collectible.GetComponent<Button>().enabled = CollectibleAmount >= Step.Requirement;
			amount.text = CollectibleAmount + "/" + Step.Requirement;
			amount.color = CollectibleAmount >= Step.Requirement ? white : orange;
			instantPackButton.SetActive(CollectibleAmount < Step.Requirement);
			skipCost.text = NanoText.ToThousandsString(Step.SkipCost);
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		// Closing any open tooltip first keeps at most one tooltip per cell.
		RemoveTooltip();
		if (ShouldActivate && GameState.Instance.PlayerState.IsUnlocked(Feature.FindCollectible))
		{
			Activate();
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		RemoveTooltip();
	}

	private void RemoveTooltip()
	{
		if (tooltip != null)
		{
			tooltip.Close();
			tooltip = null;
		}
	}

	public void Activate()
	{
		tooltip = ResourceInfoTooltip.Create(collectible.transform as RectTransform, Step.Collectible);
	}
}
