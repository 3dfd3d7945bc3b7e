/// <summary>
/// Holds string identifiers for 93 achievements as compile-time constants, grouped into 31 families
/// of three tiers each: an unsuffixed base, _ii and _iii. Every value is ACHIEVEMENT_ID_ followed
/// by the field name, minus its achievement_ prefix, in upper case; for example
/// achievement_big_spender_ii gives ACHIEVEMENT_ID_BIG_SPENDER_II. The tiers of one family are not
/// adjacent, so look siblings up by name rather than by position. Being const, the strings are
/// compiled into every caller.
/// </summary>
public static class GPGSIds
{
    /// <summary>
    /// city_of_stars starts with its base tier; _iii and _ii follow later.
    /// </summary>
    public const string achievement_city_of_stars = "ACHIEVEMENT_ID_CITY_OF_STARS";
    /// <summary>
    /// big_spender starts with _ii; its base and _iii tiers follow later.
    /// </summary>
    public const string achievement_big_spender_ii = "ACHIEVEMENT_ID_BIG_SPENDER_II";
    /// <summary>
    /// business_as_usual starts with _iii; base and _ii follow later.
    /// </summary>
    public const string achievement_business_as_usual_iii = "ACHIEVEMENT_ID_BUSINESS_AS_USUAL_III";
    /// <summary>
    /// extreme_collector starts with _ii; _iii and base follow later.
    /// </summary>
    public const string achievement_extreme_collector_ii = "ACHIEVEMENT_ID_EXTREME_COLLECTOR_II";
    /// <summary>
    /// quest_artist starts with _iii; base and _ii follow later.
    /// </summary>
    public const string achievement_quest_artist_iii = "ACHIEVEMENT_ID_QUEST_ARTIST_III";
    /// <summary>
    /// stocking_up starts with _iii; base and _ii follow later.
    /// </summary>
    public const string achievement_stocking_up_iii = "ACHIEVEMENT_ID_STOCKING_UP_III";
    /// <summary>
    /// tourism_expert starts with _ii; _iii and base follow later.
    /// </summary>
    public const string achievement_tourism_expert_ii = "ACHIEVEMENT_ID_TOURISM_EXPERT_II";
    /// <summary>
    /// tax_collector starts with its base tier; _ii and _iii follow later.
    /// </summary>
    public const string achievement_tax_collector = "ACHIEVEMENT_ID_TAX_COLLECTOR";
    /// <summary>
    /// traditional_city starts with its base tier; _iii and _ii follow later.
    /// </summary>
    public const string achievement_traditional_city = "ACHIEVEMENT_ID_TRADITIONAL_CITY";
    /// <summary>
    /// famous_city starts with its base tier; _iii and _ii follow later.
    /// </summary>
    public const string achievement_famous_city = "ACHIEVEMENT_ID_FAMOUS_CITY";
    /// <summary>
    /// capacity_manager starts with _ii; base and _iii follow later.
    /// </summary>
    public const string achievement_capacity_manager_ii = "ACHIEVEMENT_ID_CAPACITY_MANAGER_II";
    /// <summary>
    /// the_future_is_now starts with _iii; base and _ii follow later.
    /// </summary>
    public const string achievement_the_future_is_now_iii = "ACHIEVEMENT_ID_THE_FUTURE_IS_NOW_III";
    /// <summary>
    /// problem_solver starts with _iii; base and _ii follow later.
    /// </summary>
    public const string achievement_problem_solver_iii = "ACHIEVEMENT_ID_PROBLEM_SOLVER_III";
    /// <summary>
    /// bustling_city starts with its base tier; _iii and _ii follow later.
    /// </summary>
    public const string achievement_bustling_city = "ACHIEVEMENT_ID_BUSTLING_CITY";
    /// <summary>
    /// shopaholic starts with _ii; base and _iii follow later.
    /// </summary>
    public const string achievement_shopaholic_ii = "ACHIEVEMENT_ID_SHOPAHOLIC_II";
    public const string achievement_capacity_manager = "ACHIEVEMENT_ID_CAPACITY_MANAGER";
    /// <summary>
    /// market_genius starts with _ii; base and _iii follow later.
    /// </summary>
    public const string achievement_market_genius_ii = "ACHIEVEMENT_ID_MARKET_GENIUS_II";
    /// <summary>
    /// elite_neighborhood starts with _iii; base and _ii follow later.
    /// </summary>
    public const string achievement_elite_neighborhood_iii = "ACHIEVEMENT_ID_ELITE_NEIGHBORHOOD_III";
    /// <summary>
    /// material_overload starts with _iii; base and _ii follow later.
    /// </summary>
    public const string achievement_material_overload_iii = "ACHIEVEMENT_ID_MATERIAL_OVERLOAD_III";
    /// <summary>
    /// instant_builder starts with its base tier; _ii and _iii follow later.
    /// </summary>
    public const string achievement_instant_builder = "ACHIEVEMENT_ID_INSTANT_BUILDER";
    public const string achievement_the_future_is_now = "ACHIEVEMENT_ID_THE_FUTURE_IS_NOW";
    public const string achievement_problem_solver = "ACHIEVEMENT_ID_PROBLEM_SOLVER";
    /// <summary>
    /// landmark_empire starts with its base tier; _ii and _iii follow later.
    /// </summary>
    public const string achievement_landmark_empire = "ACHIEVEMENT_ID_LANDMARK_EMPIRE";
    public const string achievement_bustling_city_iii = "ACHIEVEMENT_ID_BUSTLING_CITY_III";
    /// <summary>
    /// expanding_city starts with _iii; _ii and base follow later.
    /// </summary>
    public const string achievement_expanding_city_iii = "ACHIEVEMENT_ID_EXPANDING_CITY_III";
    public const string achievement_material_overload = "ACHIEVEMENT_ID_MATERIAL_OVERLOAD";
    public const string achievement_city_of_stars_iii = "ACHIEVEMENT_ID_CITY_OF_STARS_III";
    /// <summary>
    /// upgrade_expert starts with _ii; _iii and base follow later.
    /// </summary>
    public const string achievement_upgrade_expert_ii = "ACHIEVEMENT_ID_UPGRADE_EXPERT_II";
    /// <summary>
    /// city_planner starts with _ii; base and _iii follow later.
    /// </summary>
    public const string achievement_city_planner_ii = "ACHIEVEMENT_ID_CITY_PLANNER_II";
    public const string achievement_shopaholic = "ACHIEVEMENT_ID_SHOPAHOLIC";
    /// <summary>
    /// diplomatic_city starts with _ii; _iii and base follow later.
    /// </summary>
    public const string achievement_diplomatic_city_ii = "ACHIEVEMENT_ID_DIPLOMATIC_CITY_II";
    public const string achievement_tourism_expert_iii = "ACHIEVEMENT_ID_TOURISM_EXPERT_III";
    public const string achievement_instant_builder_ii = "ACHIEVEMENT_ID_INSTANT_BUILDER_II";
    public const string achievement_famous_city_iii = "ACHIEVEMENT_ID_FAMOUS_CITY_III";
    public const string achievement_material_overload_ii = "ACHIEVEMENT_ID_MATERIAL_OVERLOAD_II";
    public const string achievement_elite_neighborhood = "ACHIEVEMENT_ID_ELITE_NEIGHBORHOOD";
    public const string achievement_extreme_collector_iii = "ACHIEVEMENT_ID_EXTREME_COLLECTOR_III";
    public const string achievement_city_of_stars_ii = "ACHIEVEMENT_ID_CITY_OF_STARS_II";
    /// <summary>
    /// city_of_commerce starts with _ii; _iii and base follow later.
    /// </summary>
    public const string achievement_city_of_commerce_ii = "ACHIEVEMENT_ID_CITY_OF_COMMERCE_II";
    /// <summary>
    /// mayor_architect starts with _ii; _iii and base follow later.
    /// </summary>
    public const string achievement_mayor_architect_ii = "ACHIEVEMENT_ID_MAYOR_ARCHITECT_II";
    public const string achievement_business_as_usual = "ACHIEVEMENT_ID_BUSINESS_AS_USUAL";
    public const string achievement_tourism_expert = "ACHIEVEMENT_ID_TOURISM_EXPERT";
    public const string achievement_landmark_empire_ii = "ACHIEVEMENT_ID_LANDMARK_EMPIRE_II";
    public const string achievement_city_planner = "ACHIEVEMENT_ID_CITY_PLANNER";
    public const string achievement_big_spender = "ACHIEVEMENT_ID_BIG_SPENDER";
    public const string achievement_problem_solver_ii = "ACHIEVEMENT_ID_PROBLEM_SOLVER_II";
    public const string achievement_tax_collector_ii = "ACHIEVEMENT_ID_TAX_COLLECTOR_II";
    public const string achievement_traditional_city_iii = "ACHIEVEMENT_ID_TRADITIONAL_CITY_III";
    public const string achievement_shopaholic_iii = "ACHIEVEMENT_ID_SHOPAHOLIC_III";
    public const string achievement_market_genius = "ACHIEVEMENT_ID_MARKET_GENIUS";
    public const string achievement_quest_artist = "ACHIEVEMENT_ID_QUEST_ARTIST";
    public const string achievement_landmark_empire_iii = "ACHIEVEMENT_ID_LANDMARK_EMPIRE_III";
    public const string achievement_bustling_city_ii = "ACHIEVEMENT_ID_BUSTLING_CITY_II";
    public const string achievement_market_genius_iii = "ACHIEVEMENT_ID_MARKET_GENIUS_III";
    /// <summary>
    /// home_creator starts with _ii; _iii and base follow later.
    /// </summary>
    public const string achievement_home_creator_ii = "ACHIEVEMENT_ID_HOME_CREATOR_II";
    public const string achievement_upgrade_expert_iii = "ACHIEVEMENT_ID_UPGRADE_EXPERT_III";
    public const string achievement_quest_artist_ii = "ACHIEVEMENT_ID_QUEST_ARTIST_II";
    public const string achievement_traditional_city_ii = "ACHIEVEMENT_ID_TRADITIONAL_CITY_II";
    /// <summary>
    /// port_expert starts with its base tier; _iii and _ii follow later.
    /// </summary>
    public const string achievement_port_expert = "ACHIEVEMENT_ID_PORT_EXPERT";
    public const string achievement_extreme_collector = "ACHIEVEMENT_ID_EXTREME_COLLECTOR";
    public const string achievement_mayor_architect_iii = "ACHIEVEMENT_ID_MAYOR_ARCHITECT_III";
    public const string achievement_stocking_up = "ACHIEVEMENT_ID_STOCKING_UP";
    public const string achievement_business_as_usual_ii = "ACHIEVEMENT_ID_BUSINESS_AS_USUAL_II";
    public const string achievement_elite_neighborhood_ii = "ACHIEVEMENT_ID_ELITE_NEIGHBORHOOD_II";
    public const string achievement_city_of_commerce_iii = "ACHIEVEMENT_ID_CITY_OF_COMMERCE_III";
    public const string achievement_expanding_city_ii = "ACHIEVEMENT_ID_EXPANDING_CITY_II";
    public const string achievement_big_spender_iii = "ACHIEVEMENT_ID_BIG_SPENDER_III";
    public const string achievement_the_future_is_now_ii = "ACHIEVEMENT_ID_THE_FUTURE_IS_NOW_II";
    public const string achievement_instant_builder_iii = "ACHIEVEMENT_ID_INSTANT_BUILDER_III";
    /// <summary>
    /// small_shop_empire starts with _iii; base and _ii follow later.
    /// </summary>
    public const string achievement_small_shop_empire_iii = "ACHIEVEMENT_ID_SMALL_SHOP_EMPIRE_III";
    public const string achievement_port_expert_iii = "ACHIEVEMENT_ID_PORT_EXPERT_III";
    public const string achievement_city_of_commerce = "ACHIEVEMENT_ID_CITY_OF_COMMERCE";
    /// <summary>
    /// innovative_mayor starts with _ii; base and _iii follow later.
    /// </summary>
    public const string achievement_innovative_mayor_ii = "ACHIEVEMENT_ID_INNOVATIVE_MAYOR_II";
    public const string achievement_diplomatic_city_iii = "ACHIEVEMENT_ID_DIPLOMATIC_CITY_III";
    public const string achievement_innovative_mayor = "ACHIEVEMENT_ID_INNOVATIVE_MAYOR";
    public const string achievement_mayor_architect = "ACHIEVEMENT_ID_MAYOR_ARCHITECT";
    /// <summary>
    /// top_destination starts with _iii; base and _ii follow later.
    /// </summary>
    public const string achievement_top_destination_iii = "ACHIEVEMENT_ID_TOP_DESTINATION_III";
    public const string achievement_top_destination = "ACHIEVEMENT_ID_TOP_DESTINATION";
    public const string achievement_tax_collector_iii = "ACHIEVEMENT_ID_TAX_COLLECTOR_III";
    public const string achievement_upgrade_expert = "ACHIEVEMENT_ID_UPGRADE_EXPERT";
    public const string achievement_capacity_manager_iii = "ACHIEVEMENT_ID_CAPACITY_MANAGER_III";
    public const string achievement_innovative_mayor_iii = "ACHIEVEMENT_ID_INNOVATIVE_MAYOR_III";
    public const string achievement_home_creator_iii = "ACHIEVEMENT_ID_HOME_CREATOR_III";
    public const string achievement_expanding_city = "ACHIEVEMENT_ID_EXPANDING_CITY";
    public const string achievement_diplomatic_city = "ACHIEVEMENT_ID_DIPLOMATIC_CITY";
    public const string achievement_home_creator = "ACHIEVEMENT_ID_HOME_CREATOR";
    public const string achievement_city_planner_iii = "ACHIEVEMENT_ID_CITY_PLANNER_III";
    public const string achievement_top_destination_ii = "ACHIEVEMENT_ID_TOP_DESTINATION_II";
    public const string achievement_famous_city_ii = "ACHIEVEMENT_ID_FAMOUS_CITY_II";
    public const string achievement_stocking_up_ii = "ACHIEVEMENT_ID_STOCKING_UP_II";
    public const string achievement_small_shop_empire = "ACHIEVEMENT_ID_SMALL_SHOP_EMPIRE";
    public const string achievement_small_shop_empire_ii = "ACHIEVEMENT_ID_SMALL_SHOP_EMPIRE_II";
    public const string achievement_port_expert_ii = "ACHIEVEMENT_ID_PORT_EXPERT_II";
}
