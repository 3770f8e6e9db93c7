/*
 * Shows or hides a game-setup menu by writing an observable root-state flag. The flag is
 * recomputed whenever the multiplayer-enabled, in-lobby or game-started observables change, and is
 * true only when multiplayer is enabled and neither lobby nor game is active. Button handlers step
 * a sub-menu index or forward to the local player and main menu.
 */
using Godot;

public partial class SBMFR_GameSetupMenu : Node
{
    [Export] private ObservableBool PRIVATE_root_state;
    [Export] private ObservableInt PRIVATE_sub_menu_index;

    public static SBMFR_GameSetupMenu instance {get; private set;}

    public override void _EnterTree()
    {
        base._EnterTree();

        instance = this;

        // Added in _EnterTree and removed in _ExitTree, so the static observable stops calling
        // this node once it leaves the tree.
        MultiplayerBridge_Godot.is_enabled.OnUpdate += MultiplayerBridge_GodotEventReceiver_OnVariableUpdate_is_enabled;
    }

    public override void _ExitTree()
    {
        base._ExitTree();

        MultiplayerBridge_Godot.is_enabled.OnUpdate -= MultiplayerBridge_GodotEventReceiver_OnVariableUpdate_is_enabled;
    }

    public override void _Ready()
    {
        base._Ready();

        // Both singletons are dereferenced here, so they must exist by _Ready; these subscriptions
        // are never removed.
        SBMFR_DedicatedServer.instance.in_lobby.OnUpdate += EventReceiver_OnVariableUpdate_in_lobby;
        SBMFR_MainGameVariables.instance.game_started.OnUpdate += EventReceiver_OnVariableUpdate_game_started;
    }

    private void MultiplayerBridge_GodotEventReceiver_OnVariableUpdate_is_enabled(ObservableBool _is_enabled)
    {
        this.recalculateRootState();
    }

    private void EventReceiver_OnVariableUpdate_game_started(ObservableBool _game_started)
    {
        this.recalculateRootState();
    }

    private void EventReceiver_OnVariableUpdate_in_lobby(ObservableBool _in_lobby)
    {
        this.recalculateRootState();
    }

    private void recalculateRootState()
    {
        // Example: enabled true, in_lobby false, game_started false gives true; in_lobby or
        // game_started true gives false.
        PRIVATE_root_state.value = (MultiplayerBridge_Godot.is_enabled.value && !SBMFR_DedicatedServer.instance.in_lobby.value && !SBMFR_MainGameVariables.instance.game_started.value);
    }

    public void enableUI()
    {
        // Direct override; the next observable update recomputes the flag and may replace it.
        PRIVATE_root_state.value = true;
    }

    public void disableUI()
    {
        PRIVATE_root_state.value = false;
    }

    public void EventReceiver_OnnextSubMenuButtonPressed()
    {
        PRIVATE_sub_menu_index.value += 1;
    }

    public void EventReceiver_OnpreviousSubMenuButtonPressed()
    {
        PRIVATE_sub_menu_index.value -= 1;
    }

    public void EventReceiver_OnGoToLobbyButtonPressed()
    {
        SBMFR_HumanPlayer.local_player.EventReceiver_OnGoToLobbyButtonPressed();
    }

    public void EventReceiver_OnReturnToMainMenuButtonPressed()
    {
        SBMFR_MainMenu.instance.enable();
    }
}
