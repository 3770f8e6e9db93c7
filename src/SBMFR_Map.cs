using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The board: the tiles, bonuses and permanent lines under this node, and the map they belong to.
/// </summary>
public partial class SBMFR_Map : Node
{
	public static SBMFR_Map instance {get; private set;}

	/// <summary>
	/// Raised with the map's ID once the map is on the board. The match sets itself up from it.
	/// </summary>
	public static event Action<string> OnloadMap;

	[Export] private bool debugging;
	/// <summary>
	/// The map's ID, the name of its folder in the user data folder (pictures, ...).
	/// </summary>
	[Export] private ObservableString PRIVATE_map_ID;

	public ObservableString map_ID { get => PRIVATE_map_ID; }

	/// <summary>
	/// Tile ID to the IDs of the tiles it connects to (graph_connections), for every tile on the
	/// board; blizzard tiles are off the board and left out.
	/// </summary>
	public Dictionary<int, List<int>> current_graph
	{
		get
		{
			return SBMFR_Tile.all_instances_as_SBMFR
				.Where(x => !x.has_blizard.value)
				.ToDictionary(x => x.ID.value, x => x.graph_connections.Select(y => y.ID.value).ToList());
		}
	}

	public override void _EnterTree()
	{
		instance = this;
	}

	/// <summary>
	/// Puts the map on the board and raises OnloadMap. Unless _keep_Tile_state is set, the tiles
	/// come back as the map has them: nobody holds them, no troops, nothing on them.
	/// </summary>
	public void loadMap(bool _keep_Tile_state)
	{
		if (debugging) { GlobalFunctions.print("loading the map '" + map_ID.value + "'", this); }

		if (!_keep_Tile_state)
		{
			foreach (SBMFR_Tile tile in SBMFR_Tile.all_instances_as_SBMFR)
			{
				tile.my_Team_ID.value = -1;
				tile.n_troops.value = 0;
				tile.has_blizard.value = false;
				tile.has_capital.value = false;
				tile.has_flag.value = false;
				tile.has_stable_portal.value = false;
				tile.has_unstable_portal.value = false;
				tile.has_warlord.value = false;
			}
		}

		OnloadMap?.Invoke(map_ID.value);
	}

	/// <summary>
	/// A new tile on the board, with the next free ID.
	/// </summary>
	public SBMFR_Tile createTile()
	{
		int ID = SBMFR_Tile.all_instances.Select(x => x.ID.value).DefaultIfEmpty(-1).Max() + 1;
		SBMFR_Tile tile = GlobalFunctions.GetComponent<SBMFR_Tile>(instantiate(SBMFR_Resources.tile_prefab));
		tile.ID.value = ID;
		return tile;
	}
	public SBMFR_Bonus createBonus()
	{
		return GlobalFunctions.GetComponent<SBMFR_Bonus>(instantiate(SBMFR_Resources.bonus_prefab));
	}
	public SBMFR_PermanentLine createPermanentLine()
	{
		return GlobalFunctions.GetComponent<SBMFR_PermanentLine>(instantiate(SBMFR_Resources.permanent_line_prefab));
	}
	private Node instantiate(PackedScene _prefab)
	{
		Node node = _prefab.Instantiate();
		AddChild(node, true);
		return node;
	}
}
