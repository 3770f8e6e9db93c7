/*
 * Shows a short-lived arrow flying from a start tile toward an end tile. Setting end_Tile places
 * and scales the arrow at the start tile and aims it at the end. It also picks a speed that covers
 * the distance within the arrow's lifetime and schedules its removal, so start_Tile must be set
 * first.
 */
using Godot;

public partial class SBMFR_Arrow : Node3D {

	[Export] private SBMFR_Tile PRIVATE_start_Tile;
	[Export] private SBMFR_Tile PRIVATE_end_Tile;
	[Export] private float PRIVATE_movement_speed;
	[Export] private float PRIVATE_life_time;

	public SBMFR_Tile start_Tile { get {
		return PRIVATE_start_Tile;
	} set {
		PRIVATE_start_Tile = value;
	} }

	public SBMFR_Tile end_Tile { get {
		return PRIVATE_end_Tile;
	} set {
		PRIVATE_end_Tile = value;
		EventReceiver_OnVariableUpdate_end_Tile();
	} }

	private void EventReceiver_OnVariableUpdate_end_Tile(){
		GlobalPosition = start_Tile.ui_position;
		float ui_scale_factor = (float)start_Tile.ui_scale_factor;
		Scale = new Vector3( ui_scale_factor, ui_scale_factor, ui_scale_factor );
		LookAt( end_Tile.ui_position );
		PRIVATE_movement_speed = start_Tile.ui_position.value.DistanceTo( end_Tile.ui_position ) / PRIVATE_life_time;
		GlobalFunctions.destroyNode( this, PRIVATE_life_time );
	}

	public override void _EnterTree(){
		PrototypingAssets.Onframe += this.EventReceiver_Onframe;
	}

	public override void _ExitTree(){
		PrototypingAssets.Onframe -= this.EventReceiver_Onframe;
	}

	private void EventReceiver_Onframe( PrototypingAssets.EventInfo_Onframe _EventInfo ){
		var origin = GlobalPosition;
		var t = GlobalTransform;
		// Moves along negative local Z, the axis LookAt points at the target, by speed times frame
		// time each frame.
		GlobalPosition = origin - ( t.Basis.Z * ( _EventInfo.delta_time * PRIVATE_movement_speed ) );
	}

}
