/*
 * Sets up a match after its map loads and ends it when a win condition holds. The load handler
 * picks portals, blizzards and flags, deals each team's starting troops onto random free tiles,
 * fills unowned tiles from a repeating neutral list, and logs the initial board. It then places
 * warlords, resets the turn and time counters, and notifies the server, the secret missions and
 * each team. Last, it assigns assassin targets and runs capitals setup. startGame sets a new game
 * ID and loads the map; the endGameCheck methods test win rules and call endGame, which marks
 * winners, notifies everyone and uploads the log unless replaying.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;


public partial class SBMFR_MainGame : Node
{   
	[Export] bool debugging;

    /// <summary>
    /// Set in _EnterTree, so the most recent node to enter the tree is the one other classes reach.
    /// </summary>
    public static SBMFR_MainGame instance { get; private set; }
	public override void _EnterTree()
	{
		instance = this;
		// Paired with the removal in _ExitTree so a node that has left the tree is not still
		// called by the static event.
		SBMFR_Map.OnloadMap += EventReceiver_OnloadMap;
	}
	public override void _ExitTree()
	{	
		SBMFR_Map.OnloadMap -= EventReceiver_OnloadMap;
	}
	void EventReceiver_OnloadMap(string _map_ID)
	{
		// Editor and replay map loads return here, so none of the random setup below runs for
		// them.
		if(SBMFR_LevelEditor.instance.is_enabled) return;
		if(SBMFR_ReplaySystem.instance.is_enabled) return;
		if(SBMFR_BattleLog.instance!=null) SBMFR_BattleLog.instance.addToServerLog($"LoadMap:{_map_ID}"); else GlobalFunctions.printWarning("SBMFR_BattleLog.instance == null???", this);


    	SBMFR_StablePortalsManager.instance.selectStartOfGamePortals();
		SBMFR_BlizardsManager.instance.selectStartOfGameBlizards();
		SBMFR_FlagManager.instance.selectStartOfGameFlags();


		// Blizzard and flag tiles are left out of the team pool, so those three selections must
		// run before this line.
		List<SBMFR_Tile> tile_pool = SBMFR_Tile.all_instances_as_SBMFR.Where(x => x.has_blizard == false && x.has_flag == false).ToList();



		foreach(SBMFR_Team t in SBMFR_Team.all_instances)
		{
			// A setting such as "5,3,1" gives the team three random tiles holding 5, 3 and 1
			// troops; an empty or non-numeric entry makes int.Parse throw.
			int[] sog_troop_distribution = t.start_of_game_troop_distribution.value.Split(",").Select(x => int.Parse(x)).ToArray();
			foreach(int n in sog_troop_distribution)
			{
				// A list longer than the pool of free tiles stops when the pool runs dry.
				if(tile_pool.Count == 0) break;
				SBMFR_Tile random_tile = GlobalFunctions.GetRandomItem(tile_pool);
				// Removing the picked tile keeps two teams from landing on the same tile.
				tile_pool.Remove(random_tile);

				random_tile.my_Team_ID.value = t.team_ID;
				random_tile.n_troops.value = n;

			}
		}



		// The neutral list repeats: "1,2" over five neutral tiles gives 1,2,1,2,1, dealt in random
		// tile order.
		int[] sog_neutral_tile_troop_distribution = SBMFR_MainGameVariables.instance.sog_neutral_tile_troop_distribution.value.Split(",").Select(x => int.Parse(x)).ToArray();
		int sog_neutral_tile_troop_distribution_index = 0;
		List<SBMFR_Tile> neutral_tile_pool = SBMFR_Tile.all_instances_as_SBMFR.Where(x => x.my_Team == null).ToList();
		while(neutral_tile_pool.Count > 0)
		{
			SBMFR_Tile random_tile = GlobalFunctions.GetRandomItem(neutral_tile_pool);
			neutral_tile_pool.Remove(random_tile);
			// A blizzard tile is dropped from the pool without using up a list entry.
			if(random_tile.has_blizard.value == true) continue;

			if(sog_neutral_tile_troop_distribution_index >= sog_neutral_tile_troop_distribution.Length)
			{
				sog_neutral_tile_troop_distribution_index = 0;
			}

			
			random_tile.n_troops.value = sog_neutral_tile_troop_distribution[sog_neutral_tile_troop_distribution_index];
			sog_neutral_tile_troop_distribution_index += 1;
		}

		



		
		if(SBMFR_BattleLog.instance!=null)
		{
			SBMFR_BattleLog.instance.cacheUsernames();
			// Both lists follow the same tile order, so index i in each describes the same tile.
			List<int> team_IDs = SBMFR_Tile.all_instances_as_SBMFR.Select(x => x.my_Team_ID.value).ToList();
			List<int> n_troops = SBMFR_Tile.all_instances_as_SBMFR.Select(x => x.n_troops.value).ToList();
			SBMFR_BattleLog.instance.addToServerLog("InitialTeams:"+string.Join(",", team_IDs));
			SBMFR_BattleLog.instance.addToServerLog("InitialTroopPlacements:"+string.Join(",", n_troops));
		}






		
		foreach(SBMFR_Team t in SBMFR_Team.all_instances)
		{
			t.current_turn_state.value = SBMFR_Team.turn_state_waiting;

			// Each pick re-queries the team's tiles, so no tile gets two warlords; warlords beyond
			// the team's tile count are not placed.
			for(int x1 = 0; x1 < t.sog_n_warlords; x1++)
			{
				List<SBMFR_Tile> my_Tiles_without_warlords = t.my_Tiles.Where(x => x.has_warlord.value == false).ToList();

				if(my_Tiles_without_warlords.Count > 0)
				{
					SBMFR_Tile tile_with_warlord = GlobalFunctions.GetRandomItem(my_Tiles_without_warlords);
					tile_with_warlord.has_warlord.value = true;
				}
			}
		}

		SBMFR_MainGameVariables.instance.turn_number.value = 0;





		SBMFR_MainGameVariables.instance.current_time.value = 0;
		SBMFR_MainGameVariables.instance.game_started.value = true;
		SBMFR_DedicatedServer.instance.EventReceiver_OnStartGame();
		SBMFR_SecretMissionManager.instance.EventReceiver_OnStartGame();
		foreach(SBMFR_Team t in SBMFR_Team.all_instances)
		{
			t.EventReceiver_OnstartGame();
		}
		

		SBMFR_AssassinMode.instance.assignTargets();
		SBMFR_CapitalsMode.instance.doSetup();


		
	}
	public void startGame()
	{
		if(debugging) GlobalFunctions.print("starting the game!", this);



		SBMFR_MainGameVariables.instance.game_ID.randomize(52);
		SBMFR_Map.instance.loadMap(false);
	}
	public void endGame(SBMFR_Team _winner)
	{
		// With shared_victory, allies are marked as winners too.
		_winner.is_winner.value = true;

		if(_winner.shared_victory)
		{
			foreach(SBMFR_Team t in _winner.allies)
			{
				t.is_winner.value = true;
			}
		}
	
		SBMFR_MainGameVariables.instance.game_over_flag.value = true;

		foreach(SBMFR_Team t in SBMFR_Team.all_instances)
		{
			t.EventReceiver_OnendGame();
		}
		// A replay's log is not uploaded.
		if(SBMFR_ReplaySystem.instance.is_enabled.value == false) 
		{
			SBMFR_BattleLog.instance.uploadLog();
		}
		
		SBMFR_DedicatedServer.instance.EventReceiver_OnendGame();
	}
	public bool endGameCheck()
	{
		// Off the server side, no win check runs and the result is always false.
		if(PrototypingAssets.run_server_code.value == false)
		{
			GlobalFunctions.print("PrototypingAssets.run_server_code.value == false... returning", this);
			return false;
		}
		GlobalFunctions.print("checking if we need to end the game...", this);




		// Teams are checked in list order and the first one meeting any rule wins; world
		// domination needs the tile count to equal the target exactly, and a capital win needs at
		// least one capital.
		foreach(SBMFR_Team t in SBMFR_Team.all_instances)
		{
			if(t.world_domination_n_Tiles == t.my_Tiles.Count)
			{
				GlobalFunctions.print($"ending the game because of world dom percentage Team = {t.team_ID.value}", this);
				endGame(t);
				return true;
			}

			int n_Team_Capitals = t.my_Tiles.Where(x => x.has_capital.value).ToList().Count;
			if(t.capital_conquest_n_capitals == n_Team_Capitals && n_Team_Capitals > 0)
			{
				GlobalFunctions.print($"ending the game because of capital conquest... Team = {t.team_ID.value}", this);
				endGame(t);
				return true;
			}

			if(SBMFR_SecretMissionManager.instance.hasCompletedSecretMission(t))
			{
				GlobalFunctions.print($"ending the game because of secret mission... _Team_ID = "+t.team_ID.value, this);
				endGame(t);
				return true;
			}
		}

		



		return false;
		
	
	}
	public bool endGameCheckBecauseOfSpeedBlitz()
	{
		// A round limit of zero or less turns speed blitz off.
		if(SBMFR_MainGameVariables.instance.speed_blitz_round_number <= 0) return false;

		

		if(SBMFR_MainGameVariables.instance.turn_number.value >= SBMFR_MainGameVariables.instance.speed_blitz_round_number.value)
		{
			GlobalFunctions.printWarning("what if 2 teams have the same number of territories...", this);

			// OrderByDescending is stable, so on a tie the team earlier in all_instances wins.
			SBMFR_Team winning_team = SBMFR_Team.all_instances.OrderByDescending(x => x.my_Tiles.Count).FirstOrDefault();
			endGame(winning_team);
			return true;
		}
		return false;
	}
	public bool endGameCheckBecauseOfFlags(SBMFR_Team _Team)
	{
		// Flag wins cannot happen before turn 2.
		if(SBMFR_MainGameVariables.instance.turn_number <= 1) return false;

		int n_flags = _Team.my_Tiles.Where(x => x.has_flag.value).ToList().Count;
		// Holding no flags never wins, even if the team's flag target is zero.
		if(n_flags == 0) return false;

		if(n_flags >= _Team.flag_conquest_n_flags)
		{
			GlobalFunctions.print($"ending the game because of flag_conquest... Team = {_Team.team_ID.value}", this);
			endGame(_Team);
			return true;
		}

		return false;
	}
	public bool endGameCheckBecauseOfAssassinMode()
	{
		foreach(SBMFR_Team t in SBMFR_Team.all_instances)
		{
			// The first defeated team found that is some team's assassin target ends the game,
			// with the hunter as winner.
			if(t.is_defeated.value == false) continue;
			foreach(SBMFR_Team t2 in SBMFR_Team.all_instances)
			{
				if(t2.assassin_target == t)
				{
					endGame(t2);
					return true;
				}
			}
		}
		return false;
	}
}
