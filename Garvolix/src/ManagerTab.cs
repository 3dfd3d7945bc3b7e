/*
 * Shows a business building's manager card: name, description, an idle avatar, and the manager's
 * buff with its boost, full duration and renewal cost. Init must run first because it stores the
 * buff that every other method reads. While the buff is running, Tick repeats every 0.1 s to
 * update the countdown. When the buff ends, StopTick cancels the repeat and rebuilds the panel so
 * the renew button and full duration replace the countdown. Renewing is handed to
 * BusinessBuffManager, and RefreshBuff rebuilds the panel afterwards.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ManagerTab : MonoBehaviour {

    [Header("General info fields")]
    [SerializeField] private Text titleLabel;
    [SerializeField] private SpineAvatar avatar;
    [SerializeField] private Text descriptionLabel;

    [Header("Buff fields")]
    [SerializeField] private Text buffName;
    [SerializeField] private Image buffIcon;
    [SerializeField] private Text buffBoostLabel;
    [SerializeField] private Text durationLabel;
    [SerializeField] private Text remainingDurationLabel;

    [Header("Contract renewal fields")]
    [SerializeField] private Button renewButton;
	[SerializeField] private Text renewalCost;

	/// <summary>
	/// Set only by Init; SetupPerk, Tick and OnRenewClicked assume it is non-null.
	/// </summary>
	private BusinessBuff buff;

    public void Init(BusinessBuildingState building) {
        var manager = GameProfile.Instance.GetProfile<ManagerProfile>(building.Profile.ManagerId);
        buff = building.ManagerBusinessBuff;

        titleLabel.text = manager.Name;
        descriptionLabel.text = manager.Description;

        avatar.LoadManager(manager);
        avatar.AnimationIdle(true);

        SetupPerk();
    }

	public void RefreshBuff() {
		StopTick();
		SetupPerk();
	}

    private void SetupPerk() {
        buffName.text = buff.Profile.Name;
        buffIcon.sprite = IconUtility.BusinessBuff(buff.Profile.ProfileId);
        buffBoostLabel.text = buff.Profile.DisplayedBoost;

        // An ended buff shows the renew button and full duration; a running one shows only the
        // countdown.
        renewButton.gameObject.SetActive(buff.IsEnded);
        durationLabel.gameObject.SetActive(buff.IsEnded);
        remainingDurationLabel.gameObject.SetActive(!buff.IsEnded);

        durationLabel.text = NanoTime.TimeToShortenedVerboseString(buff.Profile.Duration);
        // Remaining time is clamped at zero, e.g. EndTime 100 at CurrentTime 130 gives -30, shown
        // as 0.
        remainingDurationLabel.text = NanoTime.TimeToString((int)Math.Max(0d, buff.EndTime - NanoTime.CurrentTime));
        renewalCost.text = buff.Profile.Cost.Cash.ToString();

        if (!buff.IsEnded) {
            StartTick();
        }
    }

	private void StartTick() {
		// Invoked by method name with no delay, so the first tick runs at once and then every 0.1
		// s.
		InvokeRepeating("Tick", 0f, 0.1f);
    }

	private void StopTick() {
		CancelInvoke("Tick");
        // Rebuilding after cancelling re-evaluates IsEnded, so a buff that is still running starts
        // ticking again.
        SetupPerk();
    }

    private void Tick() {
        remainingDurationLabel.text = NanoTime.TimeToString((int)Math.Max(0d, buff.EndTime - NanoTime.CurrentTime));
        if (buff.IsEnded) {
            StopTick();
        }
    }
		
    public void SetManagerVisibility(bool isVisible) {
        avatar.gameObject.SetActive(isVisible);
    }

    public void OnRenewClicked() {
        BusinessBuffManager.Instance.RenewBuff(buff);
    }
}
