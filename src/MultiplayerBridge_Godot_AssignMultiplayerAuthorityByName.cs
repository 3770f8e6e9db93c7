using Godot;

public partial class MultiplayerBridge_Godot_AssignMultiplayerAuthorityByName : Node
{
    #region variables
    
    [Export] private bool debugging;
    [Export] private Node root;

    #endregion



    #region main

    public override void _EnterTree()
    {
        if (debugging) {GlobalFunctions.print("assigning authority now", this);}
        // The name must be a numeric peer id, for example "1234567" gives authority to peer
        // 1234567; any other name makes int.Parse throw.
        root.SetMultiplayerAuthority(int.Parse(root.Name));

        // cant get attribute stuff working so just manually destroy pawn on server when player leaves.
        MultiplayerBridge_Godot.OnplayerDisconnected += EventReceiver_OnplayerDisconnected;
    }

    public override void _ExitTree()
    {
        MultiplayerBridge_Godot.OnplayerDisconnected -= EventReceiver_OnplayerDisconnected;
    }

    // onPlayer disconnected is invoked before this.queue_free()
    private void EventReceiver_OnplayerDisconnected(long _peer_id)
    {
        // Only the host removes the avatar, and only the one owned by the peer that left; other
        // peers' avatars stay.
        if (GetMultiplayerAuthority() == _peer_id && PrototypingAssets.run_server_code.value)
        {
            GlobalFunctions.destroyNode(root);
        }
    }
    
    #endregion
}
