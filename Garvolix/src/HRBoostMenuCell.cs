/*
 * One row of the HR boost menu, showing a boost's duration, staff amount, gem cost and icon. It
 * has two modes: an offer with a buy button, or an active boost with a countdown that updates once
 * per second. Both Initialize overloads share InitializeBase, which records the profile that
 * OnBuyClicked passes to the purchase call.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HRBoostMenuCell : MonoBehaviour
{
	[SerializeField] private Text nameLabel;
	[SerializeField] private Text amountLabel;
	[SerializeField] private Text gemAmountLabel;
	[SerializeField] private Image boostImage;
	[SerializeField] private Button buyButton;
	[SerializeField] private Text expirationLabel;
	[SerializeField] private Text durationLabel;

	[SerializeField]
	private GameObject
		counterNode;

	[HideInInspector]
	public HRBoostProfile profile;

	private Action onBuy;

	private IEnumerator countingCoroutine;

	public HRBoostMenuCell Clone()
	{
		var clone = Instantiate(this);
		// Passing false parents the copy next to the template while keeping its local layout
		// values.
		clone.transform.SetParent(transform.parent, false);
		clone.gameObject.SetActive(true);
		return clone;
	}

	public void Initialize(HRBoostProfile profile, Action onBuy)
	{
		nameLabel.text = profile.Name;
		buyButton.gameObject.SetActive(true);

		counterNode.SetActive(false);
		this.onBuy = onBuy;
		InitializeBase(profile);
	}

	public void Initialize(HRBoostState state)
	{
		nameLabel.text = "ACTIVE";
		buyButton.gameObject.SetActive(false);

		counterNode.SetActive(true);
		InitializeBase(state.Profile);
		Count(state);
	}

	private void InitializeBase(HRBoostProfile profile)
	{
		durationLabel.text = NanoTime.TimeToVerboseString(profile.Duration, true);
		amountLabel.text = string.Format("+ {0} Staff", profile.Amount);
		gemAmountLabel.text = profile.Cost.Gems.ToString();
		boostImage.sprite = IconUtility.HRBoost(profile.ProfileId);
		this.profile = profile;
	}

	private void Count(HRBoostState state)
	{
		// Stopping any earlier countdown keeps two coroutines from writing the same label when a
		// cell is re-initialized.
		if (countingCoroutine != null)
		{
			StopCoroutine(countingCoroutine);
		}

		countingCoroutine = Tick(state);
		StartCoroutine(countingCoroutine);
	}

	private IEnumerator Tick(HRBoostState state)
	{
		// The loop ends once the end time has passed, and the label keeps its last value until the
		// cell is initialized again. Real-time waits keep ticking even when the time scale is
		// zero.
		while (state.EndTime > NanoTime.CurrentTime)
		{
			var remaining = (int) (state.EndTime - NanoTime.CurrentTime);
			expirationLabel.text = NanoTime.TimeToShortenedVerboseString(remaining, true);

			yield return new WaitForSecondsRealtime(1);
		}
	}

	private void OnDestroy()
	{
		if (countingCoroutine != null)
		{
			StopCoroutine(countingCoroutine);
		}
	}

	public void OnBuyClicked()
	{
		StateManager.Instance.BuyHrBoost(profile);
		// The null-conditional call is needed because the active-state overload never assigns
		// onBuy. When set, it runs after the purchase request so the owner can refresh this cell.
		onBuy?.Invoke();
	}
}
