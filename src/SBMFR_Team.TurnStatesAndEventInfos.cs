/*
 * Defines the text values for turn states, trade modes and an attack method, a list of teams
 * shared by every SBMFR_Team, and records for attack, capture, deploy and fortify events. Each
 * record stores only integer IDs, counts and flags; tiles and teams are looked up through GET_Tile
 * or GET_Team each time a property is read, so those IDs must still resolve when a log string is
 * built. exportToString writes a tag, a colon and comma-separated fields, and importFromString
 * reads the fields back by position, so export and import must keep the same field order.
 */
using Godot;
using System;
using System.Collections.Generic;



/// <summary>
/// Represents a player in the game.
/// </summary>
public partial class SBMFR_Team : Node
{
	static public readonly string attack_method_true_random = "TR";
	public static readonly string turn_state_deploy = "Deploy";
	public static readonly string turn_state_attack = "Attack";
	public static readonly string turn_state_fortify = "Fortify";
	public static readonly string turn_state_capture = "Capture";
	public static readonly string turn_state_waiting = "Waiting";
	public static readonly string turn_state_capital_placement = "Capital Placement";
	public static readonly string turn_state_force_trade_in = "Force Trade In";
	public static readonly string trade_mode_fixed = "Fixed";
	public static readonly string trade_mode_progressive = "Progressive";
	public static readonly string trade_mode_geometric = "Geometric";
	/// <summary>
	/// Static, so one list is shared by all teams rather than held per instance.
	/// </summary>
	public static List<SBMFR_Team> all_instances = new List<SBMFR_Team>();
	
	#region Event Info Wrappers
	#region Attack
	///<summary>
	/// Stores the informat relavent to an attack that happened.
	/// </summary>
	public struct EventInfo_Onattack
	{
		public int attack_start_ID;
		public int attack_target_ID;
		public int n_troops;
		public int initial_n_troops_start;
		public int initial_n_troops_target;
		public int final_n_troops_start;
		public int final_n_troops_target;

		// INDIVIDUAL CALCULTED VARIABLES
		public int defender_deaths => initial_n_troops_target - final_n_troops_target;
		/// <summary>
		/// Death counts are derived, not stored: a target going from 5 to 2 troops gives
		/// defender_deaths 3, and a start tile going from 8 to 6 gives attacker_deaths 2.
		/// </summary>
		public int attacker_deaths => initial_n_troops_start - final_n_troops_start;
		/// <summary>
		/// The tile is looked up again on every read, and the cast throws if GET_Tile returns a
		/// tile that is not an SBMFR_Tile.
		/// </summary>
		public SBMFR_Tile attack_start => (SBMFR_Tile)PrototypingAssets_Tile.GET_Tile(attack_start_ID);
		public SBMFR_Tile attack_target => (SBMFR_Tile)PrototypingAssets_Tile.GET_Tile(attack_target_ID);
		/// <summary>
		/// The team number comes from whoever owns the start tile when the string is built, not
		/// from a stored team ID.
		/// </summary>
		public string human_log_string => 
			$"Team {attack_start.my_Team.team_ID.value} attacked '{attack_target.tile_name.value}' from '{attack_start.tile_name.value}' with {n_troops} troop(s)";
		#region IO FUNCTIONALITY (Saving and networking)
		// EXPORT AND IMPORT FUNCTIONALITY
		public string exportToString()
		{
			// The derived death counts are left out, because import rebuilds them from the four
			// troop counts.
			return $"AttackEvent:{attack_start_ID},{attack_target_ID},{n_troops},{initial_n_troops_start},{initial_n_troops_target},{final_n_troops_start},{final_n_troops_target}";
		}
		public void importFromString(string str)
		{
			// Index 1 is the text between the first and second colon, so anything after a second
			// colon is lost. A missing colon throws IndexOutOfRangeException.
			string info = str.Split(":")[1];
			// The text is split again for each field. Fewer than seven fields throws
			// IndexOutOfRangeException, and non-numeric text makes int.Parse throw
			// FormatException.
			attack_start_ID = int.Parse(info.Split(",")[0]);
			attack_target_ID = int.Parse(info.Split(",")[1]);
			n_troops = int.Parse(info.Split(",")[2]);
			initial_n_troops_start = int.Parse(info.Split(",")[3]);
			initial_n_troops_target = int.Parse(info.Split(",")[4]);
			final_n_troops_start = int.Parse(info.Split(",")[5]);
			final_n_troops_target = int.Parse(info.Split(",")[6]);
		}
		#endregion
	}
	#endregion
	#region Capture
	///<summary>
	/// Stores the informat relavent to a capture that happened.
	/// </summary>
	public struct EventInfo_Oncapture
	{
		// REQUIRED VARIABLES (not inferable)
		public int Team_ID;
		public int Tile_ID;
		public int capture_start_ID;
		public int n_troops;
		public bool move_warlord;

		// INDIVIDUAL CALCULTED VARIABLES
		public SBMFR_Team Team => SBMFR_Team.GET_Team(Team_ID);
		public SBMFR_Tile Tile => (SBMFR_Tile)PrototypingAssets_Tile.GET_Tile(Tile_ID);
		public SBMFR_Tile capture_start => (SBMFR_Tile)PrototypingAssets_Tile.GET_Tile(capture_start_ID);
		public string human_log_string =>
			$"Team {Team_ID} captured '{Tile.tile_name.value}' with {n_troops} troop(s)";
		#region IO FUNCTIONALITY (Saving and networking)
		// EXPORT AND IMPORT FUNCTIONALITY
		public string exportToString()
		{
			// The order here is not the declaration order: capture_start_ID comes before Tile_ID,
			// and import reads them in this same order.
			return $"CaptureEvent:{Team_ID},{capture_start_ID},{Tile_ID},{n_troops},{move_warlord}";
		}
		public void importFromString(string _string)
		{
			string info = _string.Split(":")[1];
			Team_ID = int.Parse(info.Split(",")[0]);
			capture_start_ID = int.Parse(info.Split(",")[1]);
			Tile_ID = int.Parse(info.Split(",")[2]);
			n_troops = int.Parse(info.Split(",")[3]);
			// bool.Parse accepts the "True" or "False" text that the interpolation at export
			// writes.
			move_warlord = bool.Parse(info.Split(",")[4]);
		}
		#endregion
	}
	#endregion
	#region Deploy
	///<summary>
	/// Stores the informat relavent to a deployment that happened.
	/// </summary>
	public struct EventInfo_Ondeploy
	{
		// REQUIRED VARIABLES (not inferable)
		public int team_ID;
		public int tile_ID;
		public int n_troops;

		// INDIVIDUAL CALCULTED VARIABLES
		public SBMFR_Team team => SBMFR_Team.GET_Team(team_ID);
		public SBMFR_Tile tile => (SBMFR_Tile)PrototypingAssets_Tile.GET_Tile(tile_ID);
		public string human_log_string =>
			$"Team ({team_ID}) deployed {n_troops} troop(s) to Tile '{tile.tile_name.value}'";
		#region IO FUNCTIONALITY (Saving and networking)
		// EXPORT AND IMPORT FUNCTIONALITY
		public string exportToString()
		{
			// For example, team 2 placing 3 troops on tile 7 gives "DeployEvent:2,7,3".
			return $"DeployEvent:{team_ID},{tile_ID},{n_troops}";
		}
		public void importFromString(string _string)
		{
			// As in the other records, the tag before the colon is not checked, so text from
			// another event type is parsed by position.
			string info = _string.Split(":")[1];
			team_ID = int.Parse(info.Split(",")[0]);
			tile_ID = int.Parse(info.Split(",")[1]);
			n_troops = int.Parse(info.Split(",")[2]);
		}
		#endregion
	}
	#endregion
	#region Fortify
	///<summary>
	/// Stores the informat relavent to a fortify that happened.
	/// </summary>
	public partial struct EventInfo_Onfortify
	{
		public int fortify_start_ID;
		public int fortify_target_ID;
		public int n_troops;
		public bool move_warlord;

		public SBMFR_Tile fortify_start => (SBMFR_Tile)PrototypingAssets_Tile.GET_Tile(fortify_start_ID);
		public SBMFR_Tile fortify_target => (SBMFR_Tile)PrototypingAssets_Tile.GET_Tile(fortify_target_ID);
		/// <summary>
		/// The team shown is the start tile's owner when the string is built, so the event needs no
		/// team field.
		/// </summary>
		public string human_log_string =>
			$"Team {fortify_start.my_Team_ID} fortified {n_troops} troop(s) from '{fortify_start.tile_name.value}' to '{fortify_target.tile_name.value}'";
		#region IO FUNCTIONALITY (Saving and networking)
		// EXPORT AND IMPORT FUNCTIONALITY
		public string exportToString()
		{
			// The matching import is in the other part of this partial struct, and it reads the
			// fields back in this order.
			return $"FortifyEvent:{fortify_start_ID},{fortify_target_ID},{n_troops},{move_warlord}";
		}
		#endregion
	}
	#endregion
	#endregion
}
