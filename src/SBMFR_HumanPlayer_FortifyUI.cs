/*
 * Shows the fortify panel while its player has a fortify target and sets the troop slider from the
 * start territory, subscribing to the static update event only while in the tree; the buttons
 * forward to the player.
 */
using Godot;

public partial class SBMFR_HumanPlayer_FortifyUI : Node
{
	[Export]
	private ObservableBool PRIVATE_root_state;
	[Export]
	private SBMFR_HumanPlayer my_Player;
	
	public override void _EnterTree() {
		SBMFR_HumanPlayer.OnVariableUpdate_fortify_target_STATIC += EventReceiver_OnVariableUpdate_fortify_target_STATIC;
	}
	
	public override void _ExitTree() {
		SBMFR_HumanPlayer.OnVariableUpdate_fortify_target_STATIC -= EventReceiver_OnVariableUpdate_fortify_target_STATIC; 
	}
	
	private void EventReceiver_OnVariableUpdate_fortify_target_STATIC(SBMFR_HumanPlayer _HumanPlayer) {
		// The event is static, so it fires for every player.
		if (_HumanPlayer != my_Player) {
			return;
		}
		
		PRIVATE_root_state.value = _HumanPlayer.fortify_target != null;
		if (_HumanPlayer.fortify_target != null) {
			// One troop stays behind: a start with 5 troops allows moving 1 to 4, defaulting to 4.
			my_Player.fortify_value.max_value = (int) _HumanPlayer.fortify_start.n_troops - 1;
			my_Player.fortify_value.value = my_Player.fortify_value.max_value;
			my_Player.fortify_value.min_value = 1;
		}
	}
	
	public void EventReceiver_OnConfirmButtonPressed() {
		my_Player.clientSideFortify();
	}
	
	public void EventReceiver_OnCancelButtonPressed() {
		my_Player.clientSideCancel();
	}
}
