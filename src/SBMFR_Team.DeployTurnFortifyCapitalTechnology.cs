/*
 * Runs one team's turn actions in a multiplayer strategy game: deploying troops, fortifying,
 * placing capitals, exchanging troops for shop or technology credits, buying technologies, drawing
 * territory cards and ending the turn. Several public TRY_ methods validate through a can... check
 * and then call a private worker that changes tile and team values, writes to the battle log when
 * one exists and raises static events. Deploy, fortify and capital placement also raise a
 * _MultiplayerBridge event for relaying, and the static invoke...FromMultiplayerBridge methods
 * rebuild a relayed event from its string. The turn state moves through capital placement, force
 * trade-in, deploy, attack, fortify and waiting, and endTurn finishes a pending capital placement
 * or deployment on a random candidate tile before passing control to capitals mode or the turn
 * manager. Helpers cover pathfinding across own and allied tiles, sight under fog of war, bonus
 * ownership, trade validity and final game placement.
 */
using Godot;
using System;
using System.Linq;
using System.Collections.Generic;

public partial class SBMFR_Team : Node
{
	/// <summary>
	/// Raised by deploy only when server code runs; Ondeploy below is raised on every deploy and by
	/// the relay entry point.
	/// </summary>
	public static event Action<EventInfo_Ondeploy> Ondeploy_MultiplayerBridge;
	public static event Action<EventInfo_Ondeploy> Ondeploy;
	/// <summary>
	/// Rebuilds the event from its string form and raises only Ondeploy, not the bridge event, so a
	/// relayed deploy is not sent out again.
	/// </summary>
	public static void invokeOndeployFromMultiplayerBridge(string _event_string)
	{
		EventInfo_Ondeploy _EventInfo = new();
		_EventInfo.importFromString(_event_string);
		Ondeploy?.Invoke(_EventInfo);
	}
	/// <summary>
	/// Returns true only when troops were actually placed; each rejection returns false without
	/// changing any value.
	/// </summary>
	public bool TRY_deploy(SBMFR_Tile _Tile, int _n_troops, bool _ending_turn = false)
	{
		if(!PrototypingAssets.run_server_code.value)
		{
			GlobalFunctions.printWarning("run_server_code == false but TRY_deploy was called? are we sure???",this);
		}
		if(!canDeploy(_Tile, false))
		{
			if(debugging)
			{
				GlobalFunctions.print("unable to deploy to the tile with id "+_Tile.ID,this);
			}
			return false;
		}
		if(_n_troops <= 0)
		{
			if(debugging)
			{
				GlobalFunctions.print("bad _n_troops value... "+_n_troops,this);
			}
			return false;
		}
		if(this.deployable_troops.value < _n_troops)
		{
			if(debugging)
			{
				GlobalFunctions.print("this.deployable_troops.value < _n_troops...",this);
			}
			return false;
		}
		this.deploy(_Tile, _n_troops);
		// When endTurn auto-deploys it passes _ending_turn true, so the state is not switched to
		// attack here before endTurn sets it to waiting.
		if(!_ending_turn)
		{
			// Example: 5 deployable troops, deploy 5, the count drops to 0 and the team moves
			// straight to the attack state; deploying 3 leaves 2 and keeps the deploy state.
			if(this.deployable_troops.value <= 0)
			{
				this.current_turn_state.value = turn_state_attack;
			}
		}
		return true;
	}
	/// <summary>
	/// Does no checks of its own, so callers must validate first; it adds to the tile, takes from
	/// the deployable pool, then notifies the relay, the battle log and local listeners in that
	/// order.
	/// </summary>
	private void deploy(SBMFR_Tile _Tile, int _n_troops)
	{
		_Tile.n_troops.value += _n_troops;
		this.deployable_troops.value -= _n_troops;
		EventInfo_Ondeploy _EventInfo = new();
		_EventInfo.team_ID = this.team_ID;
		_EventInfo.tile_ID = _Tile.ID.value;
		_EventInfo.n_troops = _n_troops;
		if(PrototypingAssets.run_server_code.value)
		{
			SBMFR_Team.Ondeploy_MultiplayerBridge?.Invoke(_EventInfo);
		}
		if(SBMFR_BattleLog.instance != null)
		{
			SBMFR_BattleLog.instance.EventReceiver_Ondeploy(_EventInfo);
		}
		SBMFR_Team.Ondeploy?.Invoke(_EventInfo);


	}
	/// <summary>
	/// Checks run in priority order and the first that matches decides the state: pending capital
	/// placements come before a full hand, and only when neither applies is the deploy state
	/// entered and true returned.
	/// </summary>
	private bool TRY_enterDeployState()
	{
		if(this.required_capital_placements.value > 0)
		{
			this.current_turn_state.value = turn_state_capital_placement;
			return false;
		}
		// Example: with max_n_cards of 5 and 5 cards held, the team is forced to trade in before
		// it may deploy.
		if(this.territory_card_IDs.Count >= this.max_n_cards)
		{
			this.current_turn_state.value = turn_state_force_trade_in;
			return false;
		}
		// The flag limits troop generation to once per turn, so re-entering the deploy state after
		// a trade-in does not add the generated troops a second time.
		if(this.has_called_calculateTroopGeneration_this_turn.value == false)
		{
			this.deployable_troops.value += this.calculateTroopGeneration();
			this.has_called_calculateTroopGeneration_this_turn.value = true;
		}
		this.current_turn_state.value = turn_state_deploy;
		return true;
	}
	public static event Action<EventInfo_OndetonateLandMines> OndetonateLandMines;
	/// <summary>
	/// Each entry in landmine_IDs is one mine on that tile ID, so duplicates stack.
	/// </summary>
	private void detonateLandMines(SBMFR_Tile _Tile)
	{
		int n_landmines = 0;
		foreach (var item in this.landmine_IDs)
		{
			if(item == _Tile.ID.value)
			{
				n_landmines++;
			}
		}
		if(n_landmines <= 0)
		{
			return;
		}
		// Each mine subtracts landmine_damage, clamped at zero. Example: 2 mines, damage 3, 5
		// troops gives 2 after the first and 0 after the second.
		for (int i = 0; i < n_landmines; i++)
		{
			_Tile.n_troops.value = Math.Max(0, _Tile.n_troops.value-(int)this.landmine_damage);
			this.landmine_IDs.Remove(_Tile.ID);
		}
		// Raised only when at least one mine went off, because the zero case returned above.
		EventInfo_OndetonateLandMines _EventInfo = new();
		_EventInfo.Team = this;
		_EventInfo.Tile = _Tile;
		_EventInfo.n_landmines = n_landmines;
		SBMFR_Team.OndetonateLandMines?.Invoke(_EventInfo);
	}
	/// <summary>
	/// Returns the drawn card ID, which is a tile ID or PrototypingAssets_Tile.null_ID for a
	/// wildcard, or -999 when no card is left to draw.
	/// </summary>
	public int drawTerritoryCard()
	{
		if(!PrototypingAssets.run_server_code.value)
		{
			GlobalFunctions.printWarning("are we sure this code should be running?",this);
		}
		// The deck holds each tile ID once plus one null_ID entry per wildcard.
		List<int> valid_IDs = SBMFR_Tile.all_instances_as_SBMFR.Select(x => x.ID.value).ToList();
		for (int i = 0; i < SBMFR_MainGameVariables.instance.n_wildcards; i++)
		{
			valid_IDs.Add(PrototypingAssets_Tile.null_ID);
		}
		// List.Remove drops only the first match, so each wildcard held by any team removes
		// exactly one wildcard copy from the deck.
		foreach (var team in SBMFR_Team.all_instances)
		{
			foreach (var item in team.PRIVATE_territory_card_IDs)
			{
				valid_IDs.Remove(item);
			}
		}
		if(valid_IDs.Count <= 0)
		{
			return -999;
		}
		int drawn_card = GlobalFunctions.GetRandomItem(valid_IDs);
		this.PRIVATE_territory_card_IDs.Add(drawn_card);
		// Written as "DrawTerritoryCardEvent:" followed by team ID and card ID, comma separated.
		string _log_string = "DrawTerritoryCardEvent:"+this.team_ID.value+","+drawn_card;
		if(SBMFR_BattleLog.instance != null)
		{
			SBMFR_BattleLog.instance.addToServerLog(_log_string);
		}
		return drawn_card;
	}
	public static event Action<SBMFR_Team> OnendTurn_MultiplayerBridge;
	public static event Action<SBMFR_Team> OnendTurn;
	/// <summary>
	/// Looks the team up by ID and raises only OnendTurn, not the bridge event; GET_Team returns
	/// null for an unknown ID, which is passed on as is.
	/// </summary>
	public static void invokeOnendTurnFromMultiplayerBridge(int _Team_ID)
	{
		SBMFR_Team _Team = SBMFR_Team.GET_Team(_Team_ID);
		SBMFR_Team.OnendTurn?.Invoke(_Team);
	}
	public void endTurn()
	{
		if(debugging)
		{
			GlobalFunctions.print("ending the turn!",this);
		}
		// A team still owing a capital has one placed on a random candidate; the true flag stops
		// TRY_placeCapital from calling endTurn again.
		if(this.current_turn_state == turn_state_capital_placement && this.capital_candidates.Count > 0)
		{
			SBMFR_Tile candidate = GlobalFunctions.GetRandomItem(this.capital_candidates);
			this.TRY_placeCapital(candidate, true);
		}
		if(this.current_turn_state.value == turn_state_force_trade_in)
		{
			this.handleForceTradeInState();
		}
		// Remaining deployable troops all go to one random candidate tile, and _ending_turn true
		// keeps TRY_deploy from moving to the attack state.
		if(this.current_turn_state == turn_state_deploy && this.deploy_candidates.Count > 0)
		{
			SBMFR_Tile candidate = GlobalFunctions.GetRandomItem(this.deploy_candidates);
			this.TRY_deploy(candidate, (int)this.deployable_troops, true);
		}
		if(this.current_turn_state == turn_state_capture)
		{
			// this is a bit wasteful... 
			// to save on RAM I could just have the server calculate this and manually make the logs...
			this.capture(1, false);
		}
		// Set before the game-over check so a finished game still leaves this team out of its
		// turn.
		this.PRIVATE_current_turn_state.value = turn_state_waiting;
		this.is_my_turn.value = false;
		if(SBMFR_MainGameVariables.instance.game_over_flag)
		{
			// game is over already!!! don't do more logging or any more signal emitting!
			return;
		}
		if(SBMFR_ReplaySystem.instance.is_enabled.value == false)
		{
			// A card is drawn only by a team that still holds tiles and captured at least once
			// this turn; during replays cards and battle log entries come from the recorded log
			// instead of being generated here.
			if(this.my_Tiles.Count > 0 && this.n_captures_this_turn.value > 0)
			{
				this.drawTerritoryCard();
			}

			if(SBMFR_BattleLog.instance != null)
			{
				SBMFR_BattleLog.instance.EventReceiver_OnendTurn(this);
			}
		}
		// Until capitals-mode setup is complete, turn order is handed to capitals mode; after that
		// the turn manager takes over.
		if(SBMFR_MainGameVariables.instance.capitals_mode_setup_complete.value == false)
		{
			SBMFR_CapitalsMode.instance.EventReceiver_OnendTurn(this);
		}
		else
		{
			SBMFR_TurnManager.instance.EventReceiver_OnendTurn(this);
		}
		if(PrototypingAssets.run_server_code.value == true)
		{
			SBMFR_Team.OnendTurn_MultiplayerBridge?.Invoke(this);
		}
		SBMFR_Team.OnendTurn?.Invoke(this);
	}
	/// <summary>
	/// Every team receiving the capture runs this, so each one detonates its own mines on the
	/// captured tile, and only server code runs it.
	/// </summary>
	private void EventReceiver_Oncapture(SBMFR_Team.EventInfo_Oncapture _EventInfo)
	{
		if(!PrototypingAssets.run_server_code.value)
		{
			return;
		}
		// 1. landmines
		this.detonateLandMines(_EventInfo.Tile);
		// 2. increment (ignore capture penalty)
		if(_EventInfo.Team == this)
		{
			// Only the capturing team gains time, added both to its end-of-turn timestamp and its
			// chess clock.
			this.end_turn_timestamp.value += this.capture_increment.value;
			this.PRIVATE_remaining_chess_clock_seconds.value += this.capture_increment.value;
		}
		// 3. see if this team needs to Ondefeated
		if(this.is_defeated.value)
		{
			return;
		}
		if(this.my_Tiles.Count > 0)
		{
			return; /* of course they are not defeated */
		}
		// The capturing team counts as the killer, receives this team's inventory, and then the
		// defeat is recorded before the game checks whether it should end.
		this.EventReceiver_Onkilled(_EventInfo.Team);
		this.EventReceiver_Ondefeated("killed");
		SBMFR_MainGame.instance.endGameCheckBecauseOfAssassinMode();
	}
	public void EventReceiver_Ondefeated(string _reason)
	{
		if(debugging)
		{
			GlobalFunctions.print("I was just defeated... reason = '"+_reason+"'",this);
		}
		// defeated_index values start at -1, so the first defeated team gets 0 and each later one
		// a higher number; game_over_placement ranks later defeats better.
		this.defeated_index.value = SBMFR_Team.all_instances.Max(x => x.defeated_index.value)+1;
		this.is_defeated.value = true;
		// A team defeated during its own turn has its turn ended so play moves on.
		if(this.is_my_turn.value == true)
		{
			this.endTurn();
		}
		// When a royalty team falls, every ally falls with it and takes the same defeated_index,
		// so they tie in the final placement.
		if(this.is_royalty)
		{
			foreach(var team in SBMFR_Team.all_instances)
			{
				if(this.isAlly(team) && team != this)
				{
					team.EventReceiver_Ondefeated("my royalty was defeated");
					team.defeated_index.value = this.defeated_index.value;
				}
			}
		}
	}
	/// <summary>
	/// Counts geometric trades made by other teams, and only while the shared geometric mode is on.
	/// </summary>
	public void EventReceiver_OngeometricTrade(SBMFR_Team _Team)
	{
		if(_Team == this)
		{
			return;
		}
		if(this.shared_geometric_mode.value == false)
		{
			return;
		}
		this.n_geometric_trades.value += 1;
	}
	public void EventReceiver_Onkilled(SBMFR_Team _killer)
	{
		if(debugging)
		{
			GlobalFunctions.print("i was just killed by team with id = "+_killer.team_ID.value,this);
		}
		// Besides moving cards, items and credits to the killer, the killer earns its own reward
		// for the kill.
		this.killer_ID.value = _killer.team_ID.value;
		this.giveInventory(_killer);
		_killer.shop_credits.value += _killer.shop_credit_reward_for_killing_other.value;
	}
	private void EventReceiver_OntradeInCards(SBMFR_Team _Team, int[] _card_IDs)
	{
		if(_Team != this)
		{
			return;
		}
		if(debugging)
		{
			GlobalFunctions.print("I just traded!",this);
		}
		// Re-runs the state selection after this team's own trade; if the hand is still at the
		// card limit the team stays in force trade-in.
		this.TRY_enterDeployState();
	}
	public void EventReceiver_OnTradeProgressive(SBMFR_Team _Team)
	{
		if(_Team == this)
		{
			return;
		}
		if(this.shared_progressive_mode == false)
		{
			return;
		}
		this.n_progressive_trades.value += 1;
	}
#region SBMFR STUFF
#region SHOP
	/// <summary>
	/// Each call converts exactly one credit into credit_to_troop_exchange_rate deployable troops
	/// and does not change the turn state.
	/// </summary>
	public void TRY_exchangeCreditsForTroops()
	{
		if(this.shop_credits.value <= 0)
		{
			GlobalFunctions.print("no credits... returning",this);
			return;
		}
		GlobalFunctions.printWarning("what if we are not in the deploy state?",this);
		this.shop_credits.value -= 1;
		this.deployable_troops.value += (int)this.credit_to_troop_exchange_rate;
	}
	/// <summary>
	/// After an exchange, as TRY_deploy does: with no troops left to deploy, the turn moves on.
	/// </summary>
	private void moveOnWithNoTroopsToDeploy()
	{
		// Only the deploy state moves on, so an exchange made in any other state leaves the state
		// unchanged.
		if(this.deployable_troops.value <= 0 && this.current_turn_state.value == turn_state_deploy)
		{
			this.current_turn_state.value = turn_state_attack;
		}
	}
	public static event Action<SBMFR_Team> OnexchangeTroopsForShopCredit;
	public void TRY_exchangeTroopsForShopCredit()
	{
		// Example: with an exchange rate of 3 and 7 deployable troops the team ends with 4 troops
		// and one more shop credit; with 2 troops nothing happens.
		if(this.deployable_troops < this.troop_to_credit_exchange_rate)
		{
			if(debugging)
			{
				GlobalFunctions.print("trying to exchange troops for credits! but I don't have enough deployable_troops",this);
			}
			return;
		}
		if(debugging)
		{
			GlobalFunctions.print("exchanged troops for credits!",this);
		}
		this.shop_credits.value += 1;
		this.deployable_troops.value -= (int)this.troop_to_credit_exchange_rate;
		this.moveOnWithNoTroopsToDeploy();
		if(SBMFR_BattleLog.instance != null)
		{
			SBMFR_BattleLog.instance.EventReceiver_OnexchangeTroopsForShopCredit(this);
		}
		SBMFR_Team.OnexchangeTroopsForShopCredit?.Invoke(this);
	}
	public static event Action<SBMFR_Team> OnexchangeTroopsForTechnologyCredit;
	public void TRY_exchangeTroopsForTechnologyCredit()
	{
		if(this.deployable_troops.value < this.troop_to_technology_credit_exchange_rate)
		{
			if(debugging)
			{
				GlobalFunctions.print("trying to exchange troops for research credits! but I don't have enough deployable_troops",this);
			}
			return;
		}
		if(debugging)
		{
			GlobalFunctions.print("exchanged troops for research credits!",this);
		}
		// Works like the shop exchange, using the technology exchange rate and raising its own
		// battle log entry and event.
		this.technology_credits.value += 1;
		this.deployable_troops.value -= (int)this.troop_to_technology_credit_exchange_rate;
		this.moveOnWithNoTroopsToDeploy();
		if(SBMFR_BattleLog.instance != null)
		{
			SBMFR_BattleLog.instance.EventReceiver_OnExchangeTroopsForTechnologyCredit(this);
		}
		SBMFR_Team.OnexchangeTroopsForTechnologyCredit?.Invoke(this);
	}
#endregion
#region FORTIFY
	/// <summary>
	/// The turn-state check can be skipped by the caller; the defeat, turn, ownership, troop count
	/// and path checks always run.
	/// </summary>
	public bool canFortify(SBMFR_Tile _from, SBMFR_Tile _to, int _n_troops, bool _ignore_turn_state_check)
	{
		if(!_ignore_turn_state_check)
		{
			if(this.current_turn_state != turn_state_fortify)
			{
				return false;
			}
		}
		if(this.is_defeated.value == true)
		{
			if(debugging)
			{
				GlobalFunctions.print("i have been defeated... returning false",this);
			}
			return false;
		}
		if(this.is_my_turn.value == false)
		{
			if(debugging)
			{
				GlobalFunctions.print("not my turn... returning false",this);
			}
			return false;
		}
		// Only this team's own troops move: the source tile must be this team's.
		if(_from.my_Team != this)
		{
			return false;
		}
		// At least one troop must stay behind: a tile with 5 troops can send at most 4.
		if(_from.n_troops <= _n_troops)
		{
			return false;
		}
		if(_n_troops <= 0)
		{
			return false;
		}
		// findPath returns null when no chain of own or allowed allied tiles links the two tiles.
		List<SBMFR_Tile> path = this.findPath(_from, _to);
		if(path == null)
		{
			return false;
		}
		if(_from == _to)
		{
			return false;
		}
		return true;
	}
	public static event Action<EventInfo_Onfortify> Onfortify;
	public static event Action<EventInfo_Onfortify> Onfortify_MultiplayerBridge;
	/// <summary>
	/// Rebuilds the event from its string and raises only Onfortify, not the bridge event.
	/// </summary>
	public static void invokeOnfortifyFromMultiplayerBridge(string _string)
	{
		EventInfo_Onfortify _EventInfo = new();
		_EventInfo.importFromString(_string);
		Onfortify?.Invoke(_EventInfo);
	}
	public void TRY_fortify(SBMFR_Tile _from, SBMFR_Tile _to, int _n_troops, bool _move_warlord)
	{
		if(!PrototypingAssets.run_server_code.value)
		{
			GlobalFunctions.printWarning("run_server_code == false but TRY_fortify was called? are we sure???",this);
		}
		if(!this.canFortify(_from, _to, _n_troops, false))
		{
			if(debugging)
			{
				GlobalFunctions.print("this.canFortify returned false... returning",this);
			}
			return;
		}
		this.fortify(_from, _to, _n_troops, _move_warlord);
		// Outside replays, reaching max_n_fortifies_per_turn ends the turn at once; with a limit
		// of 1 the first fortify ends it.
		if(SBMFR_ReplaySystem.instance.is_enabled.value == false)
		{
			if(this.n_fortifies_this_turn >= this.max_n_fortifies_per_turn)
			{
				this.endTurn();
			}
		}
	}
	/// <summary>
	/// Fortify is reachable only from the attack state; any other state leaves the call without
	/// effect.
	/// </summary>
	public void TRY_enterFortifyState()
	{
		if(this.current_turn_state != turn_state_attack)
		{
			return;
		}
		this.current_turn_state.value = turn_state_fortify;
	}
	private void fortify(SBMFR_Tile _from, SBMFR_Tile _to, int _n_troops, bool _move_warlord)
	{
		_from.n_troops.value -= _n_troops;
		_to.n_troops.value += _n_troops;
		// The warlord moves only when asked, when the source has one and when the target has none,
		// so a tile never holds two.
		if(_move_warlord == true && _from.has_warlord.value == true && _to.has_warlord.value == false)
		{
			_from.has_warlord.value = false;
			_to.has_warlord.value = true;
		}
		
		// This counter is what TRY_fortify compares against the per-turn limit.
		this.n_fortifies_this_turn.value += 1;
		EventInfo_Onfortify _EventInfo = new();
		_EventInfo.fortify_start_ID = _from.ID;
		_EventInfo.fortify_target_ID = _to.ID;
		_EventInfo.n_troops = _n_troops;
		_EventInfo.move_warlord = _move_warlord;
		SBMFR_Team.Onfortify_MultiplayerBridge?.Invoke(_EventInfo);
		if(SBMFR_BattleLog.instance != null)
		{
			SBMFR_BattleLog.instance.EventReceiver_Onfortify(_EventInfo);
		}
		SBMFR_Team.Onfortify?.Invoke(_EventInfo);
		
	}
#endregion
#region ESTIMATIONS
	/// <summary>
	/// Ranks from 0 for winners; a team neither winning nor defeated ranks 1 upward by total
	/// troops, and defeated teams follow them, the most recently defeated first.
	/// </summary>
	public int game_over_placement
	{
		get
		{
			int index = SBMFR_Team.all_instances.IndexOf(this);
			List<SBMFR_Team> _winners = SBMFR_Team.all_instances.Where(x => x.is_winner).ToList();
			List<SBMFR_Team> _non_eliminat_losers = SBMFR_Team.all_instances.Where(x => !_winners.Contains(x) && x.defeated_index.value == -1).ToList();
			List<SBMFR_Team> _true_losers = SBMFR_Team.all_instances.Where(x => x.defeated_index.value != -1).OrderByDescending(x => x.defeated_index.value).ToList();
			if(_winners.Contains(this))
			{
				index = 0;
			}
			else if(this.defeated_index.value != -1) // meaning I lost
			{
				// Example with A winning, B still alive, C defeated at index 0 and D at index 1: A
				// is 0, B is 1, D is 1+1+0 = 2 and C is 1+1+1 = 3.
				index = 1+_non_eliminat_losers.Count+_true_losers.IndexOf(this);
			}
			else
			{
				index = _non_eliminat_losers.OrderByDescending(x => x.my_Tiles_troop_count).ToList().IndexOf(this)+1;
			}
			return index;
		}
	}
#endregion
	/// <summary>
	/// Tests each neighbour of _from with canAttack for a single troop, passing the caller's flag
	/// for skipping the troop-count check.
	/// </summary>
	public List<SBMFR_Tile> GET_attackCandidates(SBMFR_Tile _from, bool _ignore_n_troops_check)
	{
		List<SBMFR_Tile> candidates = new();
		foreach(SBMFR_Tile _to in _from.graph_connections)
		{
			if(this.canAttack(_from, _to, 1,true, _ignore_n_troops_check))
			{
				candidates.Add(_to);
			}
		}
		return candidates;
	}
#endregion
#region NON SBMFR STUFF
	/// <summary>
	/// Linear search returning the first team with this ID, or null when none matches.
	/// </summary>
	public static SBMFR_Team GET_Team(int _ID)
	{
		foreach(SBMFR_Team _Team in SBMFR_Team.all_instances)
		{
			if(_Team.team_ID.value == _ID)
			{
				return _Team;
			}
		}
		return null;
	}
	/// <summary>
	/// Moves cards, purchased items and shop credits to _Team and empties them here, so nothing is
	/// held by both teams afterwards.
	/// </summary>
	public void giveInventory(SBMFR_Team _Team)
	{
		_Team.territory_card_IDs.AddRange(this.territory_card_IDs);
		this.territory_card_IDs.Clear();
		_Team.purchased_items.AddRange(this.purchased_items);
		this.purchased_items.Clear();
		_Team.shop_credits.value += this.shop_credits.value;
		this.shop_credits.value = 0;
	}
	public bool hasBonus(SBMFR_Bonus _Bonus)
	{
		// this might get called before _Tile.my_Team is determined...
		// rubbish... it just means someone is going to have double sight potentially
		// if it has blizzard... e.g. first turn of the game
		// that should be handled by the spirit anyway...
		
		List<int> my_Tile_IDs = this.my_Tiles.Select(x => x.ID.value).ToList();
		// A bonus is held when every one of its tiles that is not under blizzard is owned;
		// blizzard tiles and tiles that cannot be found are skipped, so a bonus with no checkable
		// tiles counts as held.
		foreach(int ID in _Bonus.my_Tile_IDs)
		{
			PrototypingAssets_Tile prototyping_Tile = PrototypingAssets_Tile.GET_Tile(ID);
			SBMFR_Tile _Tile = (SBMFR_Tile)prototyping_Tile;
			if(_Tile == null)
			{
				GlobalFunctions.printError(
					"Team.hasBonus _Tile was null?!?! was looking for a Tile with id = "+ID+" while trying to determine "+
					"if Team has bonus called '"+_Bonus.bonus_name+"'",
					this
				);
				continue;
			}
			if(_Tile.has_blizard)
			{
				continue;
			}
			if(!my_Tile_IDs.Contains(ID))
			{
				return false;
			}
		}
		return true;
	}
	public bool hasSight(SBMFR_Tile _Tile)
	{
		if(this.hasDirectSight(_Tile))
		{
			return true;
		}
		// Sight is also granted by any other team that shares vision and lists this team in its
		// allies and has direct sight of the tile.
		foreach(var team in SBMFR_Team.all_instances)
		{
			if(team == this)
			{
				continue;
			}
			if(!team.share_vision_with_allies.value == true)
			{
				continue;
			}
			if(!team.allies.Contains(this))
			{
				continue;
			}
			if(team.hasDirectSight(_Tile))
			{
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Checks run in order and the first match decides: spy satellite sees everything, blizzard
	/// tiles are always visible, dense fog shows only own tiles, no fog shows everything, and
	/// otherwise own tiles and their neighbours are visible.
	/// </summary>
	public bool hasDirectSight(SBMFR_Tile _Tile)
	{
		if(purchased_technologies.Contains(SBMFR.technology_spy_satellite))
		{
			return true;
		}
		if(_Tile.has_blizard.value == true)
		{
			return true;
		}
		if(this.enable_dense_fow.value == true)
		{
			return _Tile.my_Team == this;
		}
		if(this.enable_fow == false)
		{
			return true;
		}
		if(_Tile.my_Team == this)
		{
			return true;
		}
		foreach(SBMFR_Tile _myTile in my_Tiles)
		{
			if(_myTile.graph_connections.Contains(_Tile))
			{
				return true;
			}
		}
		return false;
	}
	public bool hasTerritoryCards(int[] _card_IDs)
	{
		GlobalFunctions.printWarning("unimplemented...",this);
		return false;
	}
	/// <summary>
	/// alliance_string is a comma-separated list of team IDs; an empty string means free for all
	/// and nobody is an ally.
	/// </summary>
	public bool isAlly(SBMFR_Team _other)
	{
		if(this.alliance_string.Length <= 0)
		{
			return false; // free for all
		}
		if(_other == null)
		{
			return false;
		}
		int[] allies = this.alliance_string.value.Split(",").Select(x => int.Parse(x)).ToArray();
		if(allies.Contains(_other.team_ID.value))
		{
			return true;
		}
		return false;
	}
	/// <summary>
	/// A valid trade is exactly three cards with no repeated non-wild ID, and either at least one
	/// wild, three of one kind, or one of each kind. Example: infantry, infantry, cavalry fails.
	/// </summary>
	public bool isValidTrade(int[] _card_IDs)
	{
		if(_card_IDs.Length != 3)
		{
			return false;
		}
		int n_wilds = SBMFR_TerritoryCard.GET_n_wilds(_card_IDs);
		int n_infantries = SBMFR_TerritoryCard.GET_n_infantry(_card_IDs);
		int n_cavalries = SBMFR_TerritoryCard.GET_n_cavalry(_card_IDs);
		int n_artillaries = SBMFR_TerritoryCard.GET_n_artillary(_card_IDs);
		if(GlobalFunctions.hasDuplicates(_card_IDs.Where(x => x != PrototypingAssets_Tile.null_ID).ToArray()))
		{
			GlobalFunctions.print("invalid trade... there are duplicates",this);
			return false;
		}
		if(n_wilds != 0) // this is true even if the wild card is null... so it doens't guranteen extra troops...
		{
			return true;
		}
		if(n_infantries == 3)
		{
			return true;
		}
		if(n_cavalries == 3)
		{
			return true;
		}
		if(n_artillaries == 3)
		{
			return true;
		}
		if(n_infantries == 1 && n_cavalries == 1 && n_artillaries == 1)
		{
			return true;
		}
		return false;
	}
	/// <summary>
	/// Shortest-path search with a uniform cost of 1 per step, so it finds a path with the fewest
	/// tiles; a step may only enter tiles owned by the starting tile's team, or by its allies when
	/// allow_move_through_ally_Tiles is on.
	/// </summary>
	public List<SBMFR_Tile> findPath(SBMFR_Tile _from, SBMFR_Tile _to)
	{
		List<SBMFR_Tile> nodesToVisit = new List<SBMFR_Tile> {_from}; // Start node
        HashSet<SBMFR_Tile> visitedNodes = new HashSet<SBMFR_Tile>();
        Dictionary<SBMFR_Tile, SBMFR_Tile> cameFrom = new Dictionary<SBMFR_Tile, SBMFR_Tile>();
		var gScore = SBMFR_Tile.all_instances_as_SBMFR.ToDictionary( tile => tile, tile => float.MaxValue);
		gScore[_from] = 0;

        while (nodesToVisit.Count > 0)
        {
            // Takes the open tile with the lowest cost so far; tiles not yet reached keep
            // float.MaxValue.
            SBMFR_Tile current = nodesToVisit.OrderBy(tile => gScore[tile]).First();

            if (current == _to) // Reached the goal
            {
                // Example on a chain A-B-C owned by the team: A costs 0, B gets 1 with A as its
                // predecessor, C gets 2 with B, and reaching C returns A, B, C.
                return ReconstructPath(cameFrom, current);
            }

            nodesToVisit.Remove(current);
            visitedNodes.Add(current);

            foreach (SBMFR_Tile neighbor in current.graph_connections)
            {
                if(visitedNodes.Contains(neighbor))
				{
					continue;
				}
				// Because the target must also pass this ownership test to be entered, a path
				// never ends on an enemy tile.
				if(!(neighbor.my_Team == _from.my_Team || (_from.my_Team.isAlly(neighbor.my_Team) && !(_from.my_Team.allow_move_through_ally_Tiles == false))))
                {
                    continue;
                }

                float tentativeGScore = gScore[current] + Distance(current, neighbor);

                if (!nodesToVisit.Contains(neighbor))
                {
                    nodesToVisit.Add(neighbor);
                }
                else if (tentativeGScore >= gScore[neighbor])
                {
                    continue;
                }

                cameFrom[neighbor] = current;
                gScore[neighbor] = tentativeGScore;
            }
        }

        return null; // No path exists
    }
	/// <summary>
	/// Walks predecessors back from the goal until the start, which has no entry, then reverses so
	/// the list runs start to goal.
	/// </summary>
	private static List<SBMFR_Tile> ReconstructPath(Dictionary<SBMFR_Tile, SBMFR_Tile> cameFrom, SBMFR_Tile current)
    {
        List<SBMFR_Tile> totalPath = new List<SBMFR_Tile> { current };
        while (cameFrom.ContainsKey(current))
        {
            current = cameFrom[current];
            totalPath.Add(current);
        }
        totalPath.Reverse();
        return totalPath;
    }
    private static float Distance(SBMFR_Tile a, SBMFR_Tile b)
    {
        // Uniform cost for all moves
        return 1.0f;
    }
#endregion
#region CAPITALS MODE
	public bool canPlaceCapital(SBMFR_Tile _Tile, bool _ignore_turn_state_check)
	{
		if(this.is_defeated.value == true)
		{
			if(debugging)
			{
				GlobalFunctions.print("can't place capital because this.is_defeated.value == true",this);
			}
			return false;
		}
		// With no other failure, a tile owned by this team, or by an ally where that is allowed,
		// returns true.
		if(_Tile.my_Team != this)
		{
			// A tile that belongs to someone else is acceptable only when it is an ally's and that
			// is allowed; the turn-state and existing-capital checks below still apply.
			if(this.allow_placeCapital_to_ally_Tiles != true || !this.isAlly(_Tile.my_Team))
			{
				return false;
			}
		}
		if(!_ignore_turn_state_check)
		{
			if(this.current_turn_state != turn_state_capital_placement)
			{
				if(debugging)
				{
					GlobalFunctions.print("not in the capitals state... returning false",this);
				}
				return false; // not in the capitals state
			}
		}
		if(_Tile.has_capital == true)
		{
			if(debugging)
			{
				GlobalFunctions.print("tile already has a capital... returning false",this);
			}
			return false;
		}
		return true;
	}
	public static event Action<EventInfo_OnplaceCapital> OnplaceCapital_MultiplayerBridge;
	public static event Action<EventInfo_OnplaceCapital> OnplaceCapital;
	public static void invokeOnplaceCapitalFromMultiplayerBridge(string _log_string)
	{
		EventInfo_OnplaceCapital _EventInfo = new();
		_EventInfo.importFromString(_log_string);
		OnplaceCapital?.Invoke(_EventInfo);
	}
	public void TRY_placeCapital(SBMFR_Tile _Tile, bool _from_endTurn_flag)
	{
		if(!PrototypingAssets.run_server_code.value)
		{
			GlobalFunctions.printWarning("run_server_code.value == false but TRY_placeCapital was called? are we sure???",this);
		}
		if(!this.canPlaceCapital(_Tile, false))
		{
			if(debugging)
			{
				GlobalFunctions.print("canPlaceCapital returned false... Tile ID = "+_Tile.ID.value,this);
			}
			return;
		}
		this.placeCapital(_Tile);
		if(_from_endTurn_flag == true)
		{
			// we don't want to do any of this because itll cause a stack overflow to endTurn gets updated...
			return;
		}
		// A player-chosen placement ends the turn right away, except in replays where the recorded
		// log drives the turn.
		this.current_turn_state.value = turn_state_waiting;
		if(SBMFR_ReplaySystem.instance.is_enabled.value == false)
		{
			this.endTurn();
		}
	}
	private void placeCapital(SBMFR_Tile _Tile)
	{
		if(debugging)
		{
			GlobalFunctions.print("placing a capital onto the tile with id = "+_Tile.ID.value,this);
		}
		_Tile.has_capital.value = true;
		this.placed_capital_this_turn.value = true;
		// The capital tile immediately gains capital_troop_generation troops, and the required
		// count never drops below zero.
		_Tile.n_troops.value += capital_troop_generation.value;
		if(this.required_capital_placements.value > 0)
		{
			this.required_capital_placements.value -= 1;
		}
		EventInfo_OnplaceCapital _EventInfo = new();
		_EventInfo.Team = this;
		_EventInfo.Tile = _Tile;
		if(PrototypingAssets.run_server_code.value)
		{
			SBMFR_Team.OnplaceCapital_MultiplayerBridge?.Invoke(_EventInfo);
		}
		if(SBMFR_BattleLog.instance != null)
		{
			SBMFR_BattleLog.instance.EventReceiver_OnplaceCapital(_EventInfo);
		}
		SBMFR_Team.OnplaceCapital?.Invoke(_EventInfo);
	}
#endregion
#region TECHNOLOGY
	/// <summary>
	/// Costs come from technology_costs_string at the same position as the technology in
	/// all_TechnologyData. Example: with "2,5,9" the third technology costs 9; an empty name costs
	/// int.MaxValue so it can never be afforded.
	/// </summary>
	public int GET_technologyCost(string _tech)
	{
		if(_tech == "")
		{
			return int.MaxValue;
		}
		SBMFR_TechnologyData _TechnologyData = SBMFR.instance.GET_TechnologyData(_tech);
		int index = SBMFR.instance.all_TechnologyData.IndexOf(_TechnologyData);
		int[] costs = this.technology_costs_string.value.Split(",").Select(x => int.Parse(x)).ToArray();
		return costs[index];
	}
	public static event Action<SBMFR_Team, string> OnpurchaseTechnology;
	/// <summary>
	/// Rejects unknown technologies, unaffordable ones and ones already bought, in that order; only
	/// then are credits spent.
	/// </summary>
	public bool TRY_purchaseTechnology(string _tech)
	{
		if(SBMFR.instance.GET_TechnologyData(_tech) == null)
		{
			if(debugging)
			{
				GlobalFunctions.print("unable to find TechnologyData for '"+_tech+"'",this);
			}
			return false;
		}
		int cost = this.GET_technologyCost(_tech);
		if(this.technology_credits < cost)
		{
			if(debugging)
			{
				GlobalFunctions.print("don't have enough credits to purchase '"+_tech+"'",this);
			}
			return false;
		}
		if(this.PRIVATE_purchased_technologies.Contains(_tech))
		{
			if(debugging)
			{
				GlobalFunctions.print("already purchased technology '"+_tech+"'",this);
			}
			return false;
		}
		this.purchaseTechnology(_tech);
		return true;
	}
	private void purchaseTechnology(string _tech)
	{
		int cost = this.GET_technologyCost(_tech);
		this.technology_credits.value -= cost;
		this.PRIVATE_purchased_technologies.Add(_tech);
		if(SBMFR_BattleLog.instance != null)
		{
			SBMFR_BattleLog.instance.EventReceiver_OnpurchaseTechnology(this, _tech);
		}
		SBMFR_Team.OnpurchaseTechnology?.Invoke(this, _tech);
	}
#endregion



	/// <summary>
	/// Returns each per-game value to its starting state so a replay can rebuild the game from the
	/// log; -1 marks no defeat and no killer.
	/// </summary>
	public void resetMainGameVariablesForReplaySystem()
	{
		this.capture_start_ID.value = PrototypingAssets_Tile.null_ID;
		this.capture_end_ID.value = PrototypingAssets_Tile.null_ID;
		this.is_my_turn.value = false;
		this.defeated_index.value = -1;
		this.killer_ID.value = -1;
		this.deployable_troops.value = 0;
		this.required_capital_placements.value = 0;
		this.current_turn_state.value = turn_state_waiting;
		this.end_turn_timestamp.value = 0;
		this.placed_capital_this_turn.value = false;
		this.n_captures_this_turn.value = 0;
		this.n_captures_last_turn.value = 0;
		this.territory_card_IDs.Clear();
		this.n_progressive_trades.value = 0;
		this.is_winner.value = false;
		this.n_geometric_trades.value = 0;
		this.n_fortifies_this_turn.value = 0;
		this.purchased_items.Clear();
		this.landmine_IDs.Clear();
		this.has_called_calculateTroopGeneration_this_turn.value = false;
		this.purchased_technologies.Clear();
		this.is_defeated.value = false;
	}

	
	
	/// <summary>
	/// Builds a new list on every read with the sixteen names Team0 to Team15.
	/// </summary>
	public static List<string> default_names
	{
		get
		{
			List<string> list = new();
			for (int i = 0; i < 16; i++)
			{
				list.Add("Team"+i);
			}
			return list;
		}
	}
	public static event Action<SBMFR_Team> OnVariableUpdate_current_turn_state_STATIC;
}
