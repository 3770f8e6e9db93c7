using Godot;
using System.Collections.Generic;

/*
	The base of the game's tiles: an ID that cards, events and saved maps refer to, a name, and a
	picture of the tile's shape. Every tile in the tree is listed in all_instances.
*/

public partial class PrototypingAssets_Tile : Node3D
{
	/// <summary>
	/// Every tile in the tree: added on entering it, removed on leaving it. A subclass that
	/// overrides _EnterTree or _ExitTree must call the base method.
	/// </summary>
	public static List<PrototypingAssets_Tile> all_instances = new List<PrototypingAssets_Tile>();

	/// <summary>
	/// The ID that no tile has: it stands for "no tile", e.g. a wild territory card.
	/// </summary>
	public static int null_ID { get { return -1; } }

	[Export] private bool debugging = false;
	[Export] private ObservableInt PRIVATE_ID;
	[Export] private ObservableString PRIVATE_tile_name;
	[Export] private Texture2D PRIVATE_shape_preview_Texture2D;

	public ObservableInt ID { get { return PRIVATE_ID; } }
	public ObservableString tile_name { get { return PRIVATE_tile_name; } }
	public Texture2D shape_preview_Texture2D { get { return PRIVATE_shape_preview_Texture2D; } }

	/// <summary>
	/// The tile in the tree with that ID, or null when there is none (as for null_ID).
	/// </summary>
	public static PrototypingAssets_Tile GET_Tile(int _ID)
	{
		foreach (PrototypingAssets_Tile tile in all_instances)
		{
			if (tile.ID != null && tile.ID.value == _ID)
			{
				return tile;
			}
		}
		return null;
	}

	public override void _EnterTree()
	{
		all_instances.Add(this);
		if (debugging)
		{
			GlobalFunctions.print("registered, " + all_instances.Count + " tile(s)", this);
		}
	}

	public override void _ExitTree()
	{
		all_instances.Remove(this);
	}
}
