/*
 * Shows a kick notice. While the node is in the tree, it listens for kick messages from the
 * multiplayer bridge, writes the received reason into the label, and sets the observable root
 * state to true. The close button handler sets that state back to false.
 */
using Godot;

public partial class SBMFR_KickedUI : Node
{
    [Export] private ObservableBool PRIVATE_root_state;
    [Export] private Label reason_Label;
    public override void _EnterTree()
    {
        MultiplayerBridge_Godot.OnreceiveKickMessage += EventReceiver_OnreceiveKickMessage;
    }
    public override void _ExitTree()
    {
        MultiplayerBridge_Godot.OnreceiveKickMessage -= EventReceiver_OnreceiveKickMessage;
    }
    private void EventReceiver_OnreceiveKickMessage(string _reason)
    {
        reason_Label.Text = _reason;
        enableUI();
    }
    public void enableUI()
    {
        PRIVATE_root_state.value = true;
    }
    public void disableUI()
    {
        PRIVATE_root_state.value = false;
    }
    public void EventReceiver_OncloseButtonPressed()
    {
        disableUI();
    }
}
