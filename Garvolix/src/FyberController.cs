using System;
using UnityEngine;

/// <summary>
/// Rewarded videos from Fyber. The Fyber SDK is not part of this build, so no video is ever
/// ready: requests get no fill and a show ends at once (FyberVideoFinished) without a reward.
/// Rewards the server confirms (ProcessFyberCallback) are granted by their reward type.
/// </summary>
public class FyberController : IAdAvailabilityStatusProvider
{
	private static readonly NanoLog logger = NanoLog.CreateLogger("Fyber", new Color(0.9f, 0.4f, 0.1f));

	private static FyberController instance;

	public static FyberController Instance {
		get {
			if (instance == null) {
				instance = new FyberController();
			}
			return instance;
		}
	}

	#region Videos
	public bool IsRewardedVideoReady() {
		return false;
	}

	/// <summary>
	/// A received video would raise FyberVideoReceived; there is no fill here.
	/// </summary>
	public void RequestRewardedVideo() {
		logger.I("Rewarded video requested: no fill.");
	}

	public void RequestAndShowVideo(FyberRewardType rewardType) {
		RequestRewardedVideo();
		ShowVideo(rewardType);
	}

	/// <summary>
	/// With no video ready the show ends at once, so whoever waits for FyberVideoFinished goes on.
	/// </summary>
	public void ShowVideo(FyberRewardType rewardType) {
		logger.I("No rewarded video to show for {0}.", rewardType);
		EventManager.Instance.CallEvent(EventData.Create(GameEvent.FyberVideoFinished));
	}

	public bool IsAdReady(AdType adTypeMask) {
		return FlagsHelper.IsSet(adTypeMask, AdType.RewardedVideo) && IsRewardedVideoReady();
	}
	#endregion

	#region Rewards
	/// <summary>
	/// The server's confirmation of a watched video: pub0 names the reward type, pub1 carries the
	/// reward as JSON for the types that give resources, amount is the gems for GemsReward.
	/// </summary>
	public void ProcessFyberCallback(string transactionId, string pub0, string pub1, int amount) {
		FyberRewardType rewardType;
		if (!Enum.TryParse(pub0, out rewardType)) {
			logger.W("Unknown Fyber reward type {0} (transaction {1}).", pub0, transactionId);
			return;
		}

		switch (rewardType) {
		case FyberRewardType.GemsReward:
			StateManager.Instance.FyberGemsRewardConsume(transactionId, amount);
			break;
		case FyberRewardType.MarketRefresh:
			StateManager.Instance.SpeedupMarketRefresh(transactionId);
			break;
		case FyberRewardType.BillboardReward:
			StateManager.Instance.BillboardVideoRewardConsume(transactionId, DecodeReward(pub1));
			break;
		case FyberRewardType.ZeppelinReward:
			StateManager.Instance.ZeppelinVideoRewardConsume(transactionId, DecodeReward(pub1));
			break;
		case FyberRewardType.IapMenuReward:
			StateManager.Instance.IAPMenuVideoRewardConsume(transactionId, DecodeReward(pub1));
			break;
		default:
			logger.W("Fyber reward type {0} is not granted here (transaction {1}).", rewardType, transactionId);
			break;
		}
	}

	private static ResourceDictionary DecodeReward(string json) {
		ResourceDictionary reward = new ResourceDictionary();
		if (!string.IsNullOrEmpty(json)) {
			reward.Decode(new JSONDecoder(json));
		}
		return reward;
	}
	#endregion
}
