using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A tile of the board: who holds it and with how many troops, what lies on it, and the tiles it
/// connects to.
/// </summary>
public partial class SBMFR_Tile : PrototypingAssets_Tile
{
	/// <summary>
	/// Static events let listeners follow every tile without subscribing to each one.
	/// </summary>
	public static event Action<SBMFR_Tile> OnVariableUpdate_my_Team_ID_STATIC;
	public static event Action<SBMFR_Tile> OnVariableUpdate_non_portal_connection_IDs_STATIC;

	[Export] private ObservableInt PRIVATE_n_troops;
	[Export] private ObservableInt PRIVATE_my_Team_ID;
	[Export] private ObservableBool PRIVATE_has_blizard;
	[Export] private ObservableBool PRIVATE_has_capital;
	[Export] private ObservableBool PRIVATE_has_flag;
	[Export] private ObservableBool PRIVATE_has_stable_portal;
	[Export] private ObservableBool PRIVATE_has_unstable_portal;
	[Export] private ObservableBool PRIVATE_has_warlord;
	[Export] private ObservableIntList PRIVATE_non_portal_connection_IDs;
	[Export] private ObservableVector3List PRIVATE_mesh_points_2D;
	[Export] private ObservableVector3 PRIVATE_ui_position;
	[Export] private ObservableFloat PRIVATE_ui_scale_factor;
	[Export] private MeshInstance3D PRIVATE_my_MeshInstance3D;

	public ObservableInt n_troops { get => PRIVATE_n_troops; }
	/// <summary>
	/// The team_ID of the team holding the tile, -1 for a neutral tile.
	/// </summary>
	public ObservableInt my_Team_ID { get => PRIVATE_my_Team_ID; }
	public SBMFR_Team my_Team { get => my_Team_ID.value == -1 ? null : SBMFR_Team.GET_Team(my_Team_ID.value); }
	/// <summary>
	/// A blizzard takes the tile off the board: nobody holds it and it connects to nothing.
	/// </summary>
	public ObservableBool has_blizard { get => PRIVATE_has_blizard; }
	public ObservableBool has_capital { get => PRIVATE_has_capital; }
	public ObservableBool has_flag { get => PRIVATE_has_flag; }
	/// <summary>
	/// All the tiles with a stable portal connect to each other.
	/// </summary>
	public ObservableBool has_stable_portal { get => PRIVATE_has_stable_portal; }
	public ObservableBool has_unstable_portal { get => PRIVATE_has_unstable_portal; }
	public ObservableBool has_warlord { get => PRIVATE_has_warlord; }
	/// <summary>
	/// The IDs of the tiles next to this one on the map, portals aside.
	/// </summary>
	public ObservableIntList non_portal_connection_IDs { get => PRIVATE_non_portal_connection_IDs; }
	/// <summary>
	/// The tile's outline on the board, in the XZ plane.
	/// </summary>
	public ObservableVector3List mesh_points_2D { get => PRIVATE_mesh_points_2D; }
	/// <summary>
	/// Where the tile's troop count, arrows and texts are shown, and their scale.
	/// </summary>
	public ObservableVector3 ui_position { get => PRIVATE_ui_position; }
	public ObservableFloat ui_scale_factor { get => PRIVATE_ui_scale_factor; }

	public static List<SBMFR_Tile> all_instances_as_SBMFR { get => all_instances.OfType<SBMFR_Tile>().ToList(); }
	public static List<SBMFR_Tile> all_instances_with_blizard { get => all_instances_as_SBMFR.Where(x => x.has_blizard.value).ToList(); }
	public static List<SBMFR_Tile> all_instances_with_stable_portal { get => all_instances_as_SBMFR.Where(x => x.has_stable_portal.value).ToList(); }
	public static List<SBMFR_Tile> all_instances_with_capital { get => all_instances_as_SBMFR.Where(x => x.has_capital.value).ToList(); }
	public static List<SBMFR_Tile> all_instances_with_flag { get => all_instances_as_SBMFR.Where(x => x.has_flag.value).ToList(); }

	/// <summary>
	/// The tiles one can move to from this one: its neighbours on the map and, when it has a stable
	/// portal, every other portal tile. Blizzard tiles are left out, and a blizzard tile connects
	/// to nothing.
	/// </summary>
	public List<SBMFR_Tile> graph_connections
	{
		get
		{
			if (has_blizard.value)
			{
				return new List<SBMFR_Tile>();
			}
			IEnumerable<SBMFR_Tile> connections = non_portal_connection_IDs.Select(x => GET_Tile(x) as SBMFR_Tile);
			if (has_stable_portal.value)
			{
				connections = connections.Concat(all_instances_with_stable_portal);
			}
			return connections.Where(x => x != null && x != this && !x.has_blizard.value).Distinct().ToList();
		}
	}

	/// <summary>
	/// The mouse points into the tile's outline on the board.
	/// </summary>
	public bool is_hovering
	{
		get
		{
			if (SBMFR_CameraControls.instance == null || mesh_points_2D.Count < 3)
			{
				return false;
			}
			Vector3 mouse = SBMFR_CameraControls.instance.plane_cast_mouse_position;
			// Counts the outline's edges crossed by a ray from the mouse along +X: odd is inside.
			bool inside = false;
			for (int i = 0, j = mesh_points_2D.Count - 1; i < mesh_points_2D.Count; j = i++)
			{
				Vector3 a = mesh_points_2D[i];
				Vector3 b = mesh_points_2D[j];
				if ((a.Z > mouse.Z) != (b.Z > mouse.Z) && mouse.X < a.X + (mouse.Z - a.Z) * (b.X - a.X) / (b.Z - a.Z))
				{
					inside = !inside;
				}
			}
			return inside;
		}
	}

	public override void _EnterTree()
	{
		base._EnterTree();
		my_Team_ID.OnUpdate += EventReceiver_OnVariableUpdate_my_Team_ID;
		non_portal_connection_IDs.OnUpdate += EventReceiver_OnVariableUpdate_non_portal_connection_IDs;
		mesh_points_2D.OnUpdate += EventReceiver_OnVariableUpdate_mesh_points_2D;
	}
	public override void _ExitTree()
	{
		base._ExitTree();
		my_Team_ID.OnUpdate -= EventReceiver_OnVariableUpdate_my_Team_ID;
		non_portal_connection_IDs.OnUpdate -= EventReceiver_OnVariableUpdate_non_portal_connection_IDs;
		mesh_points_2D.OnUpdate -= EventReceiver_OnVariableUpdate_mesh_points_2D;
	}
	private void EventReceiver_OnVariableUpdate_my_Team_ID(ObservableInt _my_Team_ID)
	{
		OnVariableUpdate_my_Team_ID_STATIC?.Invoke(this);
	}
	private void EventReceiver_OnVariableUpdate_non_portal_connection_IDs(ObservableIntList _non_portal_connection_IDs)
	{
		OnVariableUpdate_non_portal_connection_IDs_STATIC?.Invoke(this);
	}
	/// <summary>
	/// The tile's mesh follows its outline, as the level editor's handles preview it.
	/// </summary>
	private void EventReceiver_OnVariableUpdate_mesh_points_2D(ObservableVector3List _mesh_points_2D)
	{
		PRIVATE_my_MeshInstance3D.Mesh = ShapeCreator.createMesh(
				_verts: mesh_points_2D,
				_3d: false
				);
	}
}
