/*
 * Keeps one player's deploy controls in step with static game events. It subscribes to player and
 * team events on entering the tree and unsubscribes on exit. Each handler ignores events for other
 * players or teams. The deploy amount is kept between 1 and the team's deployable troops, and the
 * root is shown while a deploy target exists. Confirm and cancel are passed to the player.
 */
using Godot;

public partial class SBMFR_HumanPlayer_DeployUI : Node
{
    [Export] private bool debugging;
    [Export] ObservableBool PRIVATE_root_state;
    [Export] SBMFR_HumanPlayer my_Player;
    public override void _EnterTree()
    {
        // These events are static and fire for every player, so each handler filters by sender;
        // removing them in _ExitTree stops them from reaching a node that has left the tree.
        SBMFR_HumanPlayer.OnVariableUpdate_deploy_target_STATIC += EventReceiver_OnVariableUpdate_deploy_target_STATIC;
        SBMFR_Team.OnVariableUpdate_deployable_troops_STATIC += EventReceiver_OnVariableUpdate_deployable_troops_STATIC;
    }
    public override void _ExitTree()
    {
        SBMFR_HumanPlayer.OnVariableUpdate_deploy_target_STATIC -= EventReceiver_OnVariableUpdate_deploy_target_STATIC;
        SBMFR_Team.OnVariableUpdate_deployable_troops_STATIC -= EventReceiver_OnVariableUpdate_deployable_troops_STATIC;
    }
    public override void _Ready()
    {
        // Sets the lower bound once; the upper bound follows the team's deployable troops.
        my_Player.deploy_value.min_value = 1;
    }
    public void EventReceiver_OnconfirmButtonPressed()
    {
        my_Player.clientSideDeploy();
    }
    public void EventReceiver_OncancelButtonPressed()
    {
        my_Player.clientSideCancel();
    }
    private void EventReceiver_OnVariableUpdate_deployable_troops_STATIC(SBMFR_Team _Team)
    {
        if (_Team != my_Player.my_Team)
            return;
        my_Player.deploy_value.max_value = _Team.deployable_troops.value;
    }
    private void EventReceiver_OnVariableUpdate_deploy_target_STATIC(SBMFR_HumanPlayer _HumanPlayer)
    {
        if (_HumanPlayer != my_Player)
            return;
        // The root state is true exactly while a target is set.
        PRIVATE_root_state.value = my_Player.deploy_target != null;
        // A new target starts the amount at the full count, e.g. 5 deployable troops sets the
        // value to 5.
        if(my_Player.deploy_target != null)
            my_Player.deploy_value.value = my_Player.my_Team.deployable_troops.value;
    }
}
