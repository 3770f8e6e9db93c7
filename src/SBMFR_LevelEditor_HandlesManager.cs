/*
 * Keeps the level editor's handle nodes and redraws a mesh and a line through their positions
 * whenever they change. Each method that creates, inserts, snaps or destroys handles ends by
 * raising the static OnHandleUpdate event, and changes to the handle list raise its OnUpdate. Both
 * events go to one receiver that rebuilds the mesh and then the line renderer from
 * SBMFR_LevelEditor_Handle.handle_positions. The same positions can be turned into a map tile
 * (three or more) or a permanent line (two or more).
 */
using Godot;
using System;
using System.Collections.Generic;

public partial class SBMFR_LevelEditor_HandlesManager : Node
{
	[Export] bool debugging;
	[Export] MeshInstance3D PRIVATE_my_MeshInstance3D;
	[Export] PrototypingAssets_LineRenderer PRIVATE_my_LineRenderer;
	[Export] ObservableFloat PRIVATE_handles_width;
	[Export] ObservableVector3 PRIVATE_grid_snapping_size;

	/// <summary>
	/// Set in _EnterTree, so if several managers enter the tree, the last one to enter is kept.
	/// </summary>
	public static SBMFR_LevelEditor_HandlesManager instance { get; private set; }
	public static event Action OnHandleUpdate;
	public ObservableFloat handles_width
	{
		get
		{
			return PRIVATE_handles_width;
		}
	}
	public ObservableVector3 grid_snapping_size
	{
		get
		{
			return PRIVATE_grid_snapping_size;
		}
	}

	public override void _EnterTree()
	{
		instance = this;

		// The event is static and outlives this node, so the handler is removed again in _ExitTree
		// to keep a freed manager from being called.
		OnHandleUpdate += EventReceiver_OnHandleUpdate;
		// A destroyed handle leaves the list only when it is freed, after OnHandleUpdate was raised.
		SBMFR_LevelEditor_Handle.all_instances.OnUpdate += EventReceiver_OnHandleUpdate;
	}

	public override void _ExitTree()
	{
		OnHandleUpdate -= EventReceiver_OnHandleUpdate;
		SBMFR_LevelEditor_Handle.all_instances.OnUpdate -= EventReceiver_OnHandleUpdate;
	}

	/// <summary>
	/// Each step has its own try, so an exception while building the mesh does not skip the line
	/// renderer; exceptions are only printed.
	/// </summary>
	private void EventReceiver_OnHandleUpdate()
	{
		try
		{
			updateMesh();
		}
		catch(Exception ex)
		{
			Console.WriteLine(ex);
		}
		try
		{
			updateLineRenderer();
		}
		catch(Exception ex)
		{
			Console.WriteLine(ex);
		}
	}
	public void EventReceiver_OnUpdatePosition(SBMFR_LevelEditor_Handle _Handle)
	{
		OnHandleUpdate?.Invoke(); //absolutely needed for for updating the position *in realtime* while dragging
	}

	private void updateMesh()
	{
		// The mesh is rebuilt from scratch on every update, in the order of handle_positions.
		PRIVATE_my_MeshInstance3D.Mesh = ShapeCreator.createMesh(
				_verts: SBMFR_LevelEditor_Handle.handle_positions, 
				_3d: false
				);
	}

	private void updateLineRenderer()
	{
		// When no line renderer is set, this warns and returns; the mesh has already been updated
		// by then.
		if(PRIVATE_my_LineRenderer == null)
		{
			GlobalFunctions.printWarning("no line renderer???", this);
			return;
		}
		
		PRIVATE_my_LineRenderer.setPositions(SBMFR_LevelEditor_Handle.handle_positions);
	}
	public void snapHandlesToGrid()
	{
		foreach(SBMFR_LevelEditor_Handle handle in SBMFR_LevelEditor_Handle.all_instances)
		{
			Vector3 newPos = GlobalFunctions.snapToGrid(handle.GlobalPosition, grid_snapping_size);
			handle.GlobalPosition = newPos;
		}

		// Raised once after the loop, so the mesh is rebuilt once rather than once per handle.
		OnHandleUpdate?.Invoke();
	}
	public void destroyHandles()
	{
		foreach(SBMFR_LevelEditor_Handle handle in SBMFR_LevelEditor_Handle.all_instances)
		{
			GlobalFunctions.destroyNode(handle);
		}

		OnHandleUpdate?.Invoke();
	}
	public void destroyHandle( SBMFR_LevelEditor_Handle _Handle )
	{
		GlobalFunctions.destroyNode(_Handle);
		OnHandleUpdate?.Invoke();
	}
	public SBMFR_Tile TRY_createTileFromHandles()
	{
		Vector3[] positions = SBMFR_LevelEditor_Handle.handle_positions;

		// Example: with two handles this returns null, no tile is created and the handles stay.
		if(positions.Length <= 2) //need at least 3
		{
			return null;
		}

		SBMFR_Tile tile = SBMFR_Map.instance.createTile();
		{
			tile.mesh_points_2D.AddRange(positions);

			// The tile's UI position is the mean of the points, e.g. (0,0,0), (2,0,0), (1,0,3) sum
			// to (3,0,3) and give (1,0,1); the length check above keeps the divisor at three or
			// more.
			Vector3 avg_pos = Vector3.Zero;
			foreach(Vector3 pos in positions)
				avg_pos += pos;
			avg_pos /= positions.Length;

			tile.ui_position.value = avg_pos;
		}
		
		// Handles are cleared only after their positions were copied into the tile.
		destroyHandles();
		return tile;
	}
	public SBMFR_PermanentLine TRY_createLineFromHandles()
	{
		Vector3[] positions = SBMFR_LevelEditor_Handle.handle_positions;

		// Two handles are enough for a line, and unlike the tile path the handles are kept
		// afterwards.
		if(positions.Length <= 1) //need at least 2
		{
			return null;
		}

		SBMFR_PermanentLine line = SBMFR_Map.instance.createPermanentLine();
		{
			line.points.AddRange(positions);
		}

		return line;
	}

	public void createHandleAtMousePosition()
	{
		if(debugging) GlobalFunctions.print( $"creating a handle at the snapToGrid(mouse position)... mouse_position =  {SBMFR_CameraControls.instance.plane_cast_mouse_position}", this );
		// The mouse position cast onto the plane is snapped before the handle is created there.
		Vector3 pos = GlobalFunctions.snapToGrid( SBMFR_CameraControls.instance.plane_cast_mouse_position, grid_snapping_size );
		createHandleAt(pos);
	}
	public void createHandlesAt( IEnumerable<Vector3> _positions )
	{
		foreach(Vector3 pos in _positions)
		{
			var prefab = SBMFR_Resources.level_editor_handle_prefab.Instantiate();
			AddChild(prefab);
			
			Node3D n = prefab as Node3D;
			n.GlobalPosition = pos;
		}

		// One event after all positions are added, rather than one per handle.
		OnHandleUpdate?.Invoke();
	}
	public void insertNewHandle( SBMFR_LevelEditor_Handle _after )
	{
		var prefab = SBMFR_Resources.level_editor_handle_prefab.Instantiate();
		AddChild(prefab);
		
		Node3D n = prefab as Node3D;
		// The new handle starts on top of _after.
		n.GlobalPosition = _after.GlobalPosition;

		// It is removed from the list first so IndexOf(_after) is taken without it, then placed
		// right after _after, e.g. [A,B,C] after A gives [A,new,B,C].
		SBMFR_LevelEditor_Handle.all_instances.Remove( GlobalFunctions.GetComponent<SBMFR_LevelEditor_Handle>( n ) );
		int index = SBMFR_LevelEditor_Handle.all_instances.IndexOf( _after ) + 1;
		SBMFR_LevelEditor_Handle.all_instances.Insert( index, GlobalFunctions.GetComponent<SBMFR_LevelEditor_Handle>( n ) );

		OnHandleUpdate?.Invoke();
	}
	private void createHandleAt( Vector3 _position )
	{
		var prefab = SBMFR_Resources.level_editor_handle_prefab.Instantiate();
		AddChild(prefab);
		
		Node3D n = prefab as Node3D;
		n.GlobalPosition = _position;

		OnHandleUpdate?.Invoke();
	}
}
