/*
 * Shows the capture panel only to the local player whose team is in the capture turn state, and
 * presets its troop count from the tile the capture starts from. Changes to a team's turn state
 * drive the panel, and the confirm button passes the choice to the player.
 */
using Godot;

public partial class SBMFR_HumanPlayer_CaptureUI : Node
{

	//////////////////////////////////////
	[Export]
	ObservableBool PRIVATE_root_state;

	[Export]
	SBMFR_HumanPlayer my_Player;

	[Export]
	ObservableInt PRIVATE_capture_value;

	///////////////////////////////////////

	public override void _EnterTree()
	{
		// The event is static and fires for every team, so the handler is detached in _ExitTree to
		// stop it outliving this node.
		SBMFR_Team.OnVariableUpdate_current_turn_state_STATIC += EventReceiver_OnVariableUpdate_current_turn_state_STATIC;
	}

	public override void _ExitTree()
	{
		SBMFR_Team.OnVariableUpdate_current_turn_state_STATIC -= EventReceiver_OnVariableUpdate_current_turn_state_STATIC;
	}

	public override void _Ready()
	{
		// The troop count can never go below one.
		PRIVATE_capture_value.min_value = 1;
	}

	/////////////////////////////////////////////////7
	private void EventReceiver_OnVariableUpdate_current_turn_state_STATIC(SBMFR_Team _Team)
	{
		// Updates for other teams or for remote players are ignored, leaving the panel as it was.
		if (_Team != my_Player.my_Team) return;
		if (!my_Player.is_local_player) return;

		PRIVATE_root_state.value = (_Team.current_turn_state == SBMFR_Team.turn_state_capture);

		if (_Team.current_turn_state == SBMFR_Team.turn_state_capture)
		{
			SBMFR_Tile captureTile = (SBMFR_Tile)PrototypingAssets_Tile.GET_Tile((int)_Team.capture_start_ID);
			// One troop always stays behind. For example, 5 troops on the start tile gives a range
			// of 1 to 4, and the value starts at 4.
			PRIVATE_capture_value.max_value = (int)(captureTile.n_troops) -1;
			PRIVATE_capture_value.value = PRIVATE_capture_value.max_value;
		}
	}

	public void EventReceiver_OnConfirmButtonPressed()
	{
		my_Player.clientSideCapture();
	}


}
