/*
 * Defines the condition types that each turn one value from GameState into an integer through
 * Progress, and name through Event the GameEvent after which that value can change. Each is built
 * with no arguments and configured by a single Parameter string, which some of them split on '-'
 * into an id and a second number. Types deriving from BooleanCondition report a 1/0 flag or a
 * count, ProgressionCondition types report a running total, and AbstractCondition types define
 * their own IsFulfilled. Several re-parse Parameter on every Progress or Description call, so it
 * must already hold text in the form that type expects.
 */
using System.Collections.Generic;

/// <summary>
/// Counts buildings that match buildingId, optionally only those at or above buildingLevel, taking
/// both numbers from one "id-level" Parameter.
/// </summary>
public sealed class BuildingUpgradedCondition : BooleanCondition
{
    /// <summary>
    /// Either a building profile id or, when IsValidProfileId rejects it, a
    /// LevelObjectProfile.ObjectType value stored as an int.
    /// </summary>
    public int buildingId;
    /// <summary>
    /// Minimum building level; 0 (the default) switches Progress to counting matching objects
    /// regardless of level.
    /// </summary>
    public int buildingLevel;

    public BuildingUpgradedCondition()
    {
    }

    public override string Parameter
    {
        get
        {
            // Only the id is returned, so a new instance given this text, as
            // ConditionDictionary.Copy does, gets the id while its buildingLevel stays 0.
            return this.buildingId.ToString();
        }
        set
        {
            // Example: "104-3" sets buildingId 104 and buildingLevel 3, "104" sets only the id and
            // leaves the level unchanged, and any text after a second dash is ignored.
            string[] array = value.Split(new char[]
            {
                '-'
            });
            if (array.Length > 0)
            {
                this.buildingId = NanoUtils.Utility.ParseInt(array[0], 0);
            }
            if (array.Length > 1)
            {
                this.buildingLevel = NanoUtils.Utility.ParseInt(array[1], 0);
            }
        }
    }

    public override GameEvent Event
    {
        get
        {
            return GameEvent.BuildingUpgraded;
        }
    }

    /// <summary>
    /// Picks one of three counts: a valid id with a level counts placed and stored buildings of
    /// that profile at or above the level, a valid id with level 0 counts all placed and stored
    /// objects of that profile, and anything else is treated as an ObjectType.
    /// </summary>
    public override int Progress(GameState gameState)
    {
        if (NanoUtils.Utility.IsValidProfileId(this.buildingId))
        {
            if (this.buildingLevel > 0)
            {
                int matchingCount = 0;
                // Stored buildings are included, so a building moved to storage still counts
                // towards the condition.
                foreach (BuildingState current in gameState.LevelState.GetAllLevelAndStoredObjectsWithType<BuildingState>())
                {
                    // Example: with buildingLevel 2 and buildings of this profile at levels 1, 2
                    // and 3, the count is 2.
                    if (current.ProfileId == this.buildingId && current.Level >= this.buildingLevel)
                    {
                        matchingCount++;
                    }
                }
                return matchingCount;
            }
            return gameState.LevelState.AmountOfLevelAndStoredObjectsWithProfileId(this.buildingId);
        }
        // The cast lets the same field name a whole building category instead of a single profile.
        return gameState.LevelState.AmountOfLevelAndStoredBuildingsWithObjectType((LevelObjectProfile.ObjectType)this.buildingId);
    }

    public override string Description(GameState gameState)
    {
        // When the lookup returns null, the raw id number is shown instead of a building name.
        BuildingProfile profile = GameProfile.Instance.GetProfile<BuildingProfile>(this.buildingId);
        string arg = (profile == null) ? this.buildingId.ToString() : profile.Name;
        return string.Format("{0} Level {1}", arg, this.buildingLevel);
    }
}
/// <summary>
/// Counts buildings by base profile id and is fulfilled once that count reaches buildingAmount,
/// both read from an "id-amount" Parameter.
/// </summary>
public sealed class BuildingAmountCondition : ProgressionCondition
{
    public int buildingId;
    public int buildingAmount;

    public BuildingAmountCondition()
    {
    }

    public override string Parameter
    {
        get
        {
            // Only the id is written back, so the amount does not appear in the text this getter
            // returns.
            return this.buildingId.ToString();
        }
        set
        {
            string[] array = value.Split(new char[]
            {
                '-'
            });
            if (array.Length > 0)
            {
                this.buildingId = NanoUtils.Utility.ParseInt(array[0], 0);
            }
            if (array.Length > 1)
            {
                this.buildingAmount = NanoUtils.Utility.ParseInt(array[1], 0);
            }
        }
    }

    public override GameEvent Event
    {
        get
        {
            // Re-evaluated on building finished events.
            return GameEvent.BuildingFinished;
        }
    }

    public override int Progress(GameState gameState)
    {
        // Unlike the other building conditions, the id is not checked with IsValidProfileId and is
        // never read as an ObjectType.
        return gameState.LevelState.AmountOfBuildingsWithBaseProfileId(this.buildingId);
    }

    public override bool IsFulfilled(GameState gameState)
    {
        // Example: Parameter "7-3" with three matching buildings is fulfilled; if the text has no
        // amount, buildingAmount stays 0 and any count passes.
        return this.Progress(gameState) >= this.buildingAmount;
    }
}
/// <summary>
/// Parameter holds a profile id or, failing IsValidProfileId, an ObjectType number; Progress counts
/// matching objects placed on the level.
/// </summary>
public sealed class BuildingOnLevelCondition : BooleanCondition
{
    public BuildingOnLevelCondition()
    {
    }

    public override GameEvent Event
    {
        get
        {
            return GameEvent.BuildingFinished;
        }
    }

    public override int Progress(GameState gameState)
    {
        // Non-numeric text parses to 0, which then goes through the same profile-id test as any
        // other number.
        int parameter = NanoUtils.Utility.ParseInt(this.Parameter, 0);
        if (NanoUtils.Utility.IsValidProfileId(parameter))
        {
            // Only placed objects are counted here, not stored ones as in
            // BuildingUpgradedCondition.
            return gameState.LevelState.AmountOfLevelObjectsWithProfileId(parameter);
        }
        return gameState.LevelState.AmountOfBuildingsWithObjectType((LevelObjectProfile.ObjectType)parameter);
    }
}
public sealed class TutorialFinishedCondition : BooleanCondition
{
    public TutorialFinishedCondition()
    {
    }

    public override GameEvent Event
    {
        get
        {
            return GameEvent.TutorialFinished;
        }
    }

    public override int Progress(GameState gameState)
    {
        // Parameter is passed unchanged as the tutorial key; the result is 1 once TutorialState
        // reports it finished.
        return (!gameState.TutorialState.IsFinished(this.Parameter)) ? 0 : 1;
    }
}
/// <summary>
/// Reports 1 when at least one matching building can still be upgraded, meaning its current upgrade
/// level's type is not Final, and 0 when there are none or no matching buildings.
/// </summary>
public sealed class UpgradeableBuildingOnLevelCondition : BooleanCondition
{
    public UpgradeableBuildingOnLevelCondition()
    {
    }

    public override GameEvent Event
    {
        get
        {
            return GameEvent.BuildingFinished;
        }
    }

    public override int Progress(GameState gameState)
    {
        // Same id-or-ObjectType reading as BuildingOnLevelCondition, with unparseable text
        // becoming 0.
        int parameter = NanoUtils.Utility.ParseInt(this.Parameter, 0);
        if (NanoUtils.Utility.IsValidProfileId(parameter))
        {
            foreach (BuildingState current in gameState.LevelState.GetAllLevelObjectsWithProfileId<BuildingState>(parameter))
            {
                // Returns at the first building found below Final, so the result never exceeds 1.
                if (current.GetCurrentUpgradeLevel().Type != LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Final)
                {
                    return 1;
                }
            }
        }
        else
        {
            foreach (BuildingState current2 in gameState.LevelState.GetAllBuildingsWithObjectType((LevelObjectProfile.ObjectType)parameter))
            {
                if (current2.GetCurrentUpgradeLevel().Type != LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Final)
                {
                    return 1;
                }
            }
        }
        return 0;
    }
}

public sealed class FeatureUnlockedCondition : BooleanCondition
{
    public FeatureUnlockedCondition()
    {
    }

    public override GameEvent Event
    {
        get
        {
            return GameEvent.FeatureLockChanged;
        }
    }

    public override int Progress(GameState gameState)
    {
        // Parameter is an enum name; text that is not a Feature name maps to Feature.None, and
        // that is the feature whose unlock state is checked.
        Feature feature = NanoUtils.Utility.EnumFromString<Feature>(this.Parameter, Feature.None);
        return (!gameState.PlayerState.IsUnlocked(feature)) ? 0 : 1;
    }
}
public sealed class FacebookConnectedCondition : BooleanCondition
{
    public FacebookConnectedCondition()
    {
    }

    public override GameEvent Event
    {
        get
        {
            return GameEvent.FacebookConnectRewardCollected;
        }
    }

    public override int Progress(GameState gameState)
    {
        // Reads only whether the connect reward was collected; Parameter is not used by this type.
        return (!gameState.PlayerState.CollectedFacebookConnectReward) ? 0 : 1;
    }

    public override bool IsFulfilled(GameState gameState)
    {
        // Reads the same flag as Progress directly instead of comparing a number.
        return gameState.PlayerState.CollectedFacebookConnectReward;
    }

    public override string Description(GameState gameState)
    {
        return "Connected to Facebook";
    }
}
public sealed class PopulationCondition : ProgressionCondition
{
    public PopulationCondition()
    {
    }

    public override GameEvent Event
    {
        get
        {
            return GameEvent.ResidentsChanged;
        }
    }

    public override string ImagePath
    {
        get
        {
            return "Icons/GameResourceIcons/Population-icon";
        }
    }

    public override int Progress(GameState gameState)
    {
        // Current resident count, which can go down as well as up, unlike
        // RecordPopulationCondition.
        return gameState.CityState.Residents;
    }
}
public sealed class TouristsCondition : ProgressionCondition
{
    public TouristsCondition()
    {
    }

    public override GameEvent Event
    {
        get
        {
            return GameEvent.TouristsChanged;
        }
    }

    public override string ImagePath
    {
        get
        {
            return "Icons/GameResourceIcons/Tourists-icon";
        }
    }

    public override int Progress(GameState gameState)
    {
        // Uses the LimitedTourists figure from CityState rather than a record value.
        return gameState.CityState.LimitedTourists;
    }
}
public sealed class RecordPopulationCondition : ProgressionCondition
{
    public RecordPopulationCondition()
    {
    }

    public override GameEvent Event
    {
        get
        {
            return GameEvent.ResidentsChanged;
        }
    }

    public override string ImagePath
    {
        get
        {
            return "Icons/GameResourceIcons/Population-icon";
        }
    }

    public override string Description(GameState gameState)
    {
        // Parameter is parsed as the target resident count, 0 when it is not a number, and both
        // numbers are formatted by NanoText.ToThousandsString.
        return string.Format("Population ({0} / {1})", NanoText.ToThousandsString(gameState.CityState.RecordResidents), NanoText.ToThousandsString(NanoUtils.Utility.ParseInt(this.Parameter, 0)));
    }

    public override int Progress(GameState gameState)
    {
        // The highest resident count reached, so progress here does not drop when residents leave.
        return gameState.CityState.RecordResidents;
    }
}
public sealed class RecordTouristsCondition : ProgressionCondition
{
    public RecordTouristsCondition()
    {
    }

    public override GameEvent Event
    {
        get
        {
            return GameEvent.TouristsChanged;
        }
    }

    public override string ImagePath
    {
        get
        {
            return "Icons/GameResourceIcons/Tourists-icon";
        }
    }

    public override string Description(GameState gameState)
    {
        // Same layout as RecordPopulationCondition's text, with the record tourist count against
        // the parsed target.
        return string.Format("Tourists ({0} / {1})", NanoText.ToThousandsString(gameState.CityState.RecordTourists), NanoText.ToThousandsString(NanoUtils.Utility.ParseInt(this.Parameter, 0)));
    }

    public override int Progress(GameState gameState)
    {
        return gameState.CityState.RecordTourists;
    }
}
public sealed class CashCondition : ProgressionCondition
{
    public CashCondition()
    {
    }

    public override GameEvent Event
    {
        get
        {
            return GameEvent.PlayerResourcesChanged;
        }
    }

    public override string ImagePath
    {
        get
        {
            return "Icons/GameResourceIcons/Cash-icon";
        }
    }

    public override int Progress(GameState gameState)
    {
        // Player cash at the moment of the check, re-read whenever player resources change.
        return gameState.PlayerState.Cash;
    }
}
public sealed class WorthCondition : ProgressionCondition
{
    public WorthCondition()
    {
    }

    public override GameEvent Event
    {
        get
        {
            return GameEvent.CityWorthChanged;
        }
    }

    public override string ImagePath
    {
        get
        {
            return "Icons/GameResourceIcons/Worth-icon";
        }
    }

    public override int Progress(GameState gameState)
    {
        // Total player worth, checked after city worth changes.
        return gameState.PlayerState.TotalPlayerWorth;
    }
}
/// <summary>
/// Fulfilled when the user's lifetime value is at least the number in Parameter.
/// </summary>
public sealed class LTVMinCondition : AbstractCondition
{
    public LTVMinCondition()
    {
    }

    public override GameEvent Event
    {
        get
        {
            return GameEvent.InAppSuccess;
        }
    }

    public override int Progress(GameState gameState)
    {
        // The cast drops the fraction, so Progress can read lower than the value IsFulfilled
        // compares; with LTV 4.99 it reports 4.
        return (int)gameState.UserState.LTV;
    }

    public override bool IsFulfilled(GameState gameState)
    {
        // Compares the uncast value with a float threshold: LTV 4.99 against "4.5" passes, against
        // "5" fails; text that is not a number gives 0, so any LTV of 0 or more passes.
        return gameState.UserState.LTV >= NanoUtils.Utility.ParseFloat(this.Parameter, 0f);
    }
}
/// <summary>
/// Upper-bound counterpart of LTVMinCondition, fulfilled while lifetime value stays at or below
/// Parameter.
/// </summary>
public sealed class LTVMaxCondition : AbstractCondition
{
    public LTVMaxCondition()
    {
    }

    public override GameEvent Event
    {
        get
        {
            return GameEvent.InAppSuccess;
        }
    }

    public override int Progress(GameState gameState)
    {
        return (int)gameState.UserState.LTV;
    }

    public override bool IsFulfilled(GameState gameState)
    {
        // Text that is not a number gives 0 here, so only an LTV of 0 or less passes.
        return gameState.UserState.LTV <= NanoUtils.Utility.ParseFloat(this.Parameter, 0f);
    }
}
public sealed class DaysPlayingCondition : ProgressionCondition
{
    public DaysPlayingCondition()
    {
    }

    public override GameEvent Event
    {
        get
        {
            return GameEvent.GameStarted;
        }
    }

    public override int Progress(GameState gameState)
    {
        // Days played, re-checked when the game starts.
        return gameState.UserState.DaysPlaying;
    }
}
public sealed class MaxDaysPlayingCondition : AbstractCondition
{
    public MaxDaysPlayingCondition()
    {
    }

    public override GameEvent Event
    {
        get
        {
            return GameEvent.GameStarted;
        }
    }

    public override bool IsFulfilled(GameState gameState)
    {
        // Example: Parameter "7" passes on day 7 and fails from day 8; text that is not a number
        // gives 0.
        return this.Progress(gameState) <= NanoUtils.Utility.ParseInt(this.Parameter, 0);
    }

    public override int Progress(GameState gameState)
    {
        return gameState.UserState.DaysPlaying;
    }
}

public sealed class CityEventFinishedCondition : BooleanCondition
{
    public CityEventFinishedCondition()
    {
    }

    public override GameEvent Event
    {
        get
        {
            return GameEvent.CityEventFinished;
        }
    }

    public override int Progress(GameState gameState)
    {
        // Example: "12" checks that city event 12 was completed, and "12-2" checks that it was
        // completed on branch 2.
        string[] array = this.Parameter.Split(new char[]
        {
                '-'
        });
        int profileId = 0;
        if (array.Length > 0)
        {
            profileId = NanoUtils.Utility.ParseInt(array[0], 0);
        }
        if (array.Length > 1)
        {
            int parameter = NanoUtils.Utility.ParseInt(array[1], 0);
            // The branch form only counts the event when it ended on that branch; the plain form
            // below accepts any completion.
            return (!gameState.CityState.CityEvents.IsEventCompletedWithBranch(profileId, parameter)) ? 0 : 1;
        }
        return (!gameState.CityState.CityEvents.IsEventCompleted(profileId)) ? 0 : 1;
    }
}

/// <summary>
/// Compares city status levels, not profile ids: both the player's current status and the required
/// one are mapped to a level before comparing.
/// </summary>
public sealed class CityStatusCondition : ProgressionCondition
{
    /// <summary>
    /// Profile id of the required city status, set from Parameter.
    /// </summary>
    public int profileId;

    public CityStatusCondition()
    {
    }

    public override GameEvent Event
    {
        get
        {
            return GameEvent.CityStatusUpdated;
        }
    }

    public override string Parameter
    {
        get
        {
            // The setter takes a profile id, but this getter returns that profile's status level,
            // so anything reading Parameter gets the level number.
            return GameProfile.Instance.GetCityStatusLevelForProfileId(this.profileId).ToString();
        }
        set
        {
            this.profileId = NanoUtils.Utility.ParseInt(value, 0);
        }
    }

    public override string ImagePath
    {
        get
        {
            return IconUtility.CityStatusPath(this.profileId);
        }
    }

    public override int Progress(GameState gameState)
    {
        // Progress is the level of the current status, which is why IsFulfilled maps the required
        // profile to a level as well.
        return GameProfile.Instance.GetCityStatusLevelForProfileId(gameState.CityState.CityStatus.ProfileId);
    }

    public override bool IsFulfilled(GameState gameState)
    {
        // Example: the required profile maps to level 3 and the current status maps to level 4, so
        // the condition is fulfilled.
        return GameProfile.Instance.GetCityStatusLevelForProfileId(gameState.CityState.CityStatus.ProfileId) >= GameProfile.Instance.GetCityStatusLevelForProfileId(this.profileId);
    }

    public override string Description(GameState gameState)
    {
        CityStatusProfile profile = GameProfile.Instance.GetProfile<CityStatusProfile>(this.profileId);
        if (profile == null)
        {
            // An unknown profile id falls back to the base class's text.
            return base.Description(gameState);
        }
        return string.Format("{0} Status", profile.Name);
    }
}
public sealed class ResidentialBuildingCountCondition : ProgressionCondition
{
    public ResidentialBuildingCountCondition()
    {
    }

    public override GameEvent Event
    {
        get
        {
            return GameEvent.BuildingFinished;
        }
    }

    public override int Progress(GameState gameState)
    {
        // Counts placed residential buildings only, without stored ones.
        return gameState.LevelState.AmountOfBuildingsWithObjectType(LevelObjectProfile.ObjectType.Residential);
    }
}
public sealed class BusinessBuildingCountCondition : ProgressionCondition
{
    public BusinessBuildingCountCondition()
    {
    }

    public override GameEvent Event
    {
        get
        {
            return GameEvent.BuildingFinished;
        }
    }

    public override string ImagePath
    {
        get
        {
            return "Icons/GameResourceIcons/BusinessBuildings-icon";
        }
    }

    public override int Progress(GameState gameState)
    {
        // Unlike the residential count, stored business buildings are included.
        return gameState.LevelState.AmountOfLevelAndStoredBuildingsWithObjectType(LevelObjectProfile.ObjectType.Business);
    }
}
/// <summary>
/// Reports 1 until a purchase with a ProductId equal to Parameter exists, then 0; it is re-checked
/// after each successful in-app purchase.
/// </summary>
public sealed class ProductIdNotPurchasedCondition : BooleanCondition
{
    public ProductIdNotPurchasedCondition()
    {
    }

    public override GameEvent Event
    {
        get
        {
            return GameEvent.InAppSuccess;
        }
    }

    public override int Progress(GameState gameState)
    {
        int result = 1;
        // Scans all recorded purchases and stops at the first match; string == compares the
        // product id exactly, case included.
        using (Dictionary<string, Purchase>.ValueCollection.Enumerator enumerator = gameState.UserState.Purchases.Values.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                if (enumerator.Current.ProductId == this.Parameter)
                {
                    result = 0;
                    break;
                }
            }
        }
        return result;
    }
}
public sealed class HotelStagesCompletedCondition : ProgressionCondition
{
    public HotelStagesCompletedCondition()
    {
    }

    public override GameEvent Event
    {
        get
        {
            return GameEvent.AirportOrderCompleted;
        }
    }

    public override int Progress(GameState gameState)
    {
        // Progress is the total number of airport orders completed.
        return gameState.TasksState.Airport.TotalOrdersCompleted;
    }
}
public sealed class CelebritiesReachedHotelStageCondition : ProgressionCondition
{
    public CelebritiesReachedHotelStageCondition()
    {
    }

    public override GameEvent Event
    {
        get
        {
            return GameEvent.AirportOrderCompleted;
        }
    }

    public override int Progress(GameState gameState)
    {
        // Same counter as HotelStagesCompletedCondition; only the description differs.
        return gameState.TasksState.Airport.TotalOrdersCompleted;
    }

    public override string Description(GameState gameState)
    {
        // Shows progress against the raw Parameter text, for example "Improve celebrity homes
        // (3/10)".
        return string.Format("Improve celebrity homes ({0}/{1})", this.Progress(gameState), this.Parameter);
    }
}
