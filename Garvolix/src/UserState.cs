/*
 * Keeps per-player account data: session start and end times, completed purchases keyed by
 * transaction id, flow offers keyed by type, a time offset, install and rated versions, consent, a
 * daily in-app reward timestamp and app on-boarding ad counters. Callers update it through
 * GameStarted, GameEnded, PurchaseCompleted, StartFlowOffer and the reward and ad methods. It is
 * saved through Encode and read back through Decode, which rebuilds both dictionaries. A flow
 * offer has a full lifetime measured from its start time and shorter sessions measured from its
 * last session start.
 */
using System.Collections.Generic;
using NanoUtils;
using UnityEngine;

public class UserState : IMultiSerializable
{
	private long firstGameStartTime;
	private long lastGameStartTime;
	private long lastGameEndTime;
	private int numOfSessions;
	private Dictionary<FlowOfferType, FlowOfferState> flowOffers = new Dictionary<FlowOfferType, FlowOfferState>();
	private int timeOffset;
	private string installVersion;
	private bool isDefaultFriend;
	private long lastDailyInAppRewardCollectTime;
	private long lastAppOnBoardAdViewedTime;
	private long firstDailyAppOnBoardAdViewedTime;
	private int appOnBoardAdsViewedToday;
	private bool gdprConsentGiven;

	private Dictionary<string, Purchase> purchases = new Dictionary<string, Purchase>();
	public string LastRatedVersion = string.Empty;

	public UserState()
	{
	}

	public Dictionary<string, Purchase> Purchases
	{
		get { return purchases; }
	}

	public long FirstGameStartTime
	{
		get { return firstGameStartTime; }
	}

	public long LastGameStartTime
	{
		get { return lastGameStartTime; }
	}

	public long LastGameEndTime
	{
		get { return lastGameEndTime; }
	}

	public int NumOfSessions
	{
		get { return numOfSessions; }
	}

	public Dictionary<FlowOfferType, FlowOfferState> FlowOffers
	{
		get { return flowOffers; }
	}

	public int TimeOffset
	{
		get { return timeOffset; }
	}

	public string InstallVersion
	{
		get { return installVersion; }
	}

	public bool IsDefaultFriend
	{
		get { return isDefaultFriend; }
	}

	public long LastDailyInAppRewardCollectTime
	{
		get { return lastDailyInAppRewardCollectTime; }
	}

	public long LastAppOnBoardAdViewedTime
	{
		get { return lastAppOnBoardAdViewedTime; }
		set { lastAppOnBoardAdViewedTime = value; }
	}

	public long FirstDailyAppOnBoardAdViewedTime
	{
		get { return firstDailyAppOnBoardAdViewedTime; }
		set { firstDailyAppOnBoardAdViewedTime = value; }
	}

	public int AppOnBoardAdsViewedToday
	{
		get { return appOnBoardAdsViewedToday; }
		set { appOnBoardAdsViewedToday = value; }
	}

	public float LTV
	{
		get
		{
			// The sum of the prices of every recorded purchase, or 0 when there are none.
			float retVal = 0;
			foreach (var kvp in purchases)
			{
				retVal += kvp.Value.Price;
			}

			return retVal;
		}
	}

	/// <summary>
	/// return the number of days since the user installed the game
	/// </summary>
	public int DaysPlaying
	{
		// Whole elapsed days, rounded down: 36 hours after the first start gives 1.
		get { return (int)((NanoTime.CurrentTime - firstGameStartTime) / NanoTime.SECONDS_IN_A_DAY); }
	}
	
	/// <summary>
	/// determines if the user accepted our GDPR consent for collecting data
	/// </summary>
	public bool GdprConsentGiven
	{
		get { return gdprConsentGiven; }
		set { gdprConsentGiven = value; }
	}

	/// <summary>
	/// return the number of calendar days since the user installed the game
	/// </summary>
	public int DaysActive
	{
		get
		{ 
			// Counts calendar date changes rather than 24-hour spans: a first start at 23:00 with
			// the current time at 01:00 the next day gives 1 here, while DaysPlaying gives 0.
			var currentCalendarDay = NanoTime.ConvertSecondsToDateTime(NanoTime.CurrentTime).Date;
			var firstPlayCalendarDay = NanoTime.ConvertSecondsToDateTime(firstGameStartTime).Date;
			return (currentCalendarDay - firstPlayCalendarDay).Days; 
		}
	}

	public void Encode(IEncoder coder)
	{
		coder.Add("firstGameStartTime", firstGameStartTime);
		coder.Add("lastGameStartTime", lastGameStartTime);
		coder.Add("lastGameEndTime", lastGameEndTime);
		coder.Add("numOfSessions", numOfSessions);

		coder.Add("timeOffset", timeOffset);

		coder.Add("lastDailyInAppRewardCollectTime", lastDailyInAppRewardCollectTime);

		coder.Add("lastAppOnBoardAdViewedTime", lastAppOnBoardAdViewedTime);
		coder.Add("firstDailyAppOnBoardAdViewedTime", firstDailyAppOnBoardAdViewedTime);
		coder.Add("appOnBoardAdsViewedToday", appOnBoardAdsViewedToday);

		coder.Add("lastRatedVersion", LastRatedVersion);
		coder.Add("installVersion", installVersion);

		coder.Add("isDefaultFriend", isDefaultFriend);
		coder.Add("gdprConsentGiven", gdprConsentGiven);

		// Purchases and flow offers are written as keyed objects, and flow offer types use their
		// enum name as the key.
		IEncoder objEncoder = coder.CreateObject();
		foreach (var k in purchases)
			objEncoder.Add(k.Key, k.Value);
		coder.Add("purchases", objEncoder);

		IEncoder flowsEncoder = coder.CreateObject();
		foreach (var k in flowOffers)
		{
			flowsEncoder.Add(k.Key.ToString(), k.Value);
		}
		coder.Add("flowOffers", flowsEncoder);
	}

	public bool Decode(IDecoder coder)
	{
		coder.Get("firstGameStartTime", out firstGameStartTime, 0L);
		coder.Get("lastGameStartTime", out lastGameStartTime, 0L);
		coder.Get("lastGameEndTime", out lastGameEndTime, 0L);
		coder.Get("numOfSessions", out numOfSessions, 0);

		coder.Get("timeOffset", out timeOffset, 0);

		coder.Get("lastDailyInAppRewardCollectTime", out lastDailyInAppRewardCollectTime, 0L);

		coder.Get("lastAppOnBoardAdViewedTime", out lastAppOnBoardAdViewedTime, 0L);
		coder.Get("firstDailyAppOnBoardAdViewedTime", out firstDailyAppOnBoardAdViewedTime, 0L);
		coder.Get("appOnBoardAdsViewedToday", out appOnBoardAdsViewedToday, 0);

		coder.Get("lastRatedVersion", out LastRatedVersion, string.Empty);
		coder.Get("installVersion", out installVersion, string.Empty);
		coder.Get("isDefaultFriend", out isDefaultFriend, false);
		coder.Get("gdprConsentGiven", out gdprConsentGiven, false);

		// Both dictionaries are replaced rather than merged, and entries that decode to null are
		// skipped.
		purchases = new Dictionary<string, Purchase>();
		IDecoder decoder;
		coder.Get("purchases", out decoder);
		if (decoder != null)
		{
			for (int i = 0; i < decoder.Count; i++)
			{
				string key;
				if (decoder.GetKey(i, out key))
				{
					Purchase p = null;
					decoder.Get(key, ref p);
					if (p != null)
						purchases.Add(key, p);
				}
			}
		}

		flowOffers = new Dictionary<FlowOfferType, FlowOfferState>();
		IDecoder flowsDecoder;
		coder.Get("flowOffers", out flowsDecoder);
		if (flowsDecoder != null)
		{
			for (int i = 0; i < flowsDecoder.Count; i++)
			{
				string key;
				if (flowsDecoder.GetKey(i, out key))
				{
					FlowOfferState state = null;
					flowsDecoder.Get(key, ref state);
					if (state != null)
					{
						// The key text is turned back into the enum with ToEnum, given
						// FlowOfferType.Flow as its default.
						flowOffers.Add(key.ToEnum(FlowOfferType.Flow), state);
					}
				}
			}
		}

		return true;
	}

	public void GameStarted(long time)
	{
		// The first start time is set only once, while it is still 0; every call counts one
		// session.
		if (firstGameStartTime == 0)
		{
			firstGameStartTime = time;
		}

		lastGameStartTime = time;
		numOfSessions++;
	}

	public void GameEnded(long time)
	{
		lastGameEndTime = time;
	}

	public void PurchaseCompleted(string productId, string transactionId, long time, float price)
	{
		// A transaction id that is already recorded is ignored, so a repeated report is not
		// counted twice in LTV or TotalSpent.
		if (!purchases.ContainsKey(transactionId))
		{
			purchases[transactionId] = new Purchase(productId, time, price);
		}
	}

	public void StartFlowOffer(FlowOfferType type, int profileId, long time, List<int> rewardBuildings)
	{
		// Replaces any offer of the same type and opens its first session at the same time.
		flowOffers[type] = new FlowOfferState(profileId, time, rewardBuildings);
		flowOffers[type].StartSession(time);
	}

	public FlowOfferState GetFlowOffer(FlowOfferType type)
	{
		return flowOffers.ContainsKey(type) ? flowOffers[type] : null;
	}

	public bool IsFlowOfferActive(FlowOfferType type, long time)
	{
		var flowOffer = GetFlowOffer(type);
		return flowOffer != null && flowOffer.IsSessionActive(time);
	}

	public void AddTimeOffset(int seconds)
	{
		timeOffset += seconds;
	}

	#region get stats

	public float TotalSpent
	{
		get
		{
			float retVal = 0;
			foreach (var purchase in purchases.Values)
				retVal += purchase.Price;
			return retVal;
		}
	}

	#endregion

	#region Daily In App Reward

	public bool IsDailyInAppRewardActive(long time)
	{
		if (Parameters.Instance.IsDailyInAppRewardConditionFulfilled())
		{
			// Splits time into fixed windows of the configured number of hours, counted from time
			// 0. A reward is allowed once the current time falls in a later window than the last
			// collection. With 24-hour windows, a collection at 90000 falls in window 1 and a
			// current time of 180000 falls in window 2, so the reward is active.
			long secondsPeriodDuration = Parameters.Instance.DailyInAppRewardHours() * NanoTime.SECONDS_IN_AN_HOUR;
			long previousPeriodCovered = lastDailyInAppRewardCollectTime / secondsPeriodDuration;
			long currentPeriodCovered = (long)NanoTime.CurrentTime / secondsPeriodDuration;
			
			return currentPeriodCovered > previousPeriodCovered;
		}

		return false;
	}

	public void DailyInAppRewardCollected(long time)
	{
		lastDailyInAppRewardCollectTime = time;
	}

	#endregion

	#region App On-boarding

	public bool CanViewAppOnBoardAdsToday(long time)
	{
		// A 12-hour window starts at the first view. If no view is recorded or the window has
		// passed, the counter is cleared here, but only AppOnBoardAdWatched starts a new window.
		if (FirstDailyAppOnBoardAdViewedTime == 0 || time - FirstDailyAppOnBoardAdViewedTime > NanoTime.SECONDS_IN_AN_HOUR * 12)
		{
			AppOnBoardAdsViewedToday = 0;
		}

		return AppOnBoardAdsViewedToday < Parameters.Instance.AppOnBoardMaxAdViewsPerDay();
	}

	public void AppOnBoardAdWatched(long time)
	{
		// Opens a new 12-hour window at this view when none is running: after a first view at
		// 1000, a view at 44201 or later restarts the count.
		if (FirstDailyAppOnBoardAdViewedTime == 0 || time - FirstDailyAppOnBoardAdViewedTime > NanoTime.SECONDS_IN_AN_HOUR * 12)
		{
			AppOnBoardAdsViewedToday = 0;
			FirstDailyAppOnBoardAdViewedTime = time;
		}

		++AppOnBoardAdsViewedToday;

		LastAppOnBoardAdViewedTime = time;
	}
	#endregion
}

public class Purchase : IMultiSerializable
{
	private string productId;
	private long timestamp;
	private float price;

	public Purchase(string productId, long timestamp, float price)
	{
		this.productId = productId;
		this.timestamp = timestamp;
		this.price = price;
	}

	public Purchase()
	{
	}

	public string ProductId
	{
		get { return productId; }
	}

	public long Timestamp
	{
		get { return timestamp; }
	}

	public float Price
	{
		get { return price; }
	}

	public void Encode(IEncoder coder)
	{
		coder.Add("productId", productId);
		coder.Add("timestamp", timestamp);
		// The price is written as a double and read back into a float.
		coder.Add("price", (double)price);
	}

	public bool Decode(IDecoder coder)
	{
		coder.Get("productId", out productId, string.Empty);
		coder.Get("timestamp", out timestamp, 0L);
		coder.Get("price", out price, 0f);

		return true;
	}
}

/// <summary>
/// IsActive covers the whole offer, from startTime for the profile's full duration, or for any time
/// while a purchase is in progress. IsSessionActive covers only the current session, and only while
/// the offer is not bought.
/// </summary>
public class FlowOfferState : IMultiSerializable
{
	private long startTime;
	private long lastSessionStartTime;
	private int profileId;
	private FlowOfferStatus status;
	private List<int> rewardBuildings = new List<int>();

	public FlowOfferProfile Profile;

	public FlowOfferState()
	{
	}

	public FlowOfferState(int profileId, long startTime, List<int> rewardBuildings)
	{
		this.startTime = startTime;
		this.profileId = profileId;
		status = FlowOfferStatus.NotBought;

		// The profile is looked up from the id here and again in Decode, since only the id is
		// saved.
		Profile = GameProfile.Instance.GetProfile<FlowOfferProfile>(this.profileId);
		this.rewardBuildings = rewardBuildings;
	}

	public FlowOfferStatus Status
	{
		get { return status; }
		set { status = value; }
	}

	public void Encode(IEncoder coder)
	{
		coder.Add("profileId", profileId);
		coder.Add("startTime", startTime);
		coder.Add("lastSessionStartTime", lastSessionStartTime);
		coder.Add("status", (int)status);
		coder.Add("rewardBuildings", rewardBuildings);
	}

	public bool Decode(IDecoder coder)
	{
		coder.Get("profileId", out profileId, 0);
		coder.Get("startTime", out startTime, 0L);
		coder.Get("lastSessionStartTime", out lastSessionStartTime, 0L);

		Profile = GameProfile.Instance.GetProfile<FlowOfferProfile>(profileId);

		int temp;
		coder.Get("status", out temp, 0);
		// The status is stored as its int value.
		status = (FlowOfferStatus)temp;

		List<int> recordedBuildings;
		// Without saved reward buildings, the existing list is kept.
		if (coder.Get("rewardBuildings", out recordedBuildings))
			rewardBuildings = recordedBuildings;

		return true;
	}

	public List<int> RewardBuildings
	{
		get { return rewardBuildings; }
	}

	public void StartSession(long time)
	{
		lastSessionStartTime = time;
	}

	public bool IsSessionActive(long time)
	{
		return status == FlowOfferStatus.NotBought && time < GetSessionEndTime();
	}

	public long GetSessionEndTime()
	{
		return lastSessionStartTime + Profile.SessionDuration;
	}

	public bool IsActive(long time)
	{
		return status == FlowOfferStatus.PurchaseInProgress ||
		       (status == FlowOfferStatus.NotBought && time < GetEndTime());
	}

	public long GetEndTime()
	{
		return startTime + Profile.FullDuration;
	}

	public bool ReadyToStart(long time)
	{
		// Ready once the calendar date differs from the date of the last session start, however
		// few hours have passed.
		var currentCalendarDay = NanoTime.ConvertSecondsToDateTime(time).Date;
		var lastSeenCalendarDay = NanoTime.ConvertSecondsToDateTime(lastSessionStartTime).Date;
		var calendarDaysBetweenSessions = (currentCalendarDay - lastSeenCalendarDay).Days;
		return calendarDaysBetweenSessions > 0;
	}

	public void EndOffer()
	{
		// Setting status to Ended makes both IsActive and IsSessionActive false.
		status = FlowOfferStatus.Ended;
	}
}
