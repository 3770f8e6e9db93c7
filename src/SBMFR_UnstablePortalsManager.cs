/*
 * Moves unstable portals between tiles as turns advance. On every turn-number update it toggles
 * the open flag. On even turns it also clears all portals and places up to n_unstable_portals on
 * random tiles that have no blizard marker and no portal.
 */
using Godot;
using System.Collections.Generic;
using static GlobalFunctions;

public partial class SBMFR_UnstablePortalsManager : Node
{
	public static SBMFR_UnstablePortalsManager instance{get; private set;}
	[Export] bool debugging = false;
	
	public override void _EnterTree()
	{
		instance = this;
	}

	public override void _ExitTree()
	{
		// Unsubscribes only if the variables and the counter still exist, so exiting does not
		// throw when they are already null.
		if( SBMFR_MainGameVariables.instance != null && SBMFR_MainGameVariables.instance.turn_number != null )
		{
			SBMFR_MainGameVariables.instance.turn_number.OnUpdate -= this.EventReceiver_OnVariableUpdate_current_turn_number;
		}
	}
	
	public override void _Ready()
	{
		base._Ready();
		SBMFR_MainGameVariables.instance.turn_number.OnUpdate += this.EventReceiver_OnVariableUpdate_current_turn_number;
	}

	void EventReceiver_OnVariableUpdate_current_turn_number(ObservableInt _current_turn_number)
	{
		SBMFR_MainGameVariables.instance.unstable_portals_open_flag.toggle();
		// For example, turn 4 toggles the flag and shifts portals, while turn 5 only toggles it.
		if( (int)_current_turn_number % 2 == 0 )
		{
			this.shiftPortals();
		}
	}

	public void EventReceiver_OnEndRound()
	{
		if( SBMFR_ReplaySystem.instance.is_enabled.value == true ){ if( this.debugging == true ){print("replay system is enabled... ignoring this event", this); } return;}

		printWarning("unimplemented...", this);
	}

	/// <summary>
	/// Candidates are recomputed on each pass, so a tile just given a portal is excluded and no
	/// tile is picked twice; if candidates run out, fewer portals than requested are placed.
	/// </summary>
	public void shiftPortals()
	{
		// step 1: clear all unstable portals
		foreach( PrototypingAssets_Tile tile in PrototypingAssets_Tile.all_instances )
		{
			(tile as SBMFR_Tile).has_unstable_portal.value = false;
		}

		// step 2: get n new portals
		for( int i = 0; i < SBMFR_MainGameVariables.instance.n_unstable_portals; i += 1 )
		{
			// step 2.1: get candidate tiles
			List<SBMFR_Tile> candidateTiles = this.GET_candidateTiles();

			// step 2.2: toggle next portal
			if( candidateTiles.Count > 0)
			{
				// pick the next random tile
				SBMFR_Tile tile = GetRandomItem<SBMFR_Tile>(candidateTiles);

				// set
				tile.has_unstable_portal.value = true;
			}
		}
	}

	public List<SBMFR_Tile> GET_candidateTiles()
	{
		List<SBMFR_Tile> candidateTiles = new List<SBMFR_Tile>();

		foreach(SBMFR_Tile tile in PrototypingAssets_Tile.all_instances)
		{
			// AVOID: tiles with blizard markers
			if( tile.has_blizard == true){continue;}

			// AVOID: tiles with stable portal
			if( tile.has_stable_portal == true){continue;}

			// AVOID: tiles with unstable portal
			if( tile.has_unstable_portal == true){continue;}

			candidateTiles.Add(tile);
		}

		return candidateTiles;
	}
}
