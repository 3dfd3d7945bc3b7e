/*
 * Applies rewards and costs to the live game state and answers what the player holds. Give and
 * Take change player currencies and city collectibles, then raise events so listeners can react.
 * CanGive and CanTake check storage and affordability before a caller commits, and TakeIfPossible
 * combines the check with the take. The private properties read through the GameState views and
 * write through the mutable player and city state, cast once in the constructor. Further helpers
 * price resources in gems or cash and compute tax that scales with elapsed time.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

public class TransactionManager
{
	/// <summary>
	/// Resolved on every access through GameController, so it follows whichever StateManager is
	/// held there at the time.
	/// </summary>
	public static TransactionManager Instance { get { return GameController.Instance.StateManager.TransactionManager; } }

	private readonly StateManager stateManager;
	private readonly GameState gameState;
	private readonly MutableCityState cityState;
	private readonly MutablePlayerState playerState;

	public TransactionManager(StateManager sm)
	{
		stateManager = sm;
		gameState = sm.GameState;
		// If the state objects are not the mutable types, these casts throw InvalidCastException
		// during construction.
		cityState = (MutableCityState)gameState.CityState;
		playerState = (MutablePlayerState)gameState.PlayerState;
	}
	
	int Cash { get { return gameState.PlayerState.Cash; } set { playerState.Cash = value; } }
	int Gems { get { return gameState.PlayerState.Gems; } set { playerState.Gems = value; } }
	int Gold { get { return gameState.PlayerState.Gold; } set { playerState.Gold = value; } }
	int Stars { get { return gameState.PlayerState.Stars; } set { playerState.Stars = value; } }
	int Experience { get { return gameState.PlayerState.Experience; } set { playerState.Experience = value; } }
	int Residents { get { return cityState.Residents; } }
	/// <summary>
	/// Tourists is the limited count, which Give also reports in the HaveTourists event.
	/// </summary>
	int Tourists { get { return cityState.LimitedTourists; } }
	Dictionary<int, int> Collectibles { get { return cityState.Collectibles; } }

	/// <summary>
	/// Checks only the city storage limit, through the shared GameState.Instance rather than this
	/// manager's own state reference.
	/// </summary>
	public bool CanGive(ResourceDictionary reward)
	{
		return !GameState.Instance.CityState.IsOverStorageLimitIfAdded(reward);
	}

	/// <summary>
	/// Only positive scalar amounts are added, so a negative entry never subtracts. Collectible
	/// amounts are applied as given, with one event raised per collectible.
	/// </summary>
	public void Give(ResourceDictionary reward)
	{
		// Resources
		if (reward.Cash > 0)
			Cash += reward.Cash;
		if (reward.Gems > 0)
			Gems += reward.Gems;
		if (reward.Gold > 0)
		{
			Gold += reward.Gold;
			// Gold earned is also tallied in the player stats.
			playerState.Stats.Add("goldEarned", reward.Gold);
		}
		if (reward.Stars > 0)
		{
			Stars += reward.Stars;
			// Called after Stars is raised, so the check sees the new total.
			StarsTutorial();
		}
		if (reward.Experience > 0)
			Experience += reward.Experience;
		if (reward.Tourists > 0)
		{
			cityState.AddTourists(reward.Tourists);
			EventManager.Instance.CallEvent(EventData.Create(GameEvent.TouristsChanged, stateManager)
				.Add("amount", reward.Tourists));

			EventManager.Instance.CallEvent(EventData.Create(GameEvent.HaveTourists, stateManager)
				.Add("amount", Tourists));
		}
		// Collectibles
		foreach (var collectible in reward.Collectibles)
		{
			cityState.ChangeCollectibleAmountFor(collectible.Key, collectible.Value);
			EventManager.Instance.CallEvent(EventData.Create(GameEvent.CollectiblesChanged, stateManager)
				.Add("profileId", collectible.Key)
				.Add("amount", collectible.Value));
		}
		// Buildings
		foreach (var bId in reward.Buildings)
		{
            BuildingProfile profile = GameProfile.Instance.GetProfile<BuildingProfile>(bId);
			// Buildings with no profile, or that the level state refuses at the current player
			// level, are skipped without any event.
			if (profile != null && gameState.LevelState.CanAddLevelObjectToState(bId, gameState.PlayerState.Level))
			{
				var state = BuildingState.Create(profile);
				gameState.LevelState.AddLevelObjectToStorage(state);
			}
		}
		// A single summary event is raised after all changes are applied.
		EventManager.Instance.CallEvent(EventData.Create(GameEvent.PlayerResourcesChanged, stateManager));
	}

	private void StarsTutorial()
	{
		// Triggers the stars tutorial once the player's stars reach the lowest star price among
		// buildings. A cost of 0 maps to int.MaxValue so that free buildings do not pull the
		// minimum down; for example, star costs 0, 3 and 8 give a threshold of 3.
		if (Stars >= GameProfile.Instance.GetAllProfiles<BuildingProfile>()
			.Cast<BuildingProfile>()
			.Min(building => building.Cost.Info.Stars == 0 ? int.MaxValue : building.Cost.Info.Stars))
			EventManager.Instance.CallEvent(EventData.Create(GameEvent.TriggerFeatureTutorial, stateManager)
				.Add("name", "Feature_Stars"));
	}
	
	/// <summary>
	/// Take does not check balances, so callers go through CanTake or TakeIfPossible. Only positive
	/// scalar amounts are subtracted, and tourists in the cost are not taken.
	/// </summary>
	public void Take(ResourceDictionary cost)
	{
		// Resources
		if (cost.Cash > 0)
		{
			Cash -= cost.Cash;
			SoundManager.Instance.PlaySoundEffect("mycity_inapp_open_coin_menu");
		}
		if (cost.Gems > 0)
		{
			Gems -= cost.Gems;
			SoundManager.Instance.PlaySoundEffect("mycity_inapp_open_diamond_menu");
		}
		if (cost.Gold > 0)
			Gold -= cost.Gold;
		if (cost.Stars > 0)
			Stars -= cost.Stars;
		if (cost.Experience > 0)
			Experience -= cost.Experience;
		
		// Collectibles
		foreach (var collectible in cost.Collectibles)
		{
			// Collectibles are subtracted by passing the negated amount, and the event carries the
			// negative change.
			cityState.ChangeCollectibleAmountFor(collectible.Key, -collectible.Value);
			EventManager.Instance.CallEvent(EventData.Create(GameEvent.CollectiblesChanged, stateManager)
				.Add("profileId", collectible.Key)
				.Add("amount", -collectible.Value));
		}
		EventManager.Instance.CallEvent(EventData.Create(GameEvent.PlayerResourcesChanged, stateManager));
	}

	/// <summary>
	/// Tourists in the cost are not checked, matching Take, which does not spend them.
	/// </summary>
	public bool CanTake(ResourceDictionary cost)
	{
		if (cost.Cash > Cash)
			return false;
		if (cost.Gems > Gems)
			return false;
		if (cost.Gold > Gold)
			return false;
		if (cost.Stars > Stars)
			return false;
		if (cost.Experience > Experience)
			return false;
		foreach (KeyValuePair<int,int> c in cost.Collectibles)
		{
			if (gameState.CityState.GetCollectibleAmount(c.Key) < c.Value)
				return false;
		}
		return true;
	}

	public ResourceDictionary CreatePlayerResourceDictionary()
	{
		// This snapshot uses the limited tourist count.
		return ResourceDictionary.Create(Cash, Gems, Gold, Stars, Tourists, Experience, Collectibles);
	}

	public void TakeIfPossible(ResourceDictionary cost, Action onSuccess = null, Action onFailure = null)
	{
		if (CanTake(cost))
		{
			Take(cost);
			if (onSuccess != null)
				onSuccess();
		}
		else if (onFailure != null)
		{
			// If the take fails and a failure callback was given, a cash shortfall also triggers
			// the cash tutorial. Without onFailure, a failed take does nothing at all.
			if (cost.Cash > Cash)
			{
				EventManager.Instance.CallEvent(EventData.Create(GameEvent.TriggerFeatureTutorial, stateManager)
					.Add("name", "Feature_Cash"));
			}

			onFailure();
		}
	}
	
	/// <summary>
	/// Unlike ResourceInfo.Get, this also answers Population with the resident count. Other IDs
	/// fall through to the city collectibles, returning 0 when missing.
	/// </summary>
	public int Get(GameResource res)
	{
		if (res.Equals(GameResource.Cash))
			return Cash;
		if (res.Equals(GameResource.Gems))
			return Gems;
		if (res.Equals(GameResource.Gold))
			return Gold;
		if (res.Equals(GameResource.Stars))
			return Stars;
		if (res.Equals(GameResource.Population))
			return Residents;
		if (res.Equals(GameResource.Tourists))
			return Tourists;
		if (res.Equals(GameResource.Experience))
			return Experience;
		return Collectibles.ContainsKey(res.ID) ? Collectibles[res.ID] : 0;
	}
	
	/// <summary>
	/// Pays the daily resident tax scaled by elapsed seconds over 86400, clamped to 0..1, and
	/// truncated to an int. For example, 12 hours of a 1000 tax gives 500, and a longer gap never
	/// pays more than one day.
	/// </summary>
	public ResourceDictionary GetResidentTax(long lastCollected, long time)
	{
		return ResourceDictionary.Create(
			cash: (int)(Parameters.Instance.GetTaxCashRewardForResidents(Residents) * Mathf.Clamp01((time - lastCollected) / 86400f))
			);
	}

	public ResourceDictionary GetTotalTouristTax(long lastCollected, long time)
	{
		// The tourist count is clamped to 0..TouristLimit before the rate lookup, then scaled by
		// elapsed time in the same way as the resident tax.
		return ResourceDictionary.Create(
			cash: (int)(Parameters.Instance.GetTaxCashRewardForTourists(Mathf.Clamp(cityState.GetTotalTourists(time), 0, cityState.TouristLimit)) *
				   Mathf.Clamp01((time - lastCollected) / 86400f))
			);
	}
	
	public int GetGemsValueOfResources(ResourceDictionary resources)
	{
		int result = 0;
		// Cash converts at the level rate, rounded up, with a floor of 10 gems whenever any cash
		// is present. For example, 2000 cash at rate 100 gives 20 gems, while 300 cash gives 10.
		result += Mathf.CeilToInt(resources.Cash / Parameters.Instance.GetConversionRateForLevel(gameState.PlayerState.Level));
		result = resources.Cash > 0 ? Mathf.Max(result, 10) : 0;
		result += resources.Gems;
		foreach (KeyValuePair<int, int> couple in resources.Collectibles)
		{
			result += GameProfile.Instance.GetProfile<CollectibleProfile>(couple.Key).GemsCost * couple.Value;
		}
		return result;
	}	

	public int GetCashValueOfResources(ResourceDictionary resources)
	{
		int result = 0;

		result += resources.Cash;
		// Gems convert at the same level rate, multiplied and rounded; gold and stars are both
		// priced at the gold-to-cash rate.
		result += Mathf.RoundToInt(resources.Gems * Parameters.Instance.GetConversionRateForLevel(gameState.PlayerState.Level));
		result += resources.Gold * Parameters.Instance.GetGoldToCashConversionRate();
		result += resources.Stars * Parameters.Instance.GetGoldToCashConversionRate();
		
		foreach (KeyValuePair<int, int> couple in resources.Collectibles)
		{
			// Collectibles count at their market cash value per unit; tourists and experience add
			// nothing.
			result += GameProfile.Instance.GetProfile<CollectibleProfile>(couple.Key).CashValueMarket * couple.Value;
		}
		return result;
	}	
}
