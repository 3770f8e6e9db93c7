/*
 * Makes a 3D editor handle that the mouse can drag, insert from or delete. On entering the tree it
 * adds itself to a shared static list and subscribes to the manager's width updates and the
 * per-frame event, and on exit it undoes both. Each frame, hover state set by the mouse enter and
 * exit callbacks gates clicks: a left press starts dragging and a release ends it and reports the
 * new position.
 */
using Godot;
using System;
using System.Linq;

public partial class SBMFR_LevelEditor_Handle : Node3D
{
	public static ObservableList<SBMFR_LevelEditor_Handle> all_instances = new ObservableList<SBMFR_LevelEditor_Handle>();

	/// <summary>
	/// Rebuilt on every read, in the list's current order.
	/// </summary>
	public static Vector3[] handle_positions => all_instances.Select(x => x.GlobalPosition).ToArray();

	public static event Action<SBMFR_LevelEditor_Handle> OnUpdatePosition;

	private bool is_hovering;
	private bool is_selected;

	[Export]
	MeshInstance3D my_MeshInstance3D;

	public override void _EnterTree()
	{
		all_instances.Add(this);
		this.my_MeshInstance3D.MaterialOverride = PrototypingAssets_Materials.white;

		// Assumes the manager instance already exists when the handle enters the tree.
		SBMFR_LevelEditor_HandlesManager.instance.handles_width.OnUpdate += EventReceiver_OnVariableUpdate_handles_width;
		PrototypingAssets.Onframe += EventReceiver_Onframe;
	}

	public override void _ExitTree()
	{
		all_instances.Remove(this);

		SBMFR_LevelEditor_HandlesManager.instance.handles_width.OnUpdate -= EventReceiver_OnVariableUpdate_handles_width;
		PrototypingAssets.Onframe -= EventReceiver_Onframe;
	}

	public override void _Ready()
	{
		adjustScale();
	}

	private void EventReceiver_OnVariableUpdate_handles_width(ObservableFloat _width)
	{
		adjustScale();
	}

	private void adjustScale()
	{
		float _width = SBMFR_LevelEditor_HandlesManager.instance.handles_width;
		// Uniform scale, so a width of 0.5 gives (0.5, 0.5, 0.5).
		this.Scale = new Vector3(_width, _width, _width);
	}

	private void EventReceiver_Onframe(PrototypingAssets.EventInfo_Onframe _EventInfo)
	{
		//insert and destroy handles based on input events
		if (is_hovering)
		{
			if (Input.IsActionJustPressed("mouse_left"))
			{
				// Shift plus left click inserts a handle and returns, so no drag starts; without
				// shift the click falls through to selection.
				if (SBMFR.instance.left_shift_KeyCode.pressed)
				{
					SBMFR_LevelEditor_HandlesManager.instance.insertNewHandle(this);
					return;
				}
			}
			if (Input.IsActionJustPressed("mouse_right"))
			{
				SBMFR_LevelEditor_HandlesManager.instance.destroyHandle(this);
				return;
			}
		}


		//start dragging based on input events
		if (Input.IsActionJustPressed("mouse_left"))
		{
			if (is_hovering)
			{
				is_selected = true;
			}
		}

		//stop dragging once released input event
		if (Input.IsActionJustReleased("mouse_left"))
		{
			if (is_selected)
			{
				// Fires once per drag, after the final snapped position is set.
				OnUpdatePosition?.Invoke(this);
				SBMFR_LevelEditor_HandlesManager.instance.EventReceiver_OnUpdatePosition(this);
			}

			// Cleared on every release, dragged or not.
			is_selected = false;
		}


		//drag this handle with the mouse
		if (is_selected)
		{
			// Runs every frame while selected, so the handle follows the plane-cast mouse point,
			// snapped to the grid.
			Vector3 _translation = SBMFR_CameraControls.instance.plane_cast_mouse_position.snapToGrid((Vector3)SBMFR_LevelEditor_HandlesManager.instance.grid_snapping_size);

			//move the translation handle
			this.GlobalPosition = _translation;
		}
	}

	private void OnMouseEnter()
	{
		is_hovering = true;
		this.my_MeshInstance3D.MaterialOverride = PrototypingAssets_Materials.red;
	}

	private void OnMouseExit()
	{
		is_hovering = false;
		this.my_MeshInstance3D.MaterialOverride = PrototypingAssets_Materials.white;
	}
}
