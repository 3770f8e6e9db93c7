/*
 * Exposes a team's game state as read-only accessors over PRIVATE_ observable fields and adds
 * derived queries such as owned tiles, placement candidates, victory thresholds and allies.
 * _EnterTree registers the team in all_instances and forwards updates of several observables to
 * static events, so listeners need not subscribe to each team. The shop runs canPurchaseItem, then
 * TRY_purchaseItem, then purchaseItem, with prices read from a comma-separated string that
 * parallels the item list. startTurn resets per-turn counters, grants credits and warlord troops
 * and tries to enter the deploy state. Card trades end in tradeInCards, and alliances are kept as
 * comma-separated team IDs.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

using static GlobalFunctions;

public partial class SBMFR_Team : Node
{
	/// <summary>
	/// Each static event passes the team whose observable changed; the forwarding handlers that
	/// raise them are attached in _EnterTree.
	/// </summary>
	public static event Action<SBMFR_Team> OnVariableUpdate_deployable_troops_STATIC; 
	public static event Action<SBMFR_Team> OnVariableUpdate_purchased_items_STATIC; 
	public static event Action<SBMFR_Team> OnVariableUpdate_alliance_string_STATIC;
	public static event Action<SBMFR_Team> OnVariableUpdate_purchased_technologies_STATIC;

	// INIT START ==================================================================================================================================
	public ObservableClasses_VariableFinder my_lobby_variables
	{
		get => PRIVATE_my_lobby_variables;
	}
	/// <summary>
	/// Scans all_instances in order and returns the first team flagged as local, or null when none
	/// is flagged.
	/// </summary>
	public static SBMFR_Team local_Team
	{
		get
		{
			foreach (SBMFR_Team instance in all_instances)
			{
				if (instance.PRIVATE_is_local_Team == true)
				{
					return instance;
				}
			}
			return null;
		}
	}

	public ObservableBool is_defeated
	{
		get => PRIVATE_is_defeated;
	}
	public ObservableInt chess_clock_length_seconds
	{
		get => PRIVATE_chess_clock_length_seconds;
	}
	public ObservableFloat remaining_chess_clock_seconds
	{
		get => PRIVATE_remaining_chess_clock_seconds;
	}
	public ObservableInt deployable_troops
	{
		get => PRIVATE_deployable_troops;
	}
	public ObservableInt team_ID
	{
		get => PRIVATE_team_ID;
	}
	public ObservableBool is_local_Team
	{
		get => PRIVATE_is_local_Team;
	}
	public ObservableString start_of_game_troop_distribution
	{
		get => PRIVATE_start_of_game_troop_distribution;
	}
	public StandardMaterial3D my_Material
	{
		// The team ID is used directly to look up the material, so it must be a valid index or key
		// into team_materials.
		get => SBMFR.instance.team_materials[PRIVATE_team_ID];
	}
	public ObservableBool is_my_turn
	{
		get => PRIVATE_is_my_turn;
	}
	public ObservableFloat end_turn_timestamp
	{
		get => PRIVATE_end_turn_timestamp;
	}
	public ObservableFloat turn_length
	{
		get => PRIVATE_turn_length;
	}
	public ObservableString current_turn_state
	{
		get => PRIVATE_current_turn_state;
	}
	public List<SBMFR_Tile> my_Tiles
	{
		get
		{
			// Rebuilt on every access by filtering all tiles on a matching team ID, so a loop that
			// reads it repeatedly pays a full scan each time. The returned list is new, and
			// editing it changes no tile.
			return SBMFR_Tile.all_instances_as_SBMFR.Where(x => x.my_Team_ID.value == team_ID.value).ToList();
		}
	}
	public List<SBMFR_Tile> capital_candidates
	{
		// The turn-state check is skipped, so this lists tiles that meet the placement rules
		// whatever the current turn state is.
		get => SBMFR_Tile.all_instances_as_SBMFR.Where(x => canPlaceCapital(x, _ignore_turn_state_check: true)).ToList();
	}
	public List<SBMFR_Tile> deploy_candidates
	{
		// As with capital_candidates, the turn state is ignored and only the deploy rules filter
		// the tiles.
		get => SBMFR_Tile.all_instances_as_SBMFR.Where(x => canDeploy(x, _ignore_turn_state_check: true)).ToList();
	}
	public ObservableInt required_capital_placements
	{
		get => PRIVATE_required_capital_placements;
	}
	public ObservableBool allow_move_through_ally_Tiles
	{
		get => PRIVATE_allow_move_through_ally_Tiles;
	}

	public ObservableInt defeated_index 
	{
		get => PRIVATE_defeated_index;
	}
	public ObservableInt killer_ID
	{
		get => PRIVATE_killer_ID;
	}
	public ObservableInt n_captures_this_turn
	{
		get => PRIVATE_n_captures_this_turn;
	}
	public ObservableBool placed_capital_this_turn
	{
		get => PRIVATE_placed_capital_this_turn;
	}
	public ObservableInt start_of_game_n_capitals
	{
		get => PRIVATE_start_of_game_n_capitals;
	}
	public ObservableIntList territory_card_IDs
	{
		get => PRIVATE_territory_card_IDs;
	}
	public ObservableInt trade_reward_fixed_3_infantry
	{
		get => PRIVATE_fixed_trade_reward_3_infanty;
	}
	public ObservableInt trade_reward_fixed_3_cavalry
	{
		get => PRIVATE_fixed_trade_reward_3_cavalry;
	}
	public ObservableInt trade_reward_fixed_3_artillary
	{
		get => PRIVATE_fixed_trade_reward_3_artillary;
	}
	public ObservableInt trade_reward_fixed_all_3
	{
		get => PRIVATE_fixed_trade_reward_all_3;
	}
	public ObservableInt n_progressive_trades
	{
		get => PRIVATE_n_progressive_trades;
	}
	public ObservableString progressive_trade_start_string
	{
		get => PRIVATE_progressive_start_string;
	}
	public ObservableInt progressive_trade_increment
	{
		get => PRIVATE_progressive_increment;
	}
	public ObservableBool allow_deploy_to_ally_Tiles
	{
		get => PRIVATE_allow_deploy_to_ally_Tiles;
	}
	public ObservableBool allow_attack_ally_Tiles
	{
		get => PRIVATE_allow_attack_ally_Tiles;
	}
	public ObservableString alliance_string
	{
		get => PRIVATE_alliance_string;
	}
    public ObservableInt capital_troop_generation
    {
        get => PRIVATE_capital_troop_generation;
    }
	public ObservableBool central_command
	{
		get => PRIVATE_central_command;
	}
	public ObservableBool enable_fow
	{
		get => PRIVATE_enable_fow;
	}
	public ObservableBool shared_progressive_mode
	{
		get => PRIVATE_shared_progressive_mode;
	}
	public ObservableInt fixed_attrition_threshold
	{
		get => PRIVATE_fixed_attrition_threshold;
	}
	public ObservableInt fixed_attrition
	{
		get => PRIVATE_fixed_attrition;
	}
	public ObservableBool allow_placeCapital_to_ally_Tiles
	{
		get => PRIVATE_allow_placeCapital_to_ally_Tiles;
	}
	public ObservableFloat capture_increment
	{
		get => PRIVATE_capture_increment;
	}
	public ObservableFloat trade_increment
	{
		get => PRIVATE_trade_increment;
	}
	public ObservableFloat useItem_increment
	{
		get => PRIVATE_useItem_increment;
	}
	public ObservableFloat world_domination_victory_percentage
	{
		get => PRIVATE_world_domination_victory_percentage;
	}
	public int world_domination_n_Tiles
	{
		// Counts the tiles without a blizzard, scales by the percentage and rounds up. For
		// example, 42 tiles at 60% give 25.2, which becomes 26; at 50% they give exactly 21.
		get => Mathf.CeilToInt(SBMFR_Tile.all_instances_as_SBMFR.Where(x => x.has_blizard == false).Count() * world_domination_victory_percentage.value / 100);
	}
	public ObservableFloat capital_conquest_victory_percentage
	{
		get => PRIVATE_capital_conquest_victory_percentage;
	}
	public int capital_conquest_n_capitals
	{
		// Same rounding-up rule over tiles that hold a capital; 5 capitals at 50% give 2.5, so 3
		// are needed.
		get => Mathf.CeilToInt(SBMFR_Tile.all_instances_with_capital.Count() * capital_conquest_victory_percentage.value / 100);
	}
	public ObservableFloat flag_conquest_victory_percentage
	{
		get => PRIVATE_flag_conquest_victory_percentage;
	}
	public int flag_conquest_n_flags
	{
		// Same rounding-up rule over tiles that hold a flag.
		get => Mathf.CeilToInt(SBMFR_Tile.all_instances_with_flag.Count() * flag_conquest_victory_percentage.value / 100);
	}
	public ObservableBool is_winner
	{
		get => PRIVATE_is_winner;
	}
	public ObservableBool shared_victory
	{
		get => PRIVATE_shared_victory;
	}
	public ObservableInt n_geometric_trades
	{
		get => PRIVATE_n_geometric_trades;
	}
	public ObservableFloat geometric_trade_a0
	{
		get => PRIVATE_geometric_trade_a0;
	}
	public ObservableFloat geometric_trade_r
	{
		get => PRIVATE_geometric_trade_r;
	}
	public ObservableBool shared_geometric_mode
	{
		get => PRIVATE_shared_geometric_mode;
	}
	public ObservableBool use_assassin_mode 
	{ 
		get => PRIVATE_use_assassin_mode; 
	}
	public ObservableInt assassin_target_ID 
	{ 
		get => PRIVATE_assassin_target_id; 
	}
	public SBMFR_Team assassin_target
	{
		// Resolved through GET_Team on every read, so it follows any change to assassin_target_ID.
		get => GET_Team(assassin_target_ID);
	}
	public ObservableBool unforeseen_consequences
	{
		get => PRIVATE_unforeseen_consequences;
	}
	public ObservableInt trade_in_generation
	{
		get => PRIVATE_trade_in_generation;
	}
	public ObservableInt n_fortifies_this_turn
	{
		get => PRIVATE_n_fortifies_this_turn;
	}
	public ObservableInt max_n_fortifies_per_turn
	{
		get => PRIVATE_max_n_fortifies_per_turn;
	}
	public ObservableInt max_n_captures_per_turn
	{
		get => PRIVATE_max_n_captures_per_turn;
	}
	public ObservableBool enable_dense_fow
	{
		get => PRIVATE_enable_dense_fow;
	}
	public ObservableBool share_vision_with_allies
	{
		get => PRIVATE_share_vision_with_allies;
	}
	public ObservableString shop_prices_string
	{
		get => PRIVATE_shop_prices_string;
	}
	public ObservableStringList purchased_items
	{
		get => PRIVATE_purchased_items;
	}
	public ObservableInt shop_credits
	{
		get => PRIVATE_shop_credits;
	}
	public ObservableInt start_of_turn_shop_credit_generation
	{
		get => PRIVATE_start_of_turn_shop_credit_generation;
	}
	public ObservableInt shop_credit_reward_for_killing_other
	{
		get => PRIVATE_shop_credit_reward_for_killing_other;
	}

	public ObservableInt technology_credits
	{
		get => PRIVATE_technology_credits;
	}
	public ObservableString technology_costs_string
	{
		get => PRIVATE_technology_costs_string;
	}
	public ObservableStringList purchased_technologies
	{
		get => PRIVATE_purchased_technologies;
	}
	public ObservableInt troop_to_technology_credit_exchange_rate
	{
		get => PRIVATE_troop_to_technology_exchange_rate;
	}


	public ObservableInt airstrike_damage
	{
		get => PRIVATE_airstrike_damage;
	}
	public ObservableInt landmine_damage
	{
		get => PRIVATE_landmine_damage;
	}
	public ObservableIntList landmine_IDs
	{
		get => PRIVATE_landmine_IDs;
	}
	public ObservableFloat nuke_kill_percentage_non_capital
	{
		get => PRIVATE_nuke_kill_percentage_non_capital;
	}
	public ObservableFloat nuke_kill_percentage_on_capital
	{
		get => PRIVATE_nuke_kill_percentage_on_capital;
	}

	public ObservableBool allow_attack_self 
	{ 
		get => PRIVATE_allow_attack_self; 
	}
	public ObservableBool allow_progressive_trade_in 
	{ 
		get => PRIVATE_allow_progressive_trade_in; 
	}
	public ObservableBool allow_fixed_trade_in 
	{ 
		get => PRIVATE_allow_fixed_trade_in; 
	}
	public ObservableBool allow_geometric_trade_in 
	{ 
		get => PRIVATE_allow_geometric_trade_in; 
	}
	public ObservableInt max_n_cards 
	{ 
		get => PRIVATE_max_n_cards; 
	}
	public ObservableBool is_royalty
	{
		get => PRIVATE_is_royalty;
	}
	public ObservableBool has_called_calculateTroopGeneration_this_turn 
	{ 
		get => PRIVATE_has_called_calculateTroopGeneration_this_turn; 
	}

	public ObservableFloat spoils_of_war_probability
	{
		get => PRIVATE_spoils_of_war_probability;
	}
	public ObservableInt warlord_generation
	{
		get => PRIVATE_warlord_generation;
	}
	public ObservableInt sog_n_warlords
	{
		get => PRIVATE_sog_n_warlords;
	}
	public ObservableInt troop_to_credit_exchange_rate
	{
		get => PRIVATE_troop_to_credit_exchange_rate;
	}
	public ObservableInt credit_to_troop_exchange_rate
	{
		get => PRIVATE_credit_to_troop_exchange_rate;
	}
	public ObservableInt mercenary_troop_value
	{
		get => PRIVATE_mercenary_troop_value;
	}
	public ObservableInt default_generation_dividor
	{
		get => PRIVATE_default_generation_dividor;
	}

	public ObservableInt default_generation_k 
	{ 
		get => PRIVATE_default_generation_k; 
	}
	public ObservableInt max_generation
	{
		get => PRIVATE_max_generation;
	}
	public ObservableInt min_generation
	{
		get => PRIVATE_min_generation;
	}
	public ObservableFloat bonus_generation_multiplier
	{
		get => PRIVATE_bonus_generation_multiplier;
	}
	public ObservableBool enable_catchup_generation { get => PRIVATE_enable_catchup_generation; }
	public ObservableInt catchup_generation_dividor { get => PRIVATE_catchup_generation_dividor; }
	public ObservableFloat momentum_generation_multiplier
	{
		get => PRIVATE_momentum_generation_multiplier;
	}
	public ObservableInt n_captures_last_turn
	{
		get => PRIVATE_n_captures_last_turn;
	}
	public ObservableInt random_generation_min 
	{ 
		get => PRIVATE_random_generation_min; 
	}
	public ObservableInt random_generation_max
	{
		get => PRIVATE_random_generation_max;
	}
	public ObservableInt dice_generation_n
	{
		get => PRIVATE_dice_generation_n;
	}
	public ObservableInt secret_mission_ID
	{
		get => PRIVATE_secret_mission_ID;
	}
	public ObservableBool assign_secret_mission_at_SOG
	{
		get => PRIVATE_assign_secret_mission_at_SOG;
	}
	public ObservableString secret_mission_0_data_string
	{
		get => PRIVATE_secret_mission_0_data_string;
	}
	/// <summary>
	/// Six weights, one per die face from 1 to 6. The elite troops technology gives face 1 a weight
	/// of zero, so that face cannot come up, while the other faces stay equally likely.
	/// </summary>
	public List<float> dice_weights
	{
		get
		{
			// elite troops -> deploy bonus without 1's
			if (purchased_technologies.Contains(SBMFR.technology_elite_troops))
			{
				return new List<float>() { 0, 1, 1, 1, 1, 1 };
			}
			else // no bonus
			{
				return new List<float>() { 1, 1, 1, 1, 1, 1 };
			}
		}
	}
	/// <summary>
	/// Adds up n_troops over a fresh my_Tiles scan, truncating each tile's count to int.
	/// </summary>
	public int my_Tiles_troop_count
	{
		get
		{
			int output = 0;
			foreach (SBMFR_Tile tile in my_Tiles)
			{
				output += (int)tile.n_troops;
			}

			return output;
		}
	}
	/// <summary>
	/// Parses alliance_string into team IDs and resolves each one with GET_Team; an empty string
	/// yields an empty list.
	/// </summary>
	public List<SBMFR_Team> allies
	{
		get
		{
			List<SBMFR_Team> output = new List<SBMFR_Team>();

			if (alliance_string.Count > 0)
			{
				// Every comma-separated piece must be an integer, because int.Parse throws on an
				// empty or non-numeric piece, such as one left by a leading or doubled comma.
				int[] ids = alliance_string.value.Split(",").Select(x => int.Parse(x)).ToArray();
				foreach (int id in ids)
				{
					output.Add(GET_Team(id));
				}
			}

			return output;
		}
	}
	public ObservableInt propaganda_strength
	{
		get => PRIVATE_propaganda_strength;
	}
	// INIT END =======================================================================================================================================

	public override void _EnterTree()
	{
		// all_instances is the registry that local_Team and tradeInCards iterate; _ExitTree
		// removes the team from it again.
		all_instances.Add(this);

		deployable_troops.OnUpdate += (_) =>
		{
			SBMFR_Team.OnVariableUpdate_deployable_troops_STATIC?.Invoke(this);
		};
		current_turn_state.OnUpdate += (_) =>
		{
			SBMFR_Team.OnVariableUpdate_current_turn_state_STATIC?.Invoke(this);
		};
		territory_card_IDs.OnUpdate += EventReceiver_OnVariableUpdate_territory_card_IDs;
		purchased_items.OnUpdate += (_) =>
		{
			SBMFR_Team.OnVariableUpdate_purchased_items_STATIC?.Invoke(this);
		};
		alliance_string.OnUpdate += (_) =>
		{
			SBMFR_Team.OnVariableUpdate_alliance_string_STATIC?.Invoke(this);
		};
        purchased_technologies.OnUpdate += (_) =>
		{
            SBMFR_Team.OnVariableUpdate_purchased_technologies_STATIC?.Invoke(this);
        };
		// This subscription is paired with the unsubscribe in _ExitTree.
		Oncapture += EventReceiver_Oncapture;
	}
	public override void _ExitTree()
	{
		all_instances.Remove(this);
		Oncapture -= EventReceiver_Oncapture;

    }


	// CARD ==================================================================
	public void handleForceTradeInState()
	{
		// The "null" mode acts as a sentinel, so the first valid combination under any enabled
		// mode is taken whatever its score. If no combination is valid, the mode stays "null" and
		// none of the trade calls at the end run.
		int best_score = -1;
		string best_tradeInMode = "null";
		int[] best_Cards = new int[3];

		var combinations_list = (GlobalFunctions.GetCombinations(_items: territory_card_IDs, length: 3));

		// Sorting descending by wild count and then iterating in reverse visits combinations from
		// fewest wilds to most. This order is why ties favour combinations that use fewer wilds.
		var sorted_list = combinations_list.OrderByDescending(x => (SBMFR_TerritoryCard.GET_n_wilds(x.ToArray())));

		foreach (var combination in sorted_list.Reverse())
		{
			if (isValidTrade(combination.ToArray()))
			{
				if (allow_fixed_trade_in.value)
				{
					int score = calculateFixedTradeReward(combination.ToArray());
					
					if (score > best_score || best_tradeInMode == "null")
					{
						best_score = score;
						best_tradeInMode = "fixed";
						best_Cards = combination.ToArray();
					}
				}
				if (allow_progressive_trade_in.value)
				{
					// The progressive score depends only on the current trade count and not on the
					// combination, so once this mode leads, later combinations cannot beat it
					// through this branch.
					int score = calculateProgressiveTradeReward(n_progressive_trades);

					if (score > best_score || best_tradeInMode == "null")
					{
						best_score = score;
						best_tradeInMode = "progressive";
						best_Cards = combination.ToArray();
					}
				}
				if (allow_geometric_trade_in.value)
				{
					// Like the progressive score, this depends only on n_geometric_trades, so it
					// is the same for every combination.
					int score = calculateGeometricTradeReward(n_geometric_trades);

					// Strict ">" as in the branches above, so on an equal score the earlier
					// choice, the one with the fewest wilds, is kept.
					if (score > best_score || best_tradeInMode == "null")
					{
						best_score = score;
						best_tradeInMode = "geometric";
						best_Cards = combination.ToArray();
					}
				}
			}
		}

		// The chosen trade goes through the TRY_ methods, which check the mode, the trade's
		// validity and the turn state again before tradeInCards runs.
		if (best_tradeInMode == "fixed")
		{
			TRY_tradeFixed(best_Cards);
		}
		else if (best_tradeInMode == "progressive")
		{
			TRY_tradeProgressive(best_Cards);
		}
		else if (best_tradeInMode == "geometric")
		{
			TRY_tradeGeometric(best_Cards);
		}
	}
	/// <summary>
	/// Forces a trade-in when the hand reaches max_n_cards during this team's own turn; with a
	/// limit of 5, receiving the fifth card switches current_turn_state to the force-trade state.
	/// </summary>
	private void EventReceiver_OnVariableUpdate_territory_card_IDs(ObservableIntList _territory_card_IDs)
	{
        // During replay the handler returns at once, so replayed card changes never drive
        // turn-state transitions.
        if (SBMFR_ReplaySystem.instance.is_enabled)
        {
            return;
        }

        if (territory_card_IDs.Count >= max_n_cards && is_my_turn.value)
        {
            current_turn_state.value = turn_state_force_trade_in;
        }
    }


	public void EventReceiver_OnstartGame()
	{
		// Fills the chess clock to its full configured length when the game starts.
		remaining_chess_clock_seconds.value = chess_clock_length_seconds.value;
	}
	public void EventReceiver_OnendGame()
	{
		is_my_turn.value = false;

    }



	/// <summary>
	/// The item must be owned and usable on at least one tile; the tile scan stops at the first
	/// usable tile.
	/// </summary>
	public bool canEquipItem(string _item_type)
	{
		if (!purchased_items.Contains(_item_type)) return false;

		foreach (SBMFR_Tile tile in SBMFR_Tile.all_instances_as_SBMFR)
		{
			if (canUseItem(tile, _item_type)) return true;
		}

		return false;
	}

	/// <summary>
	/// Checks run in order: the item data must exist, credits must cover the price, and it must be
	/// this team's turn. The first failing check returns false.
	/// </summary>
	public bool canPurchaseItem(string _item_type)
	{
		if (SBMFR.instance.GET_ItemData(_item_type) == null)
		{
			if (debugging)
			{
				print("can't find the ItemData for '" + _item_type + "'", this);
			}
			return false;
		}

		int shop_price = GET_shopPrice(_item_type);

		if (shop_credits < shop_price)
		{
			if (debugging)
			{
				print("not enough shop credits to purchase '" + _item_type + "'", this);
			}
			return false;
		}

		if (!is_my_turn.value)
		{
			if (debugging)
			{
				print("not my turn... returning", this);
			}
			return false;
		}

		return true;
	}

	/// <summary>
	/// shop_prices_string is a comma-separated list aligned with all_ItemData by index. With prices
	/// "5,10,20", an item at index 1 costs 10. The string is parsed again on every call.
	/// </summary>
	public int GET_shopPrice(string _item_type)
	{
		SBMFR_ItemData item_data = SBMFR.instance.GET_ItemData(_item_type);
		if (item_data == null)
		{
			if (debugging)
			{
				print("unable to find ItemData for '" + _item_type + "'", this);
			}
			// int.MaxValue makes any comparison against available credits fail, so an unknown item
			// can never be bought.
			return int.MaxValue;
		}
		int shop_index = SBMFR.instance.all_ItemData.IndexOf(item_data);
		return shop_prices_string.value.Split(",").Select(x => int.Parse(x)).ToArray()[shop_index];
	}

	public static event Action<SBMFR_Team, string> OnpurchaseItem;
	/// <summary>
	/// Public entry point for buying; it returns false without changing state when canPurchaseItem
	/// refuses.
	/// </summary>
	public bool TRY_purchaseItem(string _item_type)
	{
		if (canPurchaseItem(_item_type) == false)
		{
			if (debugging)
			{
				print("canPurchaseItem returned false... returning false", this);
			}
			return false;
		}

		purchaseItem(_item_type);

		return true;
	}
	/// <summary>
	/// Performs no checks of its own, so callers must go through TRY_purchaseItem. Adding the item
	/// to purchased_items also fires the forwarding handler attached in _EnterTree.
	/// </summary>
	private void purchaseItem(string _item_type)
	{
		int shop_price = GET_shopPrice(_item_type);

		shop_credits.value -= shop_price;

		purchased_items.Add(_item_type);

		if (SBMFR_BattleLog.instance != null)
		{
			SBMFR_BattleLog.instance.EventReceiver_OnpurchaseItem(this, _item_type);
		}

        OnpurchaseItem?.Invoke(this, _item_type);
	}


	public static event Action<SBMFR_Team> OnstartTurn_MultiplayerBridge;
	public static event Action<SBMFR_Team> OnstartTurn;
	/// <summary>
	/// Raises OnstartTurn for the given team without changing any team state, while startTurn
	/// raises the same event only after its own updates.
	/// </summary>
	public static void invokeOnstartTurnFromMultiplayerBridge(int _team_ID)
	{
		var team = GET_Team(_team_ID);
		OnstartTurn?.Invoke(team);
    }
	public void startTurn()
    {
		// A defeated team ends its turn immediately instead of taking one.
		if(is_defeated.value)
		{
			printWarning("team is defeated but called startTurn? ok... but ideally we don't do this", this);
			endTurn();
			return;
		}

		// The flag end-game check can stop the turn before any per-turn state is reset.
		if(SBMFR_MainGame.instance.endGameCheckBecauseOfFlags(this))
		{
			return;
		}

		PRIVATE_is_my_turn.value = true;

		// The deadline is the current game time plus the turn length; at time 120 with a 60-second
		// turn it is 180, and trades push it later by trade_increment.
		end_turn_timestamp.value = ((float)SBMFR_MainGameVariables.instance.current_time + turn_length.value);

		// The capture count must be copied before the reset below, or n_captures_last_turn would
		// always read zero.
		n_captures_last_turn.value = n_captures_this_turn.value;

		n_captures_this_turn.value = 0;

		placed_capital_this_turn.value = false;

		n_fortifies_this_turn.value = 0;

		// Clearing this flag lets troop generation be calculated again for the new turn.
		has_called_calculateTroopGeneration_this_turn.value = false;

		// generate shop credits
		shop_credits.value += start_of_turn_shop_credit_generation.value;

		// warlord: free troops at start of your turn
		foreach (SBMFR_Tile tile in my_Tiles)
		{
			if (tile.has_warlord == true)
			{
				tile.n_troops.value += warlord_generation.value;
			}
		}




		// try to enter the deploy state
		TRY_enterDeployState();

		if (SBMFR_BattleLog.instance != null)
		{
			SBMFR_BattleLog.instance.EventReceiver_OnstartTurn(this);
		}


		// The bridge event fires only when server code runs, and always before the general
		// OnstartTurn.
		if (PrototypingAssets.run_server_code.value)
		{
			OnstartTurn_MultiplayerBridge?.Invoke(this);
		}

		OnstartTurn?.Invoke(this);
	}




	// TRADE ==================================================================
	public static event Action<EventInfo_OntradeInCards> OntradeInCards;
	/// <summary>
	/// Applies a trade without validating it; the TRY_trade methods do the checks first. Each card
	/// leaves the hand, and a card with a real tile ID adds trade_in_generation troops to that
	/// tile. It does this when the tile belongs to this team, or to any tile when
	/// unforeseen_consequences is on. Cards equal to null_ID skip the tile bonus.
	/// </summary>
	public void tradeInCards(int[] _IDs, string _trade_mode)
	{
		// remove from hand
		foreach (int ID in _IDs)
		{
			territory_card_IDs.Remove(ID);

			// handle trade-in troop generation
			if (ID != PrototypingAssets_Tile.null_ID)
			{
				SBMFR_Tile tile = (SBMFR_Tile)PrototypingAssets_Tile.GET_Tile(ID);
				if (tile.my_Team == this)
				{
					tile.n_troops.value += trade_in_generation;
				}
				else if (unforeseen_consequences.value == true)
				{
					tile.n_troops.value += trade_in_generation;
				}
			}
		}

		

		// handle trade reward
		if (_trade_mode == trade_mode_progressive)
		{
			// The reward uses the count before it is incremented; the first progressive trade is
			// scored with a count of 0, and the count then becomes 1.
			int reward = calculateProgressiveTradeReward(n_progressive_trades);
			n_progressive_trades.value += 1;
			deployable_troops.value += reward;

            if (shared_progressive_mode == true)
            {
                // Shared progressive mode notifies every other team, while the shared geometric
                // loop below notifies all teams, this one included.
                foreach (SBMFR_Team team in all_instances.Where(x => x != this))
                {
                    team.EventReceiver_OnTradeProgressive(this);
                }
            }
        }
		else if (_trade_mode == trade_mode_geometric)
		{
			int reward = calculateGeometricTradeReward(n_geometric_trades);
			n_geometric_trades.value += 1;
			deployable_troops.value += reward;

			if (shared_geometric_mode.value)
			{
                foreach (SBMFR_Team team in all_instances)
				{
					team.EventReceiver_OngeometricTrade(this);
				}
			}
		}
		else if (_trade_mode == trade_mode_fixed)
		{
			// Only the fixed reward depends on which cards were traded.
			int reward = calculateFixedTradeReward(_IDs);

			deployable_troops.value += reward;
		}
		else
		{
			printWarning("unimplemented trade mode ('" + _trade_mode + "')", this);
		}


		// Both the turn deadline and the chess clock gain trade_increment; with an increment of 5,
		// a deadline of 180 becomes 185.
		end_turn_timestamp.value += trade_increment.value;
        remaining_chess_clock_seconds.value += trade_increment.value;


		EventReceiver_OntradeInCards(this, _IDs);


		// The event info is built after the hand, the troops and the timers have changed, so
		// listeners see the state after the trade.
		EventInfo_OntradeInCards info = new EventInfo_OntradeInCards();
		info.Team = this;
		info.card_IDs = _IDs;
		info.trade_mode = _trade_mode;

        if (SBMFR_BattleLog.instance != null)
        {
            SBMFR_BattleLog.instance.EventReceiver_OntradeInCards(info);
        }


        OntradeInCards?.Invoke(info);
	}

	/// <summary>
	/// Removes the other ID from this team's list and this team's ID from the other team's list;
	/// "2,5,7" without 5 becomes "2,7". Unlike TRY_makeAlliance, it edits both teams.
	/// </summary>
	public void TRY_breakAlliance(int _other_ID)
	{
		if (SBMFR_MainGameVariables.instance.enable_in_game_allying.value == false)
		{
			if (debugging)
			{
				print("tried to break an alliance with the team with id = " + _other_ID + " but enable_in_game_allying.value == false... returning", this);
			}

			return;
		}


		if (debugging)
		{
			print("breaking the alliance (if any) with Team with id = " + _other_ID.ToString(), this);
		}

		SBMFR_Team other_team = GET_Team(_other_ID);

		// Splitting an empty string gives one empty piece, which the filter keeps, so an empty
		// alliance string stays empty.
		alliance_string.value = string.Join(",", alliance_string.value.Split(",").Where(x => x != _other_ID.ToString()));
		other_team.alliance_string.value = string.Join(",", other_team.alliance_string.value.Split(",").Where(x => x != team_ID.value.ToString()));
	}
	/// <summary>
	/// Rejects the alliance when allying is disabled, when the other team is missing, when it is
	/// this team, or when it is already an ally. Otherwise only this team's alliance string is
	/// extended.
	/// </summary>
	public bool TRY_makeAlliance(int _other_ID)
	{
		if (SBMFR_MainGameVariables.instance.enable_in_game_allying.value == false)
		{
			if (debugging)
			{
				print("tried to make an alliance with team with id = " + _other_ID + " but enable_in_game_allying.value == false... returning", this);
			}

			return false;
		}

		SBMFR_Team other_team = GET_Team(_other_ID);

		if (other_team == null)
		{
			printError("other team doesnt exists?? id = " + _other_ID, this);
			return false;
		}
		else if (other_team == this)
		{
			printError("_other_Team == this... returning", this);
			return false;
		}
		else if (allies.Contains(other_team))
		{
			if (debugging)
			{
				print("tried to make an allaince with the team with id = " + _other_ID + " but already was an ally of that team... returning", this);
			}
			return false;
		}


		// An empty string takes the bare ID, because a leading comma would leave an empty piece
		// that makes int.Parse in allies throw.
		if (this.alliance_string == "")
		{
			this.alliance_string.value = _other_ID.ToString();
		}
		else
		{
			this.alliance_string.value = this.alliance_string.value + "," + _other_ID.ToString();
		}

		return true;
	}

	/// <summary>
	/// Checks run in order: the fixed mode must be enabled, the cards must form a valid trade, and
	/// the turn must be in the force-trade or deploy state. Its messages are printed whether or not
	/// debugging is on.
	/// </summary>
	public bool TRY_tradeFixed(int[] _card_IDs)
	{
		string cards_joined = string.Join(",", _card_IDs);

		print("trying to trade (fixed) _card_IDs = " + cards_joined, this);

		if(allow_fixed_trade_in.value == false)
		{
			print("this.allow_fixed_trade_in.value == false", this);
			return false;
		}

		if (isValidTrade(_card_IDs) == false)
		{
			print("invalid trade _card_IDs = " + cards_joined, this);
			return false;
		}

		if (current_turn_state != turn_state_force_trade_in && current_turn_state != turn_state_deploy)
		{
			print("not in correct turn state to trade in...", this);
			return false;
		}


		tradeInCards(_card_IDs, trade_mode_fixed);


		return true;
	}
}
