/*
 * Runs a computer-controlled team. A one-second repeating timer calls doLogic. doLogic does
 * nothing unless server code runs, replay is off, no human player owns the team and the game is
 * not over. It then reads the team's current turn state and makes one random move for that state
 * through the team's TRY_ methods. A whole turn therefore unfolds over several ticks as the team
 * changes state.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class SBMFR_AIPlayer : Node {

	public static readonly string ai_type_neutral = "Neutral";
	public static readonly string ai_type_default = "Default";

	[Export] private bool debugging;
	[Export] private SBMFR_Team my_Team;
	[Export] private ObservableInt max_attacks_per_turn;
	[Export] private ObservableInt n_attacks_this_turn;
	[Export] private ObservableString PRIVATE_ai_type;

	private void attackLogic(){
		// Once the counter reaches the cap, the team leaves the attack state. With a cap of 3, the
		// fourth tick in this state fortifies instead of attacking.
		if( n_attacks_this_turn.value >= max_attacks_per_turn.value ){ my_Team.TRY_enterFortifyState(); return; }
		// A neutral team never attacks: it moves on to fortify at once.
		if( PRIVATE_ai_type.value == ai_type_neutral ){ my_Team.TRY_enterFortifyState(); return; }
		List<SBMFR_Tile> my_Tiles = my_Team.my_Tiles;
		List<SBMFR_Tile> start_candidates = new List<SBMFR_Tile>();
		// Only tiles with at least one attack target, checked with false, can start an attack.
		foreach( SBMFR_Tile Tile in my_Tiles ){ if( my_Team.GET_attackCandidates( Tile, false ).Count > 0 ){ start_candidates.Add( Tile ); } }
		if( start_candidates.Count <= 0 ){ my_Team.TRY_enterFortifyState(); return; }
		SBMFR_Tile start_Tile = GlobalFunctions.GetRandomItem<SBMFR_Tile>( start_candidates );
		SBMFR_Tile end_Tile = GlobalFunctions.GetRandomItem<SBMFR_Tile>( my_Team.GET_attackCandidates( start_Tile, false ) );
		// All troops but one go into the attack, so a tile with 5 troops attacks with 4.
		my_Team.TRY_attack( start_Tile, end_Tile, (int)start_Tile.n_troops - 1, SBMFR_Team.attack_method_true_random );
		n_attacks_this_turn.value += 1;
	}

	private void capitalPlacementLogic(){
		SBMFR_Tile Tile = GlobalFunctions.GetRandomItem<SBMFR_Tile>( my_Team.my_Tiles );
		GlobalFunctions.print( "here", this );
		my_Team.TRY_placeCapital( Tile, false );
	}

	private void captureLogic(){
		int n_troops;
		// If the capture start has no attack targets left, all troops but one are moved. Otherwise
		// half are moved, rounded down, so 7 troops send 3.
		if( my_Team.GET_attackCandidates( my_Team.capture_start, true ).Count == 0 ){ n_troops = (int)my_Team.capture_start.n_troops - 1; }
		else { n_troops = Mathf.FloorToInt( (int)my_Team.capture_start.n_troops / 2f ); }
		my_Team.TRY_capture( n_troops, false );
	}

	private void deployLogic(){
		List<SBMFR_Tile> deploy_candidates = my_Team.deploy_candidates;
		Dictionary<SBMFR_Tile, int> targets = new Dictionary<SBMFR_Tile, int>();
		// When any tiles border an attack target, every troop goes to them. Otherwise troops land
		// on random deploy candidates.
		List<SBMFR_Tile> attacking_candidates = deploy_candidates.Where( x => my_Team.GET_attackCandidates( x, true ).Count > 0 ).ToList();
		for( int n1 = 0; n1 < my_Team.deployable_troops.value; n1++ ){
			SBMFR_Tile Tile;
			if( attacking_candidates.Count > 0 ){ Tile = GlobalFunctions.GetRandomItem<SBMFR_Tile>( attacking_candidates ); }
			else { Tile = GlobalFunctions.GetRandomItem<SBMFR_Tile>( deploy_candidates ); }
			// Picks are tallied per tile so each chosen tile gets one TRY_deploy call. Three picks
			// of the same tile become one deploy of 3.
			if( targets.ContainsKey( Tile ) ){ targets[Tile] += 1; }
			else { targets[Tile] = 1; }
		}
		foreach( SBMFR_Tile Tile in targets.Keys ){ my_Team.TRY_deploy( Tile, targets[Tile], false ); }
	}

	private void fortifyLogic(){
		if( PRIVATE_ai_type.value == ai_type_neutral ){ my_Team.endTurn(); return; }
		List<SBMFR_Tile> my_Tiles = my_Team.my_Tiles;
		// Targets are tiles with no attack candidates, largest garrison first. Their troops, minus
		// one, move to the first tile found that borders an attack target and can be fortified.
		List<SBMFR_Tile> targets = my_Tiles.Where( x => my_Team.GET_attackCandidates( x, false ).Count <= 0 ).OrderByDescending( x => x.n_troops.value ).ToList();
		List<SBMFR_Tile> attackables = my_Tiles.Where( x => my_Team.GET_attackCandidates( x, true ).Count > 0 ).ToList();
		if( targets.Count > 0 && attackables.Count > 0 ){
			foreach( SBMFR_Tile target in targets ){
				foreach( SBMFR_Tile attackable in attackables ){
					if( my_Team.canFortify( target, attackable, 1, true ) ){
						if( debugging ){ GlobalFunctions.print( "asking my Team to fortify...", this ); }
						my_Team.TRY_fortify( target, attackable, (int)target.n_troops - 1, false );
						// Returning here leaves the turn open, since endTurn is called only when
						// no fortify was made.
						return;
					}
				}
			}
			my_Team.endTurn();
			return;
		}
		my_Team.endTurn();
	}

	/* inherited methods */

	public override void _EnterTree(){
		Timer timer = new Timer();
		timer.WaitTime = 1.00;
		timer.Autostart = true;
		timer.OneShot = false;
		AddChild( timer );
		timer.Timeout += () => {
			doLogic();
			return;
		};
		// Subscribed here and removed in _ExitTree so the static event does not keep calling a
		// freed node.
		SBMFR_Team.OnstartTurn += this.EventReceiver_OnstartTurn;
	}

	public override void _ExitTree(){
		SBMFR_Team.OnstartTurn -= this.EventReceiver_OnstartTurn;
	}

	private void EventReceiver_OnstartTurn( SBMFR_Team _Team ){
		// The event fires for every team, so only this team's turn start resets the attack count.
		if( _Team != my_Team ){ return; }
		n_attacks_this_turn.value = 0;
	}

	private void doLogic(){

		/* check if it is safe to run the AIPlayer logic */
		if( !PrototypingAssets.run_server_code.value ){ if( debugging ){
			GlobalFunctions.print( "run_server_code.value == false... returning", this );
		} return; }
		if( SBMFR_ReplaySystem.instance.is_enabled ){ if( debugging ){
			GlobalFunctions.print( "replay system is enabled... returning", this );
		} return; }
		if( SBMFR_HumanPlayer.GET_HumanPlayer( my_Team ) != null ){ if( debugging ){
			GlobalFunctions.print( "there is a HumanPlayer accosiated with this team... returning", this );
		} return; }
		if( SBMFR_MainGameVariables.instance.game_over_flag.value ){ if( debugging ){
			GlobalFunctions.print( "game_over_flag is true... returning", this );
		} return; }

		/* check the current turn state */
		string current_state = my_Team.current_turn_state.value;
		if( current_state == SBMFR_Team.turn_state_capital_placement ){ capitalPlacementLogic(); return; }
		if( current_state == SBMFR_Team.turn_state_force_trade_in ){ my_Team.handleForceTradeInState(); return; }
		if( current_state == SBMFR_Team.turn_state_deploy ){ deployLogic(); return; }
		if( current_state == SBMFR_Team.turn_state_attack ){ attackLogic(); return; }
		if( current_state == SBMFR_Team.turn_state_capture ){ captureLogic(); return; }
		if( current_state == SBMFR_Team.turn_state_fortify ){ fortifyLogic(); return; }

	}

}
