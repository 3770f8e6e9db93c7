/*
 * Shows the local player's turn-state controls: the current turn state as translated text, a
 * button to go to fortify and a button to end the turn. Static events from any team or human
 * player, a language change and the game-started flag all lead back to recalculateRootState. That
 * method reads only this node's my_Player, so updates about other players just recompute the same
 * result. The panel shows only once the game has started, for the local player, outside capture
 * and with no deploy, attack or fortify target chosen.
 */
using Godot;

public partial class SBMFR_HumanPlayer_CurrentTurnStateUI : Node
{
	//////////////////////
	[Export]
	ObservableBool PRIVATE_root_state;


	[Export]
	SBMFR_HumanPlayer my_Player;

	[Export]
	Label current_turn_state_Text;

	[Export]
	Button go_to_fortify_state_Button;

	[Export]
	Button end_turn_Button;

	/////////////////////////

	public override void _EnterTree()
	{
		// All of these sources are static or shared, so each subscription is undone in _ExitTree
		// to keep freed nodes from being called.
		SBMFR_Team.OnVariableUpdate_current_turn_state_STATIC += EventReceiver_OnVariableUpdate_current_turn_state_STATIC;

		SBMFR_HumanPlayer.OnVariableUpdate_deploy_target_STATIC += EventReceiver_OnVariableUpdate_deploy_target_STATIC;

		SBMFR_HumanPlayer.OnVariableUpdate_attack_target_STATIC += EventReceiver_OnVariableUpdate_attack_target_STATIC;

		SBMFR_HumanPlayer.OnVariableUpdate_fortify_target_STATIC += EventReceiver_OnVariableUpdate_fortify_target_STATIC;

		PrototypingAssets.current_language_index.OnUpdate += EventReceiver_OnVariableUpdate_current_language_index;

		SBMFR_MainGameVariables.instance.game_started.OnUpdate += EventReceiver_OnVariableUpdate_game_started;

	}
	public override void _ExitTree()
	{
		SBMFR_Team.OnVariableUpdate_current_turn_state_STATIC -= EventReceiver_OnVariableUpdate_current_turn_state_STATIC;
		
		SBMFR_HumanPlayer.OnVariableUpdate_deploy_target_STATIC -= EventReceiver_OnVariableUpdate_deploy_target_STATIC;
		
		SBMFR_HumanPlayer.OnVariableUpdate_attack_target_STATIC -= EventReceiver_OnVariableUpdate_attack_target_STATIC;

		SBMFR_HumanPlayer.OnVariableUpdate_fortify_target_STATIC -= EventReceiver_OnVariableUpdate_fortify_target_STATIC;

		PrototypingAssets.current_language_index.OnUpdate -= EventReceiver_OnVariableUpdate_current_language_index;

		SBMFR_MainGameVariables.instance.game_started.OnUpdate -= EventReceiver_OnVariableUpdate_game_started;
	}

	///////////////////////////////77
	private void EventReceiver_OnVariableUpdate_current_language_index(ObservableInt _current_language_index)
	{
		refreshText();
	}
	/////////7
	public override void _Ready()
	{
		// Sets the starting visibility without waiting for the first event.
		recalculateRootState();
	}

	/////////
	private void EventReceiver_OnVariableUpdate_game_started(ObservableBool _game_started)
	{
		recalculateRootState();
	}

	////////////////
	private void EventReceiver_OnVariableUpdate_deploy_target_STATIC(SBMFR_HumanPlayer _HumanPlayer)
	{
		// Choosing a target hides the panel, and clearing it shows the panel again, so every
		// target change needs a recalculation.
		recalculateRootState();
	}
	private void EventReceiver_OnVariableUpdate_attack_target_STATIC(SBMFR_HumanPlayer _HumanPlayer)
	{
		recalculateRootState();
	}	
	private void EventReceiver_OnVariableUpdate_fortify_target_STATIC(SBMFR_HumanPlayer _HumanPlayer)
	{
		recalculateRootState();
	}


	//////////
	private void recalculateRootState()
	{
		// These early exits hide the panel without touching the two buttons, which keep their last
		// visibility.
		if (SBMFR_MainGameVariables.instance.game_started == false)
		{
			PRIVATE_root_state.value = false;
			return;
		}

		if (my_Player.is_local_player == false)
		{
			PRIVATE_root_state.value = false;
			return;
		}


		bool isCapture = ( (my_Player.my_Team != null) && (my_Player.my_Team.current_turn_state == SBMFR_Team.turn_state_capture) );
		// For example, in the attack state with no targets, root state is true. Once an attack
		// target is set, it becomes false.
		PRIVATE_root_state.value = (!isCapture) && (my_Player.deploy_target == null) && (my_Player.attack_target == null) && (my_Player.fortify_target == null);

		bool isAttack = ((my_Player.my_Team != null) && (my_Player.my_Team.current_turn_state == SBMFR_Team.turn_state_attack));
		// Leaving for fortify is offered only while no attack has been started.
		go_to_fortify_state_Button.Visible = isAttack && (my_Player.attack_start == null);


		bool isFortify = ((my_Player.my_Team != null) && (my_Player.my_Team.current_turn_state == SBMFR_Team.turn_state_fortify));
		// Ending the turn is offered only while no fortify move has been started.
		end_turn_Button.Visible = isFortify && (my_Player.fortify_start == null);
	}


	private void refreshText()
	{
		// The current turn state's value is used as the translation key.
		current_turn_state_Text.Text = PrototypingAssets.GET_translation(my_Player.my_Team?.current_turn_state.value ?? "") ;
	}

	private void EventReceiver_OnVariableUpdate_current_turn_state_STATIC(SBMFR_Team _Team)
	{
		// Turn-state changes of other teams cannot change this player's text or buttons.
		if (_Team != my_Player.my_Team) return;

		refreshText();
		recalculateRootState();
	}

	public void EventReceiver_OnGoToFortifyStateButtonPressed()
	{
		my_Player.clientSideTryEnterFortifyState();
	}

	public void EventReceiver_OnendTurnButtonPressed()
	{
		my_Player.clientSideTryEndTurn();
	}
}
