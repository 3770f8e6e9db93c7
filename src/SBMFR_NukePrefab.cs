using Godot;
using System;

/// <summary>
/// A nuke on its way to a tile. all_instances lists the nukes in flight; Onexplode tells of a
/// detonation.
/// </summary>
public partial class SBMFR_NukePrefab : Node3D
{
	public static ObservableList<SBMFR_NukePrefab> all_instances = new();
	public static event Action<SBMFR_NukePrefab> Onexplode;

	[Export] private SBMFR_Tile PRIVATE_target_Tile;
	[Export] private float PRIVATE_height;
	[Export] private float PRIVATE_life_time;
	[Export] private float PRIVATE_movement_speed;

	public SBMFR_Tile target_Tile { get {
		return PRIVATE_target_Tile;
	} set {
		PRIVATE_target_Tile = value;
		// Setting target_Tile launches the nuke: it falls from its height onto the tile in its lifetime.
		GlobalPosition = value.ui_position.value + Vector3.Up * PRIVATE_height;
		PRIVATE_movement_speed = PRIVATE_height / PRIVATE_life_time;
	} }

	public override void _EnterTree()
	{
		all_instances.Add(this);
		PrototypingAssets.Onframe += EventReceiver_Onframe;
	}
	public override void _ExitTree()
	{
		all_instances.Remove(this);
		PrototypingAssets.Onframe -= EventReceiver_Onframe;
	}

	private void EventReceiver_Onframe(PrototypingAssets.EventInfo_Onframe _EventInfo)
	{
		GlobalPosition += Vector3.Down * (_EventInfo.delta_time * PRIVATE_movement_speed);
		PRIVATE_life_time -= _EventInfo.delta_time;
		if (PRIVATE_life_time > 0) return;
		// Explodes once: it leaves Onframe while it waits to be freed at the end of the frame.
		PrototypingAssets.Onframe -= EventReceiver_Onframe;
		Onexplode?.Invoke(this);
		GlobalFunctions.destroyNode(this);
	}
}
