using Godot;
using System;
using SOLNORIA;

public partial class BELVORIA_Team : Node
{
	/// <summary>
	/// Apart from PRIVATE_secret_mission_0_data_string, every Observable field below starts as null
	/// until it is assigned. Any use before that assignment dereferences null.
	/// </summary>
	private ObservableBool PRIVATE_is_my_turn; //if it is this team's Turn
    private ObservableInt PRIVATE_deployable_troops; //the number of troops this Team can deploy during DEPLOYING_TROOPS
    private ObservableString PRIVATE_start_of_game_troop_distribution; //where and how many troops the user receives at the start of the game
    private ObservableInt PRIVATE_start_of_game_n_capitals; //how many capitals the user receives at the start of the game
    private ObservableInt PRIVATE_team_ID; //The Team ID for this Team
    private ObservableBool PRIVATE_is_local_Team; //if it is local
    private ObservableFloat PRIVATE_turn_length; //this Team's turn length
	private ObservableFloat PRIVATE_end_turn_timestamp; //this Team's turn end timestamp
	private ObservableString PRIVATE_current_turn_state; //this Team's current turnState
	private ObservableInt PRIVATE_required_capital_placements; //the number of capitals we need to place via rpcs
	private ObservableBool PRIVATE_allow_move_through_ally_Tiles; //allow user to move into ally Tiles
	private ObservableInt PRIVATE_defeated_index; //the resource index for the defeated sound
	private ObservableInt PRIVATE_killer_ID; //the Team ID of the opponent who killed us

	/// <summary>
	/// This counter and PRIVATE_placed_capital_this_turn are tracked per turn, as their names say,
	/// unlike PRIVATE_n_captures_last_turn.
	/// </summary>
	private ObservableInt PRIVATE_n_captures_this_turn;
	private ObservableBool PRIVATE_placed_capital_this_turn;
	private ObservableIntList PRIVATE_territory_card_IDs; //store the territory card IDs that this user has
	/// <summary>
	/// PRIVATE_capture_start_ID and PRIVATE_capture_end_ID form an ordered pair of Tile IDs: the
	/// first capture and the second capture of ATTACKING.
	/// </summary>
	private ObservableInt PRIVATE_capture_start_ID; //the Tile ID of the FIRST Tile we captured during ATTACKING
	private ObservableInt PRIVATE_capture_end_ID; //the Tile ID of the SECOND Tile we captured during ATTACKING
	private ObservableBool PRIVATE_allow_deploy_to_ally_Tiles; //allow user to deploy to ally Tiles
	private ObservableString PRIVATE_alliance_string; //the alliance string of this Team
	private ObservableInt PRIVATE_capital_troop_generation; //the number of new troops to generate per turn for Capitals
	private ObservableBool PRIVATE_enable_fow; //fog of war mode
	private ObservableBool PRIVATE_central_command; //If checked, capital always gives slightly more deployable troops per turn.
	private ObservableBool PRIVATE_allow_placeCapital_to_ally_Tiles; //allow user to place capitals on ally tiles
	private ObservableClasses_VariableFinder PRIVATE_my_lobby_variables;
	/// <summary>
	/// This is a plain public bool rather than an Observable wrapper, so changing it notifies no
	/// observers. It defaults to false.
	/// </summary>
	public bool debugging; //Enable debugging
	private ObservableFloat PRIVATE_capture_increment; //less than 1 to increment a Capital by 1 more easily
	private ObservableFloat PRIVATE_useItem_increment; //less than 1 to use an Item by 1 more easily
	private ObservableFloat PRIVATE_trade_increment; //less than 1 to trade by 1 more easily
	private ObservableInt PRIVATE_propaganda_strength; //Increment the card generation by this much
	private ObservableBool PRIVATE_is_winner; //Is this Team the winner of the game
	private ObservableInt PRIVATE_assassin_target_id; //the assassin Team selects one other victim on SOG_SECRET_MISSION
	private ObservableBool PRIVATE_use_assassin_mode; //whether assassin mode is used
	private ObservableInt PRIVATE_warlord_generation; //Capital generation for the AI
	private ObservableInt PRIVATE_sog_n_warlords; //the number of warlords
	private ObservableBool PRIVATE_unforeseen_consequences; //Random Tiles become neutral at SOG
	private ObservableInt PRIVATE_trade_in_generation; //generate this many bonus troops upon playing a 3-of-a-kind combo
	/// <summary>
	/// Each per-turn cap here is paired with its own counter: PRIVATE_n_fortifies_this_turn for
	/// fortifies, and PRIVATE_n_captures_this_turn for captures.
	/// </summary>
	private ObservableInt PRIVATE_max_n_fortifies_per_turn; //the maximum number of Fortifications the user can perform this Turn
	private ObservableInt PRIVATE_n_fortifies_this_turn; //the number of fortifications this turn
	private ObservableInt PRIVATE_max_n_captures_per_turn; //the maximum number of captures the use can perform this turn
	private ObservableBool PRIVATE_enable_dense_fow; //no authority over other Teams' Tiles whatsoever
	private ObservableBool PRIVATE_share_vision_with_allies; //allies will have common vision
	private ObservableString PRIVATE_shop_prices_string; //the shop prices for this user
	private ObservableStringList PRIVATE_purchased_items; //the items that we purchased
	private ObservableInt PRIVATE_shop_credits; //the number of shop credits available
	private ObservableInt PRIVATE_start_of_turn_shop_credit_generation; //at start of every turn, get this many shop credits
	private ObservableInt PRIVATE_shop_credit_reward_for_killing_other; //how many shop credits should we get when we eliminate one other opponent
	private ObservableInt PRIVATE_airstrike_damage; //How many troops to remove for each Tile that share a share border with the 'selected tile' that is neutral or enemy owned
	private ObservableInt PRIVATE_landmine_damage; //How many troops to remove for each troop that passes through a landmine
	private ObservableIntList PRIVATE_landmine_IDs; //The Tile IDs that have a landmine on it
	private ObservableBool PRIVATE_is_royalty;
    private ObservableInt PRIVATE_max_n_cards; //maximum number of cards per player
	/// <summary>
	/// This flag is kept per turn, alongside the other this-turn state.
	/// </summary>
	private ObservableBool PRIVATE_has_called_calculateTroopGeneration_this_turn;
	private ObservableFloat PRIVATE_spoils_of_war_probability;
	private ObservableBool PRIVATE_allow_fixed_trade_in;
	private ObservableInt PRIVATE_credit_to_troop_exchange_rate;
	private ObservableInt PRIVATE_troop_to_credit_exchange_rate;
	private ObservableInt PRIVATE_technology_credits;
	private ObservableString PRIVATE_technology_costs_string;
	private ObservableStringList PRIVATE_purchased_technologies;
	private ObservableInt PRIVATE_troop_to_technology_exchange_rate;
	private ObservableInt PRIVATE_mercenary_troop_value;
	private ObservableInt PRIVATE_secret_mission_ID;
	private ObservableBool PRIVATE_assign_secret_mission_at_SOG;
	/// <summary>
	/// This is the only Observable field given a value where it is declared, so it never starts
	/// null. Assigning a string literal here compiles only because ObservableString accepts an
	/// implicit conversion from string.
	/// </summary>
	private ObservableString PRIVATE_secret_mission_0_data_string = "";
	/// <summary>
	/// The configured length is a whole number of seconds, while the remaining time is a float, so
	/// it can hold fractions of a second.
	/// </summary>
	private ObservableInt PRIVATE_chess_clock_length_seconds;
	private ObservableFloat PRIVATE_remaining_chess_clock_seconds;
	private ObservableBool PRIVATE_is_defeated;
	private ObservableInt PRIVATE_default_generation_dividor;
	private ObservableInt PRIVATE_default_generation_k;
	private ObservableInt PRIVATE_max_generation;
	private ObservableInt PRIVATE_min_generation;
	private ObservableFloat PRIVATE_bonus_generation_multiplier;
	private ObservableBool PRIVATE_enable_catchup_generation;
	private ObservableInt PRIVATE_catchup_generation_dividor;
	private ObservableFloat PRIVATE_momentum_generation_multiplier;
	private ObservableInt PRIVATE_n_captures_last_turn;
	private ObservableInt PRIVATE_random_generation_min;
	private ObservableInt PRIVATE_random_generation_max;
	private ObservableInt PRIVATE_dice_generation_n; //generate capital troop generation by rolling a k sided dice n times
	private ObservableBool PRIVATE_allow_attack_self;
	private ObservableBool PRIVATE_allow_attack_ally_Tiles;
	/// <summary>
	/// Together these four fields give one fixed reward for each 3-of-a-kind set and one for a set
	/// of all 3.
	/// </summary>
	private ObservableInt PRIVATE_fixed_trade_reward_3_infanty;
	private ObservableInt PRIVATE_fixed_trade_reward_3_cavalry;
	private ObservableInt PRIVATE_fixed_trade_reward_3_artillary;
	private ObservableInt PRIVATE_fixed_trade_reward_all_3;
	/// <summary>
	/// The progressive and geometric trade-in modes each keep their own trade counter and their own
	/// shared-mode flag.
	/// </summary>
	private ObservableInt PRIVATE_n_progressive_trades;
	private ObservableString PRIVATE_progressive_start_string;
	private ObservableInt PRIVATE_progressive_increment;
	private ObservableBool PRIVATE_allow_progressive_trade_in;
	private ObservableBool PRIVATE_shared_progressive_mode;
	private ObservableFloat PRIVATE_geometric_trade_a0;
	private ObservableFloat PRIVATE_geometric_trade_r;
	private ObservableInt PRIVATE_n_geometric_trades;
	private ObservableBool PRIVATE_allow_geometric_trade_in;
	private ObservableBool PRIVATE_shared_geometric_mode;
	/// <summary>
	/// Nuke kill percentages are kept apart for capital and non-capital Tiles, so the two can be
	/// set independently.
	/// </summary>
	private ObservableFloat PRIVATE_nuke_kill_percentage_non_capital;
	private ObservableFloat PRIVATE_nuke_kill_percentage_on_capital;
	/// <summary>
	/// Each victory condition has its own float percentage threshold.
	/// </summary>
	private ObservableFloat PRIVATE_world_domination_victory_percentage;
	private ObservableFloat PRIVATE_capital_conquest_victory_percentage;
	private ObservableFloat PRIVATE_flag_conquest_victory_percentage;
	private ObservableBool PRIVATE_shared_victory;
	private ObservableInt PRIVATE_fixed_attrition_threshold;
	private ObservableInt PRIVATE_fixed_attrition;
}
