using Godot;

public partial class SBMFR_MainGameUI : Node
{
	[Export] private bool debugging = false;

	[Export] private ObservableBool PRIVATE_root_state; //whether the UI root is visible - setting it makes it visible/invisible, and getting it returns the current state of visibility.

	/// <summary>
	/// Holds the last instance to enter the tree; a second instance replaces it without any check.
	/// </summary>
	public static SBMFR_MainGameUI instance { get; private set; }
	public override void _EnterTree()
	{
		instance = this;
	}

	/// <summary>
	/// Subscribes in _Ready because the variables singleton must already exist; the handlers are
	/// never unsubscribed.
	/// </summary>
	public override void _Ready()
	{
		base._Ready();

		SBMFR_MainGameVariables.instance.game_started.OnUpdate_true += EventReceiver_OnVariableUpdate_game_started_true;
		SBMFR_MainGameVariables.instance.game_started.OnUpdate_false += EventReceiver_OnVariableUpdate_game_started_false;

		SBMFR_MainGameVariables.instance.game_over_flag.OnUpdate_true += EventReceiver_OnVariableUpdate_game_over_flag_true;
	}	

	/// <summary>
	/// Paired with the battle log button, which hid the main UI before opening the log.
	/// </summary>
	public void EventReceiver_OnCloseBattleLogButtonPressed()
	{
		PRIVATE_root_state.value = true; //re-enable the main game UI
	}

	private void EventReceiver_OnVariableUpdate_game_started_true(ObservableBool _game_started)
	{
		PRIVATE_root_state.value = true; //re-enable the main game UI
	}

	private void EventReceiver_OnVariableUpdate_game_started_false(ObservableBool _game_started)
	{
		PRIVATE_root_state.value = false; //disable the main game UI
	}
	/// <summary>
	/// Only the true update is handled, so clearing the game-over flag does not show the main UI
	/// again.
	/// </summary>
	private void EventReceiver_OnVariableUpdate_game_over_flag_true(ObservableBool _game_over_flag)
	{
		PRIVATE_root_state.value = false; //disable the main game UI
	}

	public void EventReceiver_OnBattleLogButtonPressed()
	{
		PRIVATE_root_state.value = false; //disable the main game UI
		SBMFR_BattleLogUI.instance.enableUI(); //enable the battle log UI
	}

	public void EventReceiver_OnshopButtonPressed()
	{
		SBMFR_Team local_team = SBMFR_Team.local_Team;
		// With no local team there is no per-team panel to open, so the main UI stays visible.
		if (local_team == null) {return;}

		// The panel is enabled before the main UI is hidden, so if opening throws, the main UI
		// stays visible.
		SBMFR_Team_ShopUI.GET_shopUI(local_team).enableUI(); //enable the shop UI
		PRIVATE_root_state.value = false; //disable the main game UI
	}

	public void EventReceiver_OnChatButtonPressed()
	{
		PRIVATE_root_state.value = false; //disable the main game UI
		SBMFR_ChatSystem.instance.enableUI(); //enable the chat system UI
	}

	public void EventReceiver_OnResearchTreeButtonPressed()
	{
		SBMFR_Team local_team = SBMFR_Team.local_Team;
		if (local_team == null) {return;}

		SBMFR_Team_TechnologyUI.GET_TechnologyUI(local_team).enableUI();
		PRIVATE_root_state.value = false; //disable the main game UI
	}

	public void EventReceiver_OnOpenDiseaseUIButtonPressed()
	{
		SBMFR_DiseaseManagerUI.instance.enableUI();
		PRIVATE_root_state.value = false; //disable the main game UI
	}

	/// <summary>
	/// Unlike the other panels, the dice calculator leaves the main UI visible.
	/// </summary>
	public void EventReceiver_OnOpenDiceCalculatorButtonPressed()
	{
		SBMFR_DiceCalculatorUI.instance.enableUI();
	}

	public void EventReceiver_OnOpenVictoryConditionsUIButtonPressed()
	{
		SBMFR_Team local_team = SBMFR_Team.local_Team;
		if (local_team == null) {return;}

		SBMFR_Team_VictoryConditionsUI.GET_VictoryConditionsUI(local_team).enableUI(); //enable the victory conditions UI
		PRIVATE_root_state.value = false; //disable the main game UI
	}

	public void enableUI()
	{
		if (debugging)
		{
			GlobalFunctions.print("enabling the main game ui...", this);
		}

		PRIVATE_root_state.value = true;
	}
}
