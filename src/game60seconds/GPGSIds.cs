/*
 * Defines a flat set of public string constants, each one named with either an achievement_ or a
 * leaderboard_ prefix. The class has no methods and no mutable state, so nothing runs here and no
 * call order matters. The only thing other code can do with it is read these values, either by
 * name or by reflection over its fields.
 */
namespace game60seconds {
/// <summary>
/// Being static, the class cannot be instantiated or subclassed, so its members are reached only as
/// GPGSIds.name. The entries are not sorted, and the two prefixes are mixed together throughout the
/// list, so look an entry up by its name, not by its position.
/// </summary>
public static class GPGSIds {
    /// <summary>
    /// Leaderboards and achievements share this one list, and only the prefix on each name tells
    /// them apart. No separate collection of either kind exists, so code that wants only one kind
    /// has to filter the fields by prefix.
    /// </summary>
    public const string leaderboard_holidays = "<LEADERBOARD_HOLIDAYS_ID>";
    public const string achievement_new_order = "<ACHIEVEMENT_NEW_ORDER_ID>";
    public const string achievement_what_goes_around = "<ACHIEVEMENT_WHAT_GOES_AROUND_ID>";
    public const string leaderboard_matryoshka = "<LEADERBOARD_MATRYOSHKA_ID>";
    public const string achievement_enigma = "<ACHIEVEMENT_ENIGMA_ID>";
    public const string achievement_pro_gamer = "<ACHIEVEMENT_PRO_GAMER_ID>";
    public const string achievement_souper = "<ACHIEVEMENT_SOUPER_ID>";
    public const string achievement_enola_gay = "<ACHIEVEMENT_ENOLA_GAY_ID>";
    public const string achievement_pacifist = "<ACHIEVEMENT_PACIFIST_ID>";
    public const string achievement_challenger = "<ACHIEVEMENT_CHALLENGER_ID>";
    public const string achievement_rescue_time = "<ACHIEVEMENT_RESCUE_TIME_ID>";
    public const string achievement_dead_hand = "<ACHIEVEMENT_DEAD_HAND_ID>";
    public const string leaderboard_timmys_scout_camp = "<LEADERBOARD_TIMMYS_SCOUT_CAMP_ID>";
    /// <summary>
    /// The part after the prefix is a number here. That is still a legal C# identifier, because the
    /// name begins with the prefix; an identifier cannot begin with a digit.
    /// </summary>
    public const string achievement_216 = "<ACHIEVEMENT_216_ID>";
    public const string leaderboard_die_for_valhalla = "<LEADERBOARD_DIE_FOR_VALHALLA_ID>";
    public const string achievement_family_guy = "<ACHIEVEMENT_FAMILY_GUY_ID>";
    public const string achievement_cat_lady = "<ACHIEVEMENT_CAT_LADY_ID>";
    public const string achievement_miracle = "<ACHIEVEMENT_MIRACLE_ID>";
    public const string leaderboard_pumpkin_spice_soup = "<LEADERBOARD_PUMPKIN_SPICE_SOUP_ID>";
    public const string achievement_the_dark_side = "<ACHIEVEMENT_THE_DARK_SIDE_ID>";
    public const string leaderboard_trappers_delight = "<LEADERBOARD_TRAPPERS_DELIGHT_ID>";
    public const string achievement_naysayer = "<ACHIEVEMENT_NAYSAYER_ID>";
    public const string leaderboard_longest_survival = "<LEADERBOARD_LONGEST_SURVIVAL_ID>";
    public const string leaderboard_babysitter = "<LEADERBOARD_BABYSITTER_ID>";
    public const string leaderboard_siberian_wasteland = "<LEADERBOARD_SIBERIAN_WASTELAND_ID>";
    public const string achievement_prepper = "<ACHIEVEMENT_PREPPER_ID>";
    /// <summary>
    /// Both an achievement_ and a leaderboard_ constant end in the same word here. Searching by
    /// that word alone therefore returns both, and only the prefix separates them.
    /// </summary>
    public const string achievement_holidays = "<ACHIEVEMENT_HOLIDAYS_ID>";
    public const string achievement_raining_cats_and_dogs = "<ACHIEVEMENT_RAINING_CATS_AND_DOGS_ID>";
    public const string achievement_bughunter = "<ACHIEVEMENT_BUGHUNTER_ID>";
    public const string achievement_gotta_get_em_all = "<ACHIEVEMENT_GOTTA_GET_EM_ALL_ID>";
    public const string achievement_yes_man = "<ACHIEVEMENT_YES_MAN_ID>";
    public const string achievement_not_alone = "<ACHIEVEMENT_NOT_ALONE_ID>";
    public const string achievement_dawkins_residence = "<ACHIEVEMENT_DAWKINS_RESIDENCE_ID>";
    public const string achievement_men_in_black = "<ACHIEVEMENT_MEN_IN_BLACK_ID>";
    public const string achievement_feline_domination = "<ACHIEVEMENT_FELINE_DOMINATION_ID>";
    public const string achievement_a_new_hope = "<ACHIEVEMENT_A_NEW_HOPE_ID>";
    public const string achievement_no_stone_unturned = "<ACHIEVEMENT_NO_STONE_UNTURNED_ID>";
    public const string leaderboard_honeymoon = "<LEADERBOARD_HONEYMOON_ID>";
    public const string achievement_fair_exchange = "<ACHIEVEMENT_FAIR_EXCHANGE_ID>";
    public const string achievement_one_way_ticket = "<ACHIEVEMENT_ONE_WAY_TICKET_ID>";
    public const string achievement_soup_can_into_space = "<ACHIEVEMENT_SOUP_CAN_INTO_SPACE_ID>";
    public const string achievement_be_prepared = "<ACHIEVEMENT_BE_PREPARED_ID>";
    /// <summary>
    /// Each value is a compile-time literal. So these fields, unlike static readonly ones, can be
    /// used as case labels in a switch statement, as attribute arguments, or as default parameter
    /// values.
    /// </summary>
    public const string leaderboard_year_of_the_dog = "<LEADERBOARD_YEAR_OF_THE_DOG_ID>";
    public const string achievement_danger_zone = "<ACHIEVEMENT_DANGER_ZONE_ID>";
    public const string achievement_tora_tora_tora = "<ACHIEVEMENT_TORA_TORA_TORA_ID>";
    public const string achievement_mad_hatter = "<ACHIEVEMENT_MAD_HATTER_ID>";
    public const string achievement_manhattan_project = "<ACHIEVEMENT_MANHATTAN_PROJECT_ID>";
    public const string achievement_lumbersexual = "<ACHIEVEMENT_LUMBERSEXUAL_ID>";
    public const string achievement_new_species = "<ACHIEVEMENT_NEW_SPECIES_ID>";
    public const string achievement_unbreakable = "<ACHIEVEMENT_UNBREAKABLE_ID>";
    public const string leaderboard_soup_hot = "<LEADERBOARD_SOUP_HOT_ID>";
    public const string achievement_cuckoos_nest = "<ACHIEVEMENT_CUCKOOS_NEST_ID>";
    public const string achievement_out_of_the_bag = "<ACHIEVEMENT_OUT_OF_THE_BAG_ID>";
    public const string achievement_this_is_the_end = "<ACHIEVEMENT_THIS_IS_THE_END_ID>";
    public const string achievement_i_will_survive = "<ACHIEVEMENT_I_WILL_SURVIVE_ID>";
    public const string achievement_disco_roach = "<ACHIEVEMENT_DISCO_ROACH_ID>";
    public const string achievement_duck_and_cover = "<ACHIEVEMENT_DUCK_AND_COVER_ID>";
    public const string achievement_survivalist = "<ACHIEVEMENT_SURVIVALIST_ID>";
    public const string achievement_last_man_standing = "<ACHIEVEMENT_LAST_MAN_STANDING_ID>";
    /// <summary>
    /// Each field is a separate const, so the compiler does not check that two values are
    /// different. If two names held the same string, they would be equal at every use, and nothing
    /// here would report it.
    /// </summary>
    public const string leaderboard_nuclear_winter = "<LEADERBOARD_NUCLEAR_WINTER_ID>";
    public const string achievement_home_sweet_home = "<ACHIEVEMENT_HOME_SWEET_HOME_ID>";
    public const string leaderboard_beren_style = "<LEADERBOARD_BEREN_STYLE_ID>";
    public const string achievement_konrad_style = "<ACHIEVEMENT_KONRAD_STYLE_ID>";
    public const string leaderboard_most_supplies_collected = "<LEADERBOARD_MOST_SUPPLIES_COLLECTED_ID>";
    public const string leaderboard_mr_roboto = "<LEADERBOARD_MR_ROBOTO_ID>";
    public const string achievement_a_gift = "<ACHIEVEMENT_A_GIFT_ID>";
    public const string achievement_friend_in_need = "<ACHIEVEMENT_FRIEND_IN_NEED_ID>";
    public const string achievement_all_thumbs = "<ACHIEVEMENT_ALL_THUMBS_ID>";
    public const string achievement_atomic_drill = "<ACHIEVEMENT_ATOMIC_DRILL_ID>";
    public const string achievement_unplugged = "<ACHIEVEMENT_UNPLUGGED_ID>";
    public const string achievement_girl_power = "<ACHIEVEMENT_GIRL_POWER_ID>";
    /// <summary>
    /// A change to this list affects callers in different ways. Renaming or removing a constant
    /// breaks every caller that names it, and the error shows at compile time. Changing only a
    /// value is different: const values are copied into each call site when compiled, so another
    /// assembly keeps the old string until it is rebuilt.
    /// </summary>
    public const string achievement_liberation = "<ACHIEVEMENT_LIBERATION_ID>";
}
}
