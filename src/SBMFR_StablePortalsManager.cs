/*
 * Adds and removes stable portals on tiles: a random set of eligible tiles at game start, then a
 * signed per-round change from a configured round on. Each tile's has_stable_portal flag holds the
 * state, and candidates are recomputed from the tile list on every read. Changes made outside
 * replay mode are written to the server battle log.
 */
using System.Collections.Generic;
using System;
using Godot;


public partial class SBMFR_StablePortalsManager : Node
{
	[Export] bool	debugging;

	public static	SBMFR_StablePortalsManager	instance{get; private set;}

	/// <summary>
	/// Rebuilt on each read, so a loop picking several tiles never picks a tile flagged earlier in
	/// the same loop.
	/// </summary>
	public	List<SBMFR_Tile>	stable_portal_candidates{
		get{
			List<SBMFR_Tile>	return_val = new();

			foreach (SBMFR_Tile tile in SBMFR_Tile.all_instances_as_SBMFR)
			{
				if (tile.has_stable_portal.value == false && tile.has_blizard.value == false)
					return_val.Add(tile);
			}

			return return_val;
		}
	}
	public	List<SBMFR_Tile>	current_stable_portals{
		get{
			return SBMFR_Tile.all_instances_with_stable_portal;
		}
	}

	public override void _EnterTree()
	{
		instance	=	this;
	}

	public	void	addStablePortal(SBMFR_Tile _Tile){
		// A tile that already has a portal is still set again; only a warning is printed.
		if (_Tile.has_stable_portal.value == true){
			GlobalFunctions.printWarning("why is this happening???", this);
		}

		_Tile.has_stable_portal.value	=	true;

		// Replayed changes are not written to the server log again.
		if (SBMFR_ReplaySystem.instance.is_enabled.value == false && SBMFR_BattleLog.instance != null){
			SBMFR_BattleLog.instance.addToServerLog("AddStablePortal:"+_Tile.ID.value.ToString());
		}
	}
	public	void	removeStablePortal(SBMFR_Tile _Tile){
		_Tile.has_stable_portal.value	=	false;

		if (SBMFR_ReplaySystem.instance.is_enabled.value == false && SBMFR_BattleLog.instance != null){
			SBMFR_BattleLog.instance.addToServerLog("RemoveStablePortal:"+_Tile.ID.value.ToString());
		}
	}

	public	void	selectStartOfGamePortals(){
		// Once no candidates remain, the leftover cycles add nothing.
		for (int cycle = 0; cycle < (int)SBMFR_MainGameVariables.instance.n_stable_portals; cycle++)
		{
			var	candidates	=	stable_portal_candidates;

			if (candidates.Count > 0){
				var	chosen_tile	=	GlobalFunctions.GetRandomItem(candidates);

				addStablePortal(chosen_tile);
			}
		}
	}
	public	void	EventReceiver_OnEndRound(){
		if (SBMFR_ReplaySystem.instance.is_enabled.value == true){
			if (debugging)	GlobalFunctions.print("replay system is enabled... ignoring this event", this);
			return;
		}

		var	delta	=	SBMFR_MainGameVariables.instance.delta_n_stable_portals.value;

		// For example, a delta of 2 adds two portals each round and a delta of -1 removes one.
		if (delta == 0)	return;

		// Before the configured round, no portals change.
		if (SBMFR_MainGameVariables.instance.turn_number.value < SBMFR_MainGameVariables.instance.delta_n_stable_portals_round_number.value){
			if (debugging)	GlobalFunctions.print("turn_number < delta_n_stable_portals_round_number", this);
			return;
		}

		if (delta > 0){
			for (int cycle = 0; cycle < delta; cycle++){
				// Stops early if every eligible tile is taken.
				if (stable_portal_candidates.Count == 0)	break;

				var	chosen_tile	=	GlobalFunctions.GetRandomItem(stable_portal_candidates);

				addStablePortal(chosen_tile);
			}
		}
		else
		if (delta < 0){
			for (int cycle = 0; cycle < Math.Abs(delta); cycle++){
				if (current_stable_portals.Count == 0)	break;

				var	chosen_tile	=	GlobalFunctions.GetRandomItem(current_stable_portals);

				removeStablePortal(chosen_tile);
			}
		}
	}
}
