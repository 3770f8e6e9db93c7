/*
 * Holds one team's game settings and turn state as exported observable values, and applies the
 * server-side rules for attacking, capturing and checking deploys in a turn-based territory game.
 * TRY_attack checks canAttack, runs SBMFR_BattleSimulator, writes the new troop counts and raises
 * the attack events. On a win it drains troops by propaganda, takes ownership, stores the capture
 * tile IDs and switches to the capture state. TRY_capture then guards that state and calls
 * capture, which moves troops, clears the pending capture, returns to attack (or fortify) and
 * raises capture events. Clients and replays rebuild events from strings, and the calculate
 * methods turn settings into trade and generation numbers.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class SBMFR_Team : Node
{
	/// <summary>
	/// Tile IDs of the pending capture: set by TRY_attack when a target falls, read through
	/// capture_start/capture_end, and reset to PrototypingAssets_Tile.null_ID by capture once
	/// troops have moved in.
	/// </summary>
	[Export] private ObservableInt PRIVATE_capture_start_ID;
	[Export] private ObservableInt PRIVATE_capture_end_ID;
	[Export] private ObservableClasses_VariableFinder PRIVATE_my_lobby_variables;
	/// <summary>
	/// When true, canAttack, canDeploy and the spoils-of-war draw print why they returned early; no
	/// rule depends on it.
	/// </summary>
	[Export] private bool debugging;
	[Export] private ObservableInt PRIVATE_propaganda_strength;
	[Export] private ObservableInt PRIVATE_warlord_generation;
	[Export] private ObservableInt PRIVATE_sog_n_warlords;
	[Export] private ObservableBool PRIVATE_is_my_turn;
	[Export] private ObservableInt PRIVATE_deployable_troops;
	[Export] private ObservableString PRIVATE_start_of_game_troop_distribution;
	[Export] private ObservableInt PRIVATE_start_of_game_n_capitals;
	[Export] private ObservableInt PRIVATE_team_ID;
	[Export] private ObservableBool PRIVATE_is_local_Team;
	[Export] private ObservableFloat PRIVATE_turn_length;
	[Export] private ObservableFloat PRIVATE_end_turn_timestamp;
	[Export] private ObservableString PRIVATE_current_turn_state;
	[Export] private ObservableInt PRIVATE_required_capital_placements;
	[Export] private ObservableBool PRIVATE_allow_move_through_ally_Tiles;
	[Export] private ObservableInt PRIVATE_defeated_index;
	[Export] private ObservableInt PRIVATE_killer_ID;
	/// <summary>
	/// Incremented once per completed capture; TRY_capture compares it with
	/// PRIVATE_max_n_captures_per_turn to force the fortify state.
	/// </summary>
	[Export] private ObservableInt PRIVATE_n_captures_this_turn;
	[Export] private ObservableBool PRIVATE_placed_capital_this_turn;
	[Export] private ObservableIntList PRIVATE_territory_card_IDs;
	[Export] private ObservableBool PRIVATE_allow_deploy_to_ally_Tiles;
	[Export] private ObservableString PRIVATE_alliance_string;
	[Export] private ObservableInt PRIVATE_capital_troop_generation;
	[Export] private ObservableBool PRIVATE_enable_fow;
	[Export] private ObservableBool PRIVATE_central_command;
	[Export] private ObservableBool PRIVATE_allow_placeCapital_to_ally_Tiles;
	[Export] private ObservableFloat PRIVATE_capture_increment;
	[Export] private ObservableFloat PRIVATE_useItem_increment;
	[Export] private ObservableFloat PRIVATE_trade_increment;
	[Export] private ObservableBool PRIVATE_is_winner;
	[Export] private ObservableInt PRIVATE_assassin_target_id;
	[Export] private ObservableBool PRIVATE_use_assassin_mode;
	[Export] private ObservableBool PRIVATE_unforeseen_consequences;
	[Export] private ObservableInt PRIVATE_trade_in_generation;
	[Export] private ObservableInt PRIVATE_max_n_fortifies_per_turn;
	[Export] private ObservableInt PRIVATE_n_fortifies_this_turn;
	[Export] private ObservableInt PRIVATE_max_n_captures_per_turn;
	[Export] private ObservableBool PRIVATE_enable_dense_fow;
	[Export] private ObservableBool PRIVATE_share_vision_with_allies;
	[Export] private ObservableString PRIVATE_shop_prices_string;
	[Export] private ObservableStringList PRIVATE_purchased_items;
	[Export] private ObservableInt PRIVATE_shop_credits;
	[Export] private ObservableInt PRIVATE_start_of_turn_shop_credit_generation;
	[Export] private ObservableInt PRIVATE_shop_credit_reward_for_killing_other;
	[Export] private ObservableInt PRIVATE_airstrike_damage;
	[Export] private ObservableInt PRIVATE_landmine_damage;
	[Export] private ObservableIntList PRIVATE_landmine_IDs;
	[Export] private ObservableBool PRIVATE_is_royalty;
	[Export] private ObservableInt PRIVATE_max_n_cards;
	[Export] private ObservableBool PRIVATE_has_called_calculateTroopGeneration_this_turn;
	[Export] private ObservableFloat PRIVATE_spoils_of_war_probability;
	[Export] private ObservableBool PRIVATE_allow_fixed_trade_in;
	[Export] private ObservableInt PRIVATE_credit_to_troop_exchange_rate;
	[Export] private ObservableInt PRIVATE_troop_to_credit_exchange_rate;
	[Export] private ObservableInt PRIVATE_technology_credits;
	[Export] private ObservableString PRIVATE_technology_costs_string;
	[Export] private ObservableStringList PRIVATE_purchased_technologies;
	[Export] private ObservableInt PRIVATE_troop_to_technology_exchange_rate;
	[Export] private ObservableInt PRIVATE_mercenary_troop_value;
	[Export] private ObservableInt PRIVATE_secret_mission_ID;
	[Export] private ObservableBool PRIVATE_assign_secret_mission_at_SOG;
	[Export] private ObservableString PRIVATE_secret_mission_0_data_string;
	[Export] private ObservableInt PRIVATE_chess_clock_length_seconds;
	[Export] private ObservableFloat PRIVATE_remaining_chess_clock_seconds;
	[Export] private ObservableBool PRIVATE_is_defeated;
	/// <summary>
	/// Integer divisor for tiles-per-troop in calculateTroopGeneration; it must not be zero,
	/// because the integer division there would throw.
	/// </summary>
	[Export] private ObservableInt PRIVATE_default_generation_dividor;
	[Export] private ObservableInt PRIVATE_default_generation_k;
	[Export] private ObservableInt PRIVATE_max_generation;
	[Export] private ObservableInt PRIVATE_min_generation;
	[Export] private ObservableFloat PRIVATE_bonus_generation_multiplier;
	[Export] private ObservableBool PRIVATE_enable_catchup_generation;
	[Export] private ObservableInt PRIVATE_catchup_generation_dividor;
	[Export] private ObservableFloat PRIVATE_momentum_generation_multiplier;
	[Export] private ObservableInt PRIVATE_n_captures_last_turn;
	[Export] private ObservableInt PRIVATE_random_generation_min;
	[Export] private ObservableInt PRIVATE_random_generation_max;
	[Export] private ObservableInt PRIVATE_dice_generation_n;
	[Export] private ObservableBool PRIVATE_allow_attack_self;
	[Export] private ObservableBool PRIVATE_allow_attack_ally_Tiles;
	[Export] private ObservableInt PRIVATE_fixed_trade_reward_3_infanty;
	[Export] private ObservableInt PRIVATE_fixed_trade_reward_3_cavalry;
	[Export] private ObservableInt PRIVATE_fixed_trade_reward_3_artillary;
	[Export] private ObservableInt PRIVATE_fixed_trade_reward_all_3;
	[Export] private ObservableInt PRIVATE_n_progressive_trades;
	[Export] private ObservableString PRIVATE_progressive_start_string;
	[Export] private ObservableInt PRIVATE_progressive_increment;
	[Export] private ObservableBool PRIVATE_allow_progressive_trade_in;
	[Export] private ObservableBool PRIVATE_shared_progressive_mode;
	/// <summary>
	/// a0 and r of the geometric trade curve; calculateGeometricTradeReward returns a0 * r^n
	/// rounded.
	/// </summary>
	[Export] private ObservableFloat PRIVATE_geometric_trade_a0;
	[Export] private ObservableFloat PRIVATE_geometric_trade_r;
	[Export] private ObservableInt PRIVATE_n_geometric_trades;
	[Export] private ObservableBool PRIVATE_allow_geometric_trade_in;
	[Export] private ObservableBool PRIVATE_shared_geometric_mode;
	[Export] private ObservableFloat PRIVATE_nuke_kill_percentage_non_capital;
	[Export] private ObservableFloat PRIVATE_nuke_kill_percentage_on_capital;
	[Export] private ObservableFloat PRIVATE_world_domination_victory_percentage;
	[Export] private ObservableFloat PRIVATE_capital_conquest_victory_percentage;
	[Export] private ObservableFloat PRIVATE_flag_conquest_victory_percentage;
	[Export] private ObservableBool PRIVATE_shared_victory;
	[Export] private ObservableInt PRIVATE_fixed_attrition_threshold;
	[Export] private ObservableInt PRIVATE_fixed_attrition;

	//attack event. any script can subscribe to this.
	public static event Action<EventInfo_Onattack> Onattack;
	/// <summary>
	/// Raised only where run_server_code is true, so the multiplayer bridge can serialize the event
	/// for clients; clients raise the plain Onattack from the string instead.
	/// </summary>
	public static event Action<EventInfo_Onattack> Onattack_MultiplayerBridge;

    /// <summary>
    /// Rebuilds a received attack event from its serialized string and raises only Onattack, not
    /// the bridge event, so a client does not send the event back out.
    /// </summary>
    public static void invokeOnattackFromMultiplayerBridge(string _string)
    {
        EventInfo_Onattack _eventInfo = new EventInfo_Onattack();
        _eventInfo.importFromString(_string);

        Onattack?.Invoke(_eventInfo);
    }

	/// <summary>
	/// Replays a logged attack: the event is parsed, then the tiles' troop counts are overwritten
	/// with the logged final values, so listeners see the recorded outcome rather than a new
	/// simulation.
	/// </summary>
	public static void attackFromReplaySystem(string _log_entry)
	{
		EventInfo_Onattack e = new EventInfo_Onattack();
		e.importFromString(_log_entry);

		//manually overriding the numbers to ensure consistency
		e.attack_start.n_troops.value = e.final_n_troops_start;
		e.attack_target.n_troops.value = e.final_n_troops_target;

		Onattack?.Invoke(e);
		if(e.final_n_troops_target <= 0)//manually change Tile ownership since event doesn't do it by default
		{
			// Only the target's owner changes here; troops are not moved in, because a replayed
			// capture arrives as its own entry.
			e.attack_target.my_Team_ID.value = e.attack_start.my_Team_ID.value;
		}
		
	}

	/// <summary>
	/// Server-side attack entry. The order matters: validate, simulate, write troop counts, raise
	/// events, and only then transfer ownership, so listeners still see the defender as the owner.
	/// </summary>
	public void TRY_attack(SBMFR_Tile _from, SBMFR_Tile _target, int _n_troops, string _attack_method)
	{
		if(PrototypingAssets.run_server_code.value == false)
		{
			GlobalFunctions.printWarning("run_server_code == false but TRY_attack was called? are we sure???", this, new object[]{});
		}
		// Both ignore flags are false, so every rule in canAttack applies, including turn state
		// and the troop margin.
		if(canAttack(_from, _target, _n_troops, false, false) == false)
		{
			return;
		}

		// Pre-battle counts are captured before the tiles are written, so the event can carry both
		// initial and final values.
		int _target_n_troops = _target.n_troops;
		int _from_n_troops = _from.n_troops;

		//CALCULATE BATTLE OUTCOME
		SBMFR_BattleSimulator.BattleSimulatorInput _in = new SBMFR_BattleSimulator.BattleSimulatorInput();
		_in.n_attackers = _n_troops;
		_in.n_defenders = _target.n_troops;
		_in.attack_method = _attack_method;
		_in.has_capital = _target.has_capital;
		_in.attacker_is_warlord = _from.has_warlord;
		_in.defender_is_warlord = _target.has_warlord;
		_in.attacker_dice_weights = dice_weights;
		// Defender weights are set only for an owned tile; an unowned target keeps whatever
		// BattleSimulatorInput holds by default.
		if(_target.my_Team != null)
		{
			_in.defender_dice_weights =_target.my_Team.dice_weights;
		}
		SBMFR_BattleSimulator.BattleSimulatorOutput _out = SBMFR_BattleSimulator.doBattle(_in);


		//apply the results
		int _start_troops_lost = _n_troops - _out.remaining_attackers;
		int _start_final_troops = _from.n_troops - _start_troops_lost;//note that this is different from _out.remaining_attackers. this is because _n_troops can be different from _from.n_troops. ex: overattack
		_from.n_troops.value = _start_final_troops;
		_target.n_troops.value = _out.remaining_defenders;

		//create the event object.
		EventInfo_Onattack _attackEvent = new EventInfo_Onattack();
		_attackEvent.attack_start_ID = _from.ID;
		_attackEvent.attack_target_ID = _target.ID;
		_attackEvent.n_troops = _n_troops;

		_attackEvent.initial_n_troops_start = _from_n_troops;
		_attackEvent.initial_n_troops_target = _target_n_troops;

		// Read after the assignments above, so these are the post-battle counts.
		_attackEvent.final_n_troops_start = _from.n_troops;
		_attackEvent.final_n_troops_target = _target.n_troops;

		
		//Invoke the event from the server so that MultiplayerBridge can spread it to the other clients.
		//note that these events actually will not invoke on the clients. clients will invoke these events via importFromString.
		//this is important to do because we need to be sure that the event parameters are exactly the same one for each client and the host
		//therefore we serialize them with JSON to guarentee 100% fidelity.
		if(PrototypingAssets.run_server_code.value == true)
		{
			Onattack_MultiplayerBridge?.Invoke(_attackEvent);
		}		

		// The battle log is fed before Onattack and before ownership changes, so it records the
		// defender's team as it stood during the fight.
		if(SBMFR_BattleLog.instance != null)
		{
			SBMFR_BattleLog.instance.EventReceiver_Onattack(_attackEvent);
		}

		//invoke the event
		Onattack?.Invoke(_attackEvent);



		//placing up here so that the code above is able to check the n_troops of the previous owner of the tile (such as to catch nukes that send unit count to zero etc)
		//capture if you won
		if(_out.remaining_defenders <= 0)
		{
			//TAKE A RANDOM TROOP FROM THE PREVIOUS OWNER FOR EVERY PROPAGANDA THAT THE CAPTURING PLAYER HAS IF THEY DON'T HAVE NATIONAL UNITY
			//this bonus is logged into the SBMFR_BattleLog
			if(_target.my_Team != null && _target.my_Team.purchased_technologies.Contains(SBMFR.technology_national_unity) == false)
			{
				List<SBMFR_Tile> _tiles = new List<SBMFR_Tile>();
				// One troop per point of propaganda_strength. The candidate list is rebuilt each
				// pass, so a tile drained to zero drops out, and the same tile can be hit more
				// than once. Example: strength 3 with tiles A(1) and B(5): if A is hit first it
				// drops to 0, and the next two hits fall on B.
				for(int i = 0; i < propaganda_strength; i++)
				{
					List<SBMFR_Tile> _candidate_tiles = _target.my_Team.my_Tiles.Where(x => x != _target && x.n_troops.value > 0).ToList();
					if(_candidate_tiles.Count <= 0)
					{
						break;
					}
					SBMFR_Tile _tile = GlobalFunctions.GetRandomItem(_candidate_tiles);

					_tile.n_troops.value -= 1;
					_tiles.Add(_tile);

				}
				if(SBMFR_BattleLog.instance != null && _tiles.Count > 0)
				{
					SBMFR_BattleLog.instance.EventReceiver_OnPropaganda(_tiles);
				}
				
			}

			// A warlord on a captured tile is removed, not transferred.
			_target.has_warlord.value = false;
			_target.my_Team_ID.value = team_ID;//NOTE NOTE THIS NEEDS TO HAPPEN AFTER THE BATTLE LOG!!!
			capture_start_ID.value = _from.ID;
			capture_end_ID.value = _target.ID;
			// The capture state blocks further attacks (canAttack requires the attack state) until
			// TRY_capture completes and capture sets the state back.
			current_turn_state.value = turn_state_capture;

		}
	}
	/// <summary>
	/// Returns false at the first failing rule, in this order: defeated, not my turn, same tile,
	/// not my tile, own target without allow_attack_self, too few troops, wrong state, not
	/// adjacent, ally target without allow_attack_ally_Tiles. The two flags skip only the troop and
	/// state rules.
	/// </summary>
	public bool canAttack(SBMFR_Tile _from, SBMFR_Tile _target, int _n_troops, bool _ignore_turn_state_check, bool _ignore_n_troops_check)
	{
		//did i lose?
		if(is_defeated.value == true)
		{
			if(debugging)
			{
				GlobalFunctions.print("cant attack as I have been defeated....", this, new object[]{});
			}
			return false;
		}

		//is it my turn?
		if(is_my_turn.value == false)
		{
			if(debugging)
			{
				GlobalFunctions.print("is_my_turn = false", this, new object[]{});
			}
			return false;
		}

		//check if the tile is mine? and the target is someone else's tile
		if(_from == _target)
		{
			if(debugging)
			{
				GlobalFunctions.print("_from == _target... returning false", this, new object[]{});
			}
			
			return false;
		}
		if(_from.my_Team != this)
		{
			if(debugging)
			{
				GlobalFunctions.print("_from is not part of this Team... returning false", this, new object[]{});
			}
			
			return false;
		}
		if(_target.my_Team == this)
		{
			if(allow_attack_self.value == false)
			{
				if(debugging)
				{
					GlobalFunctions.print("_target.my_Team == this... returning false", this, new object[]{});
				}

				return false;
			}
		}

		//check if _from has enough troops for the attack
		if(_ignore_n_troops_check == false)
		{
			// Strictly more troops than are sent are needed, so at least one stays behind.
			// Example: a tile with 5 can attack with at most 4.
			if(_from.n_troops <= _n_troops )
			{
				if(debugging)
				{
					GlobalFunctions.print("not enough troops...", this, new object[]{});
				}

				return false;
			}
		}

		//check if you are in the right state
		if(_ignore_turn_state_check == false)
		{
			if(current_turn_state.value != turn_state_attack)
			{
				if(debugging)
				{
					GlobalFunctions.print("incorrect turn state", this, new object[]{});
				}

				return false;
			}
		}

		//check if the target is connected to this tile
		if(_from.graph_connections.Contains(_target) == false)
		{
			if(debugging)
			{
				GlobalFunctions.print("graph connections don't include target tile", this, new object[]{});
			}

			return false;
		}

		//check if you cant attack ally tiles and the target is an ally tile
		if(allow_attack_ally_Tiles == false)
		{
			if(isAlly(_target.my_Team))
			{
				if(debugging)
				{
					GlobalFunctions.print("target is ally and this team can't attack ally tiles... returning false", this, new object[]{});
				}

				return false;
			}
		}


		

		//if all the checks pass return true :)
		return true;

	}

    /// <summary>
    /// Reward under fixed trading, decided by how many wilds the cards hold. Wilds stand in for the
    /// missing cards of a set: one wild with a pair gives that type's triple, and otherwise it
    /// gives the mixed set. Two wilds give the better of the single card's triple and the mixed
    /// set. Three or more give the best of all four rewards.
    /// </summary>
    public int calculateFixedTradeReward(int[] _card_IDs)
    {
        int _n_wilds = SBMFR_TerritoryCard.GET_n_wilds(_card_IDs);
        int _n_infantry = SBMFR_TerritoryCard.GET_n_infantry(_card_IDs);
        int _n_cavalry = SBMFR_TerritoryCard.GET_n_cavalry(_card_IDs);
        int _n_artillary = SBMFR_TerritoryCard.GET_n_artillary(_card_IDs);

        if(_n_wilds == 0)
        {
            if(_n_infantry == 3)
            {
                return trade_reward_fixed_3_infantry;
            }
            else if(_n_cavalry == 3)
            {
                return trade_reward_fixed_3_cavalry;
            }
            else if(_n_artillary == 3)
            {
                return trade_reward_fixed_3_artillary;
            }
            else if(_n_infantry == 1 && _n_cavalry == 1 && _n_artillary == 1)
            {
                return trade_reward_fixed_all_3;
            }
            else
            {
                // With no wilds, a hand that forms no triple and no one-of-each set earns nothing.
                return 0;
            }
        }
        else if(_n_wilds == 1)
        {
            if(_n_infantry == 2)
            {
                return trade_reward_fixed_3_infantry;
            }
            else if(_n_cavalry == 2)
            {
                return trade_reward_fixed_3_cavalry;
            }
            else if(_n_artillary == 2)
            {
                return trade_reward_fixed_3_artillary;
            }
            else
            {
                // One wild without a pair is scored as the mixed set. Example: infantry, cavalry,
                // wild gives trade_reward_fixed_all_3.
                return trade_reward_fixed_all_3;
            }

        }
        else if(_n_wilds == 2)
        {
            if(_n_infantry == 1)
            {
                return Math.Max(trade_reward_fixed_3_infantry, trade_reward_fixed_all_3);
            }
            else if(_n_cavalry == 1)
            {
                return Math.Max(trade_reward_fixed_3_cavalry, trade_reward_fixed_all_3);
            }
            else if(_n_artillary == 1)
            {
                return Math.Max(trade_reward_fixed_3_artillary, trade_reward_fixed_all_3);
            }
            else
            {
                // Two wilds and no infantry, cavalry or artillery card among the IDs earns
                // nothing.
                return 0;
            }
        }
        else
        {
            return Math.Max(trade_reward_fixed_all_3,  Math.Max(trade_reward_fixed_3_infantry,Math.Max(trade_reward_fixed_3_cavalry, trade_reward_fixed_3_artillary)));
        }
    }
	/// <summary>
	/// _n is the trade index. Example: a0 = 4, r = 1.5, _n = 2 gives 4 * 2.25 = 9.
	/// </summary>
	public int calculateGeometricTradeReward(int _n)
	{
		float _a = (float)PRIVATE_geometric_trade_a0;
		float _r = (float)PRIVATE_geometric_trade_r;

		//formula for geometric rate
		return Mathf.RoundToInt(_a * Mathf.Pow(_r, _n));
	}
	public int calculateProgressiveTradeReward(int _n)
	{
		// The start string is parsed on every call as comma-separated integers; an empty or
		// non-numeric entry makes int.Parse throw.
		int[] _start = progressive_trade_start_string.value.Split(",").Select(x => int.Parse(x)).ToArray();
		if(_n < _start.Length)
		{
			return _start[_n];
		}
		else
		{
			// Past the listed values, the reward grows linearly from the last entry. Example:
			// start "4,6,8" with increment 2: _n = 2 gives 8, _n = 3 gives 8 + 1*2 = 10, and _n =
			// 4 gives 8 + 2*2 = 12.
			int diff = (_n + 1) - _start.Length;
			return _start[_start.Length - 1] + diff * progressive_trade_increment;
		}
	}

	/// <summary>
	/// Sums every source as a float, rounds once, then clamps. Example: k 3 and divisor 3 with 14
	/// tiles gives max(3, 14/3 = 4) = 4. One bonus worth 2 at multiplier 1.5 adds 3, one capital at
	/// 2 adds 2, and momentum 0.5 × 3 captures adds 1.5. That is 10.5 before the random parts.
	/// </summary>
	public int calculateTroopGeneration()
	{
		//this is a float so that we have partial troops left. for example 3.5 troops left. super high res parial troop tracker
		float _troops_gain = 0;

		//compensates for small maps
		_troops_gain += Mathf.Max((int)default_generation_k, my_Tiles.Count / (int)default_generation_dividor);

		//bonuses
		float _bonus_generation = 0;
		// Every bonus instance is tested against this team through hasBonus; only held bonuses add
		// their generation times the shared multiplier.
		foreach(SBMFR_Bonus bonus in SBMFR_Bonus.all_instances)
		{
            if (hasBonus(bonus))
            {
				 _bonus_generation += (float)bonus_generation_multiplier * (int)bonus.generation;
            }
        }
		_troops_gain += _bonus_generation;


		//capital generation
		foreach(SBMFR_Tile _tile in my_Tiles)
		{
			if(_tile.has_capital)
			{
				_troops_gain += (int)PRIVATE_capital_troop_generation;
			}
		}

		//momentum scaling
		_troops_gain += (float)momentum_generation_multiplier * n_captures_last_turn.value;

		//random generation
		_troops_gain += GlobalFunctions.randomInt(random_generation_min, random_generation_max);

		//random dice generation

		for(int i = 0; i < dice_generation_n; i++)
		{
			_troops_gain += GlobalFunctions.randomInt(1, 6);
		}

		//Apply low and high limits and round
		int _final = Mathf.RoundToInt(_troops_gain);
		// The Max is applied first and the Min second, so the result never exceeds max_generation,
		// even if min_generation is set higher.
		return Math.Min(Math.Max(min_generation, _final), max_generation);//make sure that generation is within the min and max bounds
	}






	//capturing
	//event
	public static event Action<EventInfo_Oncapture> Oncapture;
	/// <summary>
	/// The capture counterpart of Onattack_MultiplayerBridge: raised only on the server, while
	/// clients raise Oncapture through invokeOncaptureFromMultiplayerBridge.
	/// </summary>
	public static event Action<EventInfo_Oncapture> Oncapture_MultiplayerBridge;

    public static void invokeOncaptureFromMultiplayerBridge(string _string)
    {
        EventInfo_Oncapture _eventInfo = new EventInfo_Oncapture();
        _eventInfo.importFromString(_string);

        Oncapture?.Invoke(_eventInfo);
    }

	/// <summary>
	/// Resolves the stored ID to a tile and casts it directly, so a registered tile that is not an
	/// SBMFR_Tile would throw InvalidCastException rather than return null.
	/// </summary>
	public SBMFR_Tile capture_start
	{
		get{

			PrototypingAssets_Tile _tile = PrototypingAssets_Tile.GET_Tile(capture_start_ID);

			if(_tile == null)
			{
				return null;
			}
			else
			{
				return (SBMFR_Tile)_tile;
			}
		}
	}
	public ObservableInt capture_start_ID
	{
		get{
			return PRIVATE_capture_start_ID;
		}
	}
											  
	public SBMFR_Tile capture_end
	{
		get{
			
			PrototypingAssets_Tile _tile = PrototypingAssets_Tile.GET_Tile(capture_end_ID);

			if(_tile == null)
			{
				return null;
			}
			else
			{
				return (SBMFR_Tile)_tile;
			}
		}
	}
	public ObservableInt capture_end_ID
	{
		get{
			return PRIVATE_capture_end_ID;
		}
	}


	/// <summary>
	/// Completes a capture that TRY_attack left pending. _n_troops must be at least 1 and strictly
	/// below the attacking tile's count, so one troop always stays behind. Each failed guard
	/// returns without changing state.
	/// </summary>
	public void TRY_capture(int _n_troops, bool _move_warlord)
	{	
		if(PrototypingAssets.run_server_code.value == false)
		{
			GlobalFunctions.printWarning("run_server_code == false but TRY_capture was called? are we sure???", this, new object[]{});
		}



        if(_n_troops <= 0)
        {
            GlobalFunctions.printError("cannot capture _n_troops <= 0", this, new object[]{});
            return;
        }
		if(is_my_turn.value == false)
		{
			GlobalFunctions.print("is_my_turn == false... returning", this, new object[]{});
			return;
		}
		if(current_turn_state.value != turn_state_capture)
		{
			GlobalFunctions.print("not in the capture state... returning", this, new object[]{});
			return;
		}

		if(capture_start == null)
		{
			GlobalFunctions.print("capture_start is null... returning", this, new object[]{});
			return;
		}
		if(capture_end == null)
		{
			GlobalFunctions.print("capture_end is null... returning", this, new object[]{});
			return;
		}

		if(is_defeated.value == true)
		{
			GlobalFunctions.print("I have been defeated... returning", this, new object[]{});
			return;
		}

		if(capture_start.n_troops <= _n_troops)
		{
			GlobalFunctions.printError("capture_start.n_troops <= _n_troops... returning", this, new object[]{});
			return;
		}



		//ok now lets do it!
		capture(_n_troops, _move_warlord);

		// capture sets the state back to attack; reaching the per-turn capture limit overrides
		// that by moving straight to fortify.
		if(n_captures_this_turn >= max_n_captures_per_turn)
		{
			TRY_enterFortifyState();
		}
    }

    /// <summary>
    /// Does no validation of its own and relies on TRY_capture's guards; both tiles are cast and
    /// used without null checks.
    /// </summary>
    private void capture(int _n_troops, bool _move_warlord)
	{
        SBMFR_Tile _capture_start = (SBMFR_Tile)PrototypingAssets_Tile.GET_Tile(capture_start_ID);
        SBMFR_Tile _capture_end = (SBMFR_Tile)PrototypingAssets_Tile.GET_Tile(capture_end_ID);
        _capture_end.n_troops.value += _n_troops;
        _capture_start.n_troops.value -= _n_troops;
        // The warlord moves only when asked, when the start tile has one and when the destination
        // has none, so two warlords never share a tile.
        if(_move_warlord && _capture_start.has_warlord.value == true && _capture_end.has_warlord == false)
        {
            _capture_start.has_warlord.value = false;
            _capture_end.has_warlord.value = true;
        }


        // Clearing the IDs and returning to the attack state ends the pending capture, so a second
        // TRY_capture fails its state check until another attack wins.
        capture_end_ID.value = PrototypingAssets_Tile.null_ID;
        capture_start_ID.value = PrototypingAssets_Tile.null_ID;
        n_captures_this_turn.value += 1;
        current_turn_state.value = turn_state_attack;



        //invoke event :)
        EventInfo_Oncapture _captureEvent = new EventInfo_Oncapture();
        _captureEvent.Team_ID = team_ID;
        _captureEvent.Tile_ID = _capture_end.ID;
        _captureEvent.capture_start_ID = _capture_start.ID;
        _captureEvent.n_troops = _n_troops;
        _captureEvent.move_warlord = _move_warlord;


		//spoils of war card drawing
		if(SBMFR_ReplaySystem.instance.is_enabled.value == false && spoils_of_war_probability.value >= 0 && GlobalFunctions.randomFloat(0, 1) <= spoils_of_war_probability.value)
		{
			if(debugging)
			{
				GlobalFunctions.print("drawing a territory card because of spoils_of_war_probability", this, new object[]{});
			}
			drawTerritoryCard();
		}



		if(PrototypingAssets.run_server_code.value == true)
		{
			Oncapture_MultiplayerBridge?.Invoke(_captureEvent);
		}


		//this is for the battle log only. minor detail
		if(SBMFR_BattleLog.instance != null)
		{
			SBMFR_BattleLog.instance.EventReceiver_Oncapture(_captureEvent);
		}

        //invoke event
        Oncapture?.Invoke(_captureEvent);
		
		//endgame logic code that is stuffed into SBMFR_MainGame so that it can be handled for all Teams at once
		SBMFR_MainGame.instance.endGameCheck();
	}



	//deploying
	public bool canDeploy(SBMFR_Tile _Tile, bool _ignore_turn_state_check)
	{
		//did i lose?
		if(is_defeated.value == true)
		{
			if(debugging)
			{
				GlobalFunctions.print("I have been defeated... returning false", this, new object[]{});
			}
			return false;
		}
		//check if it is my turn and its my tile
		if(is_my_turn.value == false)
		{
			if(debugging)
			{
				GlobalFunctions.print("not my turn... returning false", this, new object[]{});
			}
			return false;
		}

		// A tile not owned by this team is accepted only when deploying to allies is enabled and
		// its owner passes isAlly.
		SBMFR_Team _team = _Tile.my_Team;
		if(_team != this)
		{
			if(allow_deploy_to_ally_Tiles == false)
			{
				if(debugging)
				{
					GlobalFunctions.print("the tile doesnt belong to me and I am not allowed to deploy to ally tiles... returning false", this, new object[]{});
				}
				return false;
			}
			else if(isAlly(_team) == false)
			{
				GlobalFunctions.print("the tile doesnt belong to me or an ally... returning false", this, new object[]{});
				return false;
			}
				
		}


		// Under central command, a non-capital tile is deployable only if findPath returns a
		// non-empty path from at least one of this team's capitals; a team with no capitals cannot
		// deploy to non-capital tiles. Capital tiles skip the path search.
		if(central_command.value == true)
		{
			if(_Tile.has_capital == false)
			{
				List<SBMFR_Tile> _my_capital_Tiles = my_Tiles.Where(x => x.has_capital.value == true).ToList();
				if(_my_capital_Tiles.Count <= 0)
				{
					return false;
				}

				bool _can_deploy = false;
				foreach(SBMFR_Tile _tile in _my_capital_Tiles)
				{
					List<SBMFR_Tile> _path = findPath(_tile, _Tile);
					if(_path != null && _path.Count > 0)
					{
						_can_deploy = true;
						break;
					}
				}
				if(_can_deploy == false)
				{
					return false;
				}
			}
		}

		

		//check the turn state
		if(_ignore_turn_state_check == false)
		{
			// The state rule is checked last, so callers passing _ignore_turn_state_check still
			// get the ownership and central-command checks.
			if(current_turn_state.value != turn_state_deploy)
			{
				if(debugging)
				{
					GlobalFunctions.print("not in the deploy state... returning false", this, new object[]{});
				}
				return false;
			}
		}


		return true;

	}
}
