/*
 * Shows and hides the lobby through the root_state observable bool. It follows the dedicated
 * server's in_lobby flag directly. It also recomputes that state when the game starts or a team
 * settings panel opens or closes, hiding the lobby if the game has started or any settings panel
 * is enabled. The button handlers either start the game or hide the lobby and return to the main
 * menu. The game starts through the local player when the multiplayer bridge is enabled and
 * locally otherwise.
 */
using Godot;

public partial class SBMFR_LobbyMenu : Node
{
    public static SBMFR_LobbyMenu instance {get; private set;}

    [Export] private ObservableBool PRIVATE_root_state;
    public ObservableBool root_state {get { return PRIVATE_root_state; }}
    private ObservableBool game_started {get { return SBMFR_MainGameVariables.instance.game_started; }}
    public override void _EnterTree()
    {
        instance = this;
        SBMFR_Team_SettingsUI.Onopen += Team_SettingsUIEventReceiver_Onopen_or_close;
        SBMFR_Team_SettingsUI.Onclose += Team_SettingsUIEventReceiver_Onopen_or_close;
    }
    public override void _ExitTree()
    {
        SBMFR_Team_SettingsUI.Onopen -= Team_SettingsUIEventReceiver_Onopen_or_close;
        SBMFR_Team_SettingsUI.Onclose -= Team_SettingsUIEventReceiver_Onopen_or_close;
    }
    public override void _Ready()
    {
        game_started.OnUpdate_true += EventReceiver_OnVariableUpdate_game_started_true;
        SBMFR_DedicatedServer.instance.in_lobby.OnUpdate_true += ( a => enableUI() );
        SBMFR_DedicatedServer.instance.in_lobby.OnUpdate_false += ( a => disableUI() );
    }
    public void enableUI()
    {
        PRIVATE_root_state.value = true;
    }
    public void disableUI()
    {
        PRIVATE_root_state.value = false;
    }
    private void recalculateRootState()
    {
        // Starts from shown and lets each blocking condition hide it, so root_state ends false if
        // either holds.
        enableUI();
        if (game_started.value == true)
        { disableUI(); }
        if (SBMFR_Team_SettingsUI.all_instances_enabled.Count > 0)
        { disableUI(); }
    }
    private void Team_SettingsUIEventReceiver_Onopen_or_close(SBMFR_Team_SettingsUI _Team_SettingsUI)
    {
        recalculateRootState();
    }
    private void EventReceiver_OnVariableUpdate_game_started_true(ObservableBool _game_started)
    {
        recalculateRootState();
    }

    public void EventReceiver_OnstartGameButtonPressed()
    {
        if (MultiplayerBridge_Godot.is_enabled.value == true)
        { SBMFR_HumanPlayer.local_player.EventReceiver_OnstartGameButtonPressed(); }
        else
        { SBMFR_MainGame.instance.startGame(); }
    }
    public void EventReceiver_OnbackButtonPressed()
    {
        disableUI();
        SBMFR_MainMenu.instance.enable();
    }
}
