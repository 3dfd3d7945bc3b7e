/// <summary>
/// Holds the audio clip names in one place: constants for single effects and music, static arrays
/// with several variant clips for some actions, and a construction sound for each building type
/// with a default for the rest. The names are bare clip names. SoundLoader puts the folder for
/// effects, background music or contract audio in front of a name, loads the clip through Assets
/// and caches it under the clip name. When a clip cannot be found, it returns a small placeholder
/// clip instead of null.
/// </summary>
public static class Sound
{
	/// <summary>
	/// const strings are compiled into calling code, so changing one needs the callers rebuilt as
	/// well.
	/// </summary>
	public const string SplashMusic = "mycity_music_splash_screen_loop";

    public const string Port_CruiserPack = "mycity_cruiser_pack";
    public const string Airport_TakeOff = "mycity_plane_takeoff";
    public const string Airport_PlaneArrived = "mycity_plane_arrived";
    public const string Airport_GIftBoxOpened = "mycity_plane_vip_openbox";
    public const string ResidentialLineMenu_Intro = "mycity_new_residential_line_sfx";
    public const string ResidentialLineMenu_Loop = "mycity_new_residential_line_loop";

    public const string Warehouse = "mycity_amb_supply_store";

    public const string CollectReward = "mycity_collect";
    /// <summary>
    /// The port and airport reward sounds share one clip name.
    /// </summary>
    public const string CollectRewardPort = "mycity_collect_reward";
    public const string CollectRewardAirport = "mycity_collect_reward";
    public const string CollectedGold = "mycity_collect_gold_2";
    public const string CollectedStars = "mycity_collect_stars";

	public const string Edit_PlaceBuilding = "mycity_place_building";
	public const string Edit_PlaceRoad = "mycity_place_road";
	public const string Edit_MoveBuilding = "mycity_placebuilding_move_building_02";
	public const string Edit_BuildingConstruction = "mycity_construction";

	public const string CollectCash = "mycity_collect_cash";
	public const string CollectGems = "mycity_collect_diamond";

    public const string CollectCollectible = "mycity_collect_collectible";
    public const string CollectSpecialCollectible = "mycity_collect_special_collectible";
    public const string CollectResidents = "mycity_collect_population";
	public const string CollectTourists = "mycity_collect_tourist";
	public const string CollectExperience = "mycity_collect_xp";

	public const string HUD_ConfirmButton = "mycity_hud_confirmation_button";
	public const string HUD_CancelButton = "mycity_hud_denied_button";
    /// <summary>
    /// SoundLoader appends each name directly to a folder path, so every name must match its asset
    /// name exactly, with or without the common prefix.
    /// </summary>
    public const string HUD_ResidentialUpgradeButton = "upgrade_button";
	public const string HUD_BusinessUpgradeButton = "mycity_hud_business_upgrade_button";
	public const string HUD_OpenBuildMenu = "mycity_hud_open_build_menu";
	public const string HUD_CloseBuildMenu = "mycity_hud_close_build_menu";
	public const string HUD_QuestPinTapped = "mycity_quest_tap_new_quest_pin";
	public const string HUD_Click = "mycity_general_click";
    public const string HUD_WalkthroughClick = "go_button";
	public const string HUD_BuildingUnlocked = "new_building_unlock";
	public const string HUD_ColorSelected = "select_colours_upgrade";
    public const string HUD_AvatarMenu = "mycity_hud_avatar_menu";
    public const string HUD_StorageFull = "mycity_hud_storage_full";

	public const string QuestStart = "mycity_quest_receive_new_quest";
    public const string QuestStartTimeLimited = "mycity_quest_receive_new_time_limited_quest";
    public const string QuestTaskCompleted = "mycity_quest_solve_one_task";
	public const string QuestComplete = "mycity_quest_solve_whole_quest";
	public const string QuestCollect = "mycity_collect_quest_reward";

	public const string TweetCasual = "mycity_tweet_casual";
	public const string TweetDemand = "mycity_tweet_demanding_tweet";
	public const string TweetRemoved = "mycity_tweet_removed";

	public const string ContractStart = "mycity_factory_production_started";
	public const string ContractFinish = "mycity_contract_finishedcontract";

	public const string Expand = "mycity_expand";
    public const string StorageUpgrade = "mycity_sfx_upgrade_storage";
	public const string Fireworks = "mycity_fireworks";

	public const string BuildingFinishedAnimation = "mycity_moviemode";

	public const string ResidentialBuildingFinished = "mycity_residential_finished";

	public const string LevelUp = "mycity_levelup";
	public const string CityStatusLevelUp = "new_city_status";
	public const string AchievementCollected = "mycity_achievement";

	public const string CruiserArrived = "mycity_cruiser_arrived";
	public const string TrainArrived = "train_arrived_notification";

	public const string TrainArrivingMenu = "train_arriving_1";
	public const string TrainDepartingMenu = "train_leaving_1";
	public const string TrainPackCrate = "train_pack_crate";
	public const string TrainStationBackground = "train_station_background_loop";

	public const string GemsSpent = "mycity_inapp_open_diamond_menu";
	public const string CashSpent = "mycity_inapp_open_coin_menu";
	public const string CashCollected = "sold_collect_money";

	public const string GemsBought = "mycity_inapp_buying_diamonds";
	public const string CashBought = "mycity_inapp_buy_coins_with_diamonds";

    public const string NewspaperFlipFlipFlip = "mycity_sfx_anim_newspaper";
    public const string CityEventOpened = "mycity_sfx_anim_city_issues_envelope";

    public const string MarketPlaceForSale = "put_item_on_sale";

    public const string CustomNotification = "mycity_custom_game_notification";

    public const string PlaneTakeOff = "mycity_sfx_anim_plane_take_off";
    public const string PlaneLanding = "mycity_sfx_anim_plane_landing";
    public const string MayorPlaneLanding = "mycity_first_gamestart";

	public const string PlaneMenuTakeOff = "Airplane_Takeoff";

	public const string TouristResortMenuSound = "mycity_amb_searesort_generic_loop";
	public const string CelebrityHouseAmbient = "mycity_amb_celebrity_house";

	/// <summary>
	/// These are static fields rather than const, so they can be reassigned at runtime; the two
	/// daytime themes hold the same clip name.
	/// </summary>
	public static int DaytimeThemeLevelThreshold = 5;
	public static string DaytimeTheme_LowLevel   = "mycity_music_las_vegas_style_loop";
	public static string DaytimeTheme = "mycity_music_las_vegas_style_loop";
    public static string IntroductionTheme       = "MC_1stFlyoverAmbient";
    public static string NighttimeTheme          = "mycity_music_day_loop_01";

	/// <summary>
	/// Plain static arrays, so any caller can replace or overwrite an entry.
	/// </summary>
	public static string[] ResidentialSounds = new string[] { "mycity_residential_checkout_01", "mycity_residential_checkout_02",
                                                              "mycity_residential_checkout_03", "mycity_residential_checkout_04",
                                                              "mycity_residential_checkout_05", "mycity_residential_checkout_06",
                                                              "mycity_residential_checkout_07" };

	public static string[] DecorationSounds = new string[] { "mycity_sfx_park_01", "mycity_sfx_park_02", "mycity_sfx_park_03", "mycity_sfx_park_04" };

	public static string[] LandmarkSounds = new string[] { "mycity_sfx_landmark_01", "mycity_sfx_landmark_02", "mycity_sfx_landmark_03" };

	public static string[] CollectRewardWarehouseSounds = new string[] { "mycity_collect_store1", "mycity_collect_store2", "mycity_collect_store3" };
	public static string[] CollectRewardEventSounds = new string[] { "mycity_collect_pop1", "mycity_collect_pop2", "mycity_collect_pop3", "mycity_collect_pop4", "mycity_collect_pop5" };

	/// <summary>
	/// Construction and Decoration, for example, both use the same clip as Residential, while
	/// Business and City use the upgrade construction clip.
	/// </summary>
	private static readonly System.Collections.Generic.Dictionary<LevelObjectProfile.ObjectType, string> ConstructionSounds = new System.Collections.Generic.Dictionary<LevelObjectProfile.ObjectType, string>
	{
		{ LevelObjectProfile.ObjectType.Residential, "mycity_construction" },
		{ LevelObjectProfile.ObjectType.Business, "business_building_upgrade_construction" },
		{ LevelObjectProfile.ObjectType.City, "business_building_upgrade_construction" },
		{ LevelObjectProfile.ObjectType.Decoration, "mycity_construction" },
		{ LevelObjectProfile.ObjectType.Landmark, "mycity_construction" },
		{ LevelObjectProfile.ObjectType.Extension, "mycity_construction" },
		{ LevelObjectProfile.ObjectType.Road, "mycity_construction" },
		{ LevelObjectProfile.ObjectType.Celebrity, "mycity_construction" }
	};

	public static string ConstructionSound(LevelObjectProfile.ObjectType type)
	{
		string result;
		// A type missing from the table falls back to the Residential entry instead of throwing.
		if (ConstructionSounds.TryGetValue(type, out result))
			return result;
		else
			return ConstructionSounds[LevelObjectProfile.ObjectType.Residential];
	}
}

public static class SoundLoader
{
	/// <summary>
	/// One cache serves all three folders and is keyed only by clip name.
	/// </summary>
	private static readonly System.Collections.Generic.Dictionary<string, UnityEngine.AudioClip> SoundEffects = new System.Collections.Generic.Dictionary<string, UnityEngine.AudioClip>();

	public static UnityEngine.AudioClip SoundEffect(string audioClipName)
	{
		return LoadSound("Sounds/SFX/", audioClipName);
	}

	public static UnityEngine.AudioClip BackgroundMusic(string audioClipName)
	{
		return LoadSound("Sounds/BGM/", audioClipName);
	}

	public static UnityEngine.AudioClip ContractMusic(string audioClipName)
	{
		return LoadSound("Sounds/Contracts/", audioClipName);
	}

    private static UnityEngine.AudioClip LoadSound(string soundFolder, string audioClipName)
    {
        // A cache hit is returned whatever folder was asked for, so the same name under two
        // folders resolves to whichever was loaded first.
        if (SoundEffects.ContainsKey(audioClipName))
			return SoundEffects[audioClipName];

        // For example, SoundEffect("go_button") loads "Sounds/SFX/go_button".
        var path = $"{soundFolder}{audioClipName}";
        var sound = Assets.Load<UnityEngine.AudioClip>(path);

        // A missing asset gives a one-channel clip one sample long at the output sample rate. It
        // is not cached, so each later request tries to load the asset again.
        if (sound == null)
            return UnityEngine.AudioClip.Create(audioClipName, 1, 1, UnityEngine.AudioSettings.outputSampleRate, false);

		// Only clips that loaded are cached; the stored instance is returned on every later call.
		SoundEffects.Add(audioClipName, sound);

		return sound;
	}
}
