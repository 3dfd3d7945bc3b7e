/*
 * Provides two comparers for construction menu entries, where a negative result puts the first
 * entry earlier. Each checks rules in a fixed sequence and returns at the first rule that
 * separates the pair. The sequence is: shared sort priority, entries below their maximum before
 * those at it, stored entries first, unlocked entries first, then currency and unlock tie breaks,
 * and finally ascending profile id. The classic sorter also weighs unlock condition types and
 * parameters, while the simplified one compares only unlock levels.
 */
using System;
using System.Collections.Generic;
using NanoUtils;

public static class ConstructionMenuUtils
{
	public class ClassicConstructionMenuSorter : IComparer<ConstructionMenu.BuildingMenuObject>
	{
		private readonly LevelState levelState;

		/// <summary>
		/// Ranks condition types when two entries have different condition types. A higher value
		/// sorts later, so LevelCondition entries follow CityStatusCondition ones. Types not listed
		/// here fall through to the cost rules.
		/// </summary>
		private static readonly Dictionary<Type, int> ConditionValues = new Dictionary<Type, int>
		{
			{
				typeof(LevelCondition),
				6
			},
			{
				typeof(CityStatusCondition),
				5
			},
			{
				typeof(RecordPopulationCondition),
				4
			},
			{
				typeof(FacebookConnectedCondition),
				3
			}
		};

		public ClassicConstructionMenuSorter(GameState gameState)
		{
			levelState = gameState.LevelState;
		}

		public int Compare(ConstructionMenu.BuildingMenuObject first, ConstructionMenu.BuildingMenuObject second)
		{
			// A null entry returns 0, so it ties with every entry.
			if (first == null || second == null)
			{
				return 0;
			}
			// The priority rule applies only when both entries have a positive MenuSortPriority.
			// It puts unlocked entries first, then sorts by ascending priority. When only one
			// entry has a priority, the rules below decide.
			if (first.Profile.MenuSortPriority > 0 && second.Profile.MenuSortPriority > 0)
			{
				if (first.IsUnlocked != second.IsUnlocked)
				{
					return second.IsUnlocked.CompareTo(first.IsUnlocked);
				}
				return first.Profile.MenuSortPriority.CompareTo(second.Profile.MenuSortPriority);
			}
			// The maximum rule is skipped whenever an entry at its maximum has a positive
			// UnlockLevel. For example, a maxed entry with UnlockLevel 5 goes straight to the
			// storage rule.
			if (first.IsMaxAmountReached != second.IsMaxAmountReached && (!first.IsMaxAmountReached || first.UnlockLevel <= 0) && (!second.IsMaxAmountReached || second.UnlockLevel <= 0))
			{
				return first.IsMaxAmountReached.CompareTo(second.IsMaxAmountReached);
			}
			bool firstInStorage = levelState.ExistsInStorage(first.Profile.ProfileId);
			bool secondInStorage = levelState.ExistsInStorage(second.Profile.ProfileId);
			if (firstInStorage != secondInStorage)
			{
				// CompareTo on bools orders false before true, so swapping the operands puts the
				// true side, stored or unlocked, first.
				return secondInStorage.CompareTo(firstInStorage);
			}
			if (first.IsUnlocked != second.IsUnlocked)
			{
				return second.IsUnlocked.CompareTo(first.IsUnlocked);
			}
			// Among unlocked entries, one costing no stars comes first, then one costing no gold,
			// then one costing no gems.
			if (first.IsUnlocked && second.IsUnlocked)
			{
				if (first.Cost.Stars == 0 && second.Cost.Stars > 0)
				{
					return -1;
				}
				if (first.Cost.Stars > 0 && second.Cost.Stars == 0)
				{
					return 1;
				}
				if (first.Cost.Gold == 0 && second.Cost.Gold > 0)
				{
					return -1;
				}
				if (first.Cost.Gold > 0 && second.Cost.Gold == 0)
				{
					return 1;
				}
				if (first.Cost.Gems == 0 && second.Cost.Gems > 0)
				{
					return -1;
				}
				if (first.Cost.Gems > 0 && second.Cost.Gems == 0)
				{
					return 1;
				}
			}
			if (first.IsUnlocked == second.IsUnlocked)
			{
				if (first.Condition != null && second.Condition != null)
				{
					int firstParameter = Utility.ParseInt(first.Condition.Parameter, 0);
					int secondParameter = Utility.ParseInt(second.Condition.Parameter, 0);
					// Unlocked pairs reach this point only when the block above found no
					// difference, so these checks mostly separate locked pairs. Here gold is
					// checked before stars.
					if (first.Cost.Gold == 0 && second.Cost.Gold > 0)
					{
						return -1;
					}
					if (first.Cost.Gold > 0 && second.Cost.Gold == 0)
					{
						return 1;
					}
					if (first.Cost.Stars == 0 && second.Cost.Stars > 0)
					{
						return -1;
					}
					if (first.Cost.Stars > 0 && second.Cost.Stars == 0)
					{
						return 1;
					}
					// Different condition types compare by their ConditionValues rank. Matching
					// BuildingUpgradedCondition entries compare by building requirement level, and
					// other matching types compare by their parsed parameter, so a parameter of 3
					// sorts before 7.
					if (first.Condition.GetType() != second.Condition.GetType())
					{
						int firstValue;
						int secondValue;
						if (ConditionValues.TryGetValue(first.Condition.GetType(), out firstValue) && ConditionValues.TryGetValue(second.Condition.GetType(), out secondValue))
						{
							return firstValue.CompareTo(secondValue);
						}
					}
					else if (first.Condition is BuildingUpgradedCondition)
					{
						if (first.ConditionBuildingRequirementLevel != second.ConditionBuildingRequirementLevel)
						{
							return first.ConditionBuildingRequirementLevel.CompareTo(second.ConditionBuildingRequirementLevel);
						}
					}
					else if (firstParameter != secondParameter)
					{
						return firstParameter.CompareTo(secondParameter);
					}
				}
				else if (first.UnlockLevel > 0 && second.UnlockLevel > 0)
				{
					// Without a condition on both sides, positive unlock levels decide.
					return first.UnlockLevel.CompareTo(second.UnlockLevel);
				}
			}
			// Each amount is compared only when both entries pay that currency, checked in the
			// order cash, gems, gold, stars, ascending.
			if (first.Cost.Cash > 0 && second.Cost.Cash > 0 && first.Cost.Cash != second.Cost.Cash)
			{
				return first.Cost.Cash.CompareTo(second.Cost.Cash);
			}
			if (first.Cost.Gems > 0 && second.Cost.Gems > 0 && first.Cost.Gems != second.Cost.Gems)
			{
				return first.Cost.Gems.CompareTo(second.Cost.Gems);
			}
			if (first.Cost.Gold > 0 && second.Cost.Gold > 0 && first.Cost.Gold != second.Cost.Gold)
			{
				return first.Cost.Gold.CompareTo(second.Cost.Gold);
			}
			if (first.Cost.Stars > 0 && second.Cost.Stars > 0 && first.Cost.Stars != second.Cost.Stars)
			{
				return first.Cost.Stars.CompareTo(second.Cost.Stars);
			}
			return first.Profile.ProfileId.CompareTo(second.Profile.ProfileId);
		}
	}

	public class SimplifiedConstructionMenuSorter : IComparer<ConstructionMenu.BuildingMenuObject>
	{
		private readonly LevelState levelState;

		public SimplifiedConstructionMenuSorter(GameState gameState)
		{
			levelState = gameState.LevelState;
		}

		public int Compare(ConstructionMenu.BuildingMenuObject first, ConstructionMenu.BuildingMenuObject second)
		{
			if (first == null || second == null)
			{
				return 0;
			}
			if (first.Profile.MenuSortPriority > 0 && second.Profile.MenuSortPriority > 0)
			{
				if (first.IsUnlocked != second.IsUnlocked)
				{
					return second.IsUnlocked.CompareTo(first.IsUnlocked);
				}
				return first.Profile.MenuSortPriority.CompareTo(second.Profile.MenuSortPriority);
			}
			if (first.IsMaxAmountReached != second.IsMaxAmountReached && (!first.IsMaxAmountReached || first.UnlockLevel <= 0) && (!second.IsMaxAmountReached || second.UnlockLevel <= 0))
			{
				return first.IsMaxAmountReached.CompareTo(second.IsMaxAmountReached);
			}
			bool firstInStorage = levelState.ExistsInStorage(first.Profile.ProfileId);
			bool secondInStorage = levelState.ExistsInStorage(second.Profile.ProfileId);
			if (firstInStorage != secondInStorage)
			{
				return secondInStorage.CompareTo(firstInStorage);
			}
			if (first.IsUnlocked != second.IsUnlocked)
			{
				return second.IsUnlocked.CompareTo(first.IsUnlocked);
			}
			// Unlike the classic sorter, unlock levels decide before any currency check and
			// conditions are ignored. After that, entries free of gold, then of stars, then of
			// gems come first.
			if (first.UnlockLevel > 0 && second.UnlockLevel > 0 && first.UnlockLevel != second.UnlockLevel)
			{
				return first.UnlockLevel.CompareTo(second.UnlockLevel);
			}
			if (first.Cost.Gold == 0 && second.Cost.Gold > 0)
			{
				return -1;
			}
			if (first.Cost.Gold > 0 && second.Cost.Gold == 0)
			{
				return 1;
			}
			if (first.Cost.Stars == 0 && second.Cost.Stars > 0)
			{
				return -1;
			}
			if (first.Cost.Stars > 0 && second.Cost.Stars == 0)
			{
				return 1;
			}
			if (first.Cost.Gems == 0 && second.Cost.Gems > 0)
			{
				return -1;
			}
			if (first.Cost.Gems > 0 && second.Cost.Gems == 0)
			{
				return 1;
			}
			if (first.Cost.Cash > 0 && second.Cost.Cash > 0 && first.Cost.Cash != second.Cost.Cash)
			{
				return first.Cost.Cash.CompareTo(second.Cost.Cash);
			}
			if (first.Cost.Gems > 0 && second.Cost.Gems > 0 && first.Cost.Gems != second.Cost.Gems)
			{
				return first.Cost.Gems.CompareTo(second.Cost.Gems);
			}
			if (first.Cost.Gold > 0 && second.Cost.Gold > 0 && first.Cost.Gold != second.Cost.Gold)
			{
				return first.Cost.Gold.CompareTo(second.Cost.Gold);
			}
			if (first.Cost.Stars > 0 && second.Cost.Stars > 0 && first.Cost.Stars != second.Cost.Stars)
			{
				return first.Cost.Stars.CompareTo(second.Cost.Stars);
			}
			return first.Profile.ProfileId.CompareTo(second.Profile.ProfileId);
		}
	}
}
