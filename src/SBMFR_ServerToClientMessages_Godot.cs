/*
 * Relays team game events between peers. While the node is in the tree it listens to SBMFR_Team's
 * static bridge events and sends each one to other peers by Godot RPC. On each receiving peer, the
 * matching RPC method hands the data back to SBMFR_Team's invoke...FromMultiplayerBridge methods.
 * Six event kinds travel as strings from exportToString, and turn start and end travel as the
 * team's integer ID. Nothing is sent while MultiplayerBridge_Godot.is_enabled is false.
 */
using Godot;

public partial class SBMFR_ServerToClientMessages_Godot : Node
{
    /// <summary>
    /// The events are static, so these subscriptions outlive the node unless _ExitTree removes
    /// them; without that, a freed node would keep receiving and sending events.
    /// </summary>
    public override void _EnterTree()
    {
        SBMFR_Team.Ondeploy_MultiplayerBridge += EventReceiver_OndeployMultiplayerBridge;
        SBMFR_Team.Onattack_MultiplayerBridge += EventReceiver_OnattackMultiplayerBridge;
        SBMFR_Team.Oncapture_MultiplayerBridge += EventReceiver_OncaptureMultiplayerBridge;
        SBMFR_Team.Onfortify_MultiplayerBridge += EventReceiver_OnfortifyMultiplayerBridge;
        SBMFR_Team.OnplaceCapital_MultiplayerBridge += EventReceiver_OnplaceCapitalMultiplayerBridge;
        SBMFR_Team.OnuseItem_MultiplayerBridge += EventReceiver_OnuseItem_MultiplayerBridge;
        SBMFR_Team.OnstartTurn_MultiplayerBridge += EventReceiver_OnstartTurn_MultiplayerBridge;
        SBMFR_Team.OnendTurn_MultiplayerBridge += EventReceiver_OnendTurn_MultiplayerBridge;
    }

    /// <summary>
    /// Removes exactly the handlers added in _EnterTree, so leaving and re-entering the tree never
    /// stacks duplicate subscriptions.
    /// </summary>
    public override void _ExitTree()
    {
        SBMFR_Team.Ondeploy_MultiplayerBridge -= EventReceiver_OndeployMultiplayerBridge;
        SBMFR_Team.Onattack_MultiplayerBridge -= EventReceiver_OnattackMultiplayerBridge;
        SBMFR_Team.Oncapture_MultiplayerBridge -= EventReceiver_OncaptureMultiplayerBridge;
        SBMFR_Team.Onfortify_MultiplayerBridge -= EventReceiver_OnfortifyMultiplayerBridge;
        SBMFR_Team.OnplaceCapital_MultiplayerBridge -= EventReceiver_OnplaceCapitalMultiplayerBridge;
        SBMFR_Team.OnuseItem_MultiplayerBridge -= EventReceiver_OnuseItem_MultiplayerBridge;
        SBMFR_Team.OnstartTurn_MultiplayerBridge -= EventReceiver_OnstartTurn_MultiplayerBridge;
        SBMFR_Team.OnendTurn_MultiplayerBridge -= EventReceiver_OnendTurn_MultiplayerBridge;
    }

    private void EventReceiver_OndeployMultiplayerBridge(SBMFR_Team.EventInfo_Ondeploy _EventInfo)
    {
        // Returns early so nothing is sent unless the multiplayer bridge has been enabled.
        if (!MultiplayerBridge_Godot.is_enabled.value)
            return;

        // Rpc finds its target by method name, so this string must match the receiving method
        // exactly; only the serialized string crosses the network.
        Rpc("RPC_Ondeploy", _EventInfo.exportToString());
    }
    /// <summary>
    /// Authority mode makes peers accept this call only from the multiplayer authority, and
    /// CallLocal = false stops the sender from raising the same event a second time on itself.
    /// </summary>
    [Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = false)]
    private void RPC_Ondeploy(string _event_string)
    {
        // Runs on the receiving peer and passes the received string to SBMFR_Team, which raises
        // the event there.
        SBMFR_Team.invokeOndeployFromMultiplayerBridge(_event_string);
    }
    private void EventReceiver_OnattackMultiplayerBridge(SBMFR_Team.EventInfo_Onattack _EventInfo)
    {
        if (!MultiplayerBridge_Godot.is_enabled.value)
            return;

        Rpc("RPC_Onattack", _EventInfo.exportToString());
    }
    [Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = false)]
    private void RPC_Onattack(string _event_string)
    {
        SBMFR_Team.invokeOnattackFromMultiplayerBridge(_event_string);
    }
    private void EventReceiver_OncaptureMultiplayerBridge(SBMFR_Team.EventInfo_Oncapture _EventInfo)
    {
        if (!MultiplayerBridge_Godot.is_enabled.value)
            return;

        Rpc("RPC_Oncapture", _EventInfo.exportToString());
    }
    [Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = false)]
    private void RPC_Oncapture(string _event_string)
    {
        SBMFR_Team.invokeOncaptureFromMultiplayerBridge(_event_string);
    }
    private void EventReceiver_OnfortifyMultiplayerBridge(SBMFR_Team.EventInfo_Onfortify _EventInfo)
    {
        if (!MultiplayerBridge_Godot.is_enabled.value)
            return;

        Rpc("RPC_Onfortify", _EventInfo.exportToString());
    }
    [Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = false)]
    private void RPC_Onfortify(string _event_string)
    {
        SBMFR_Team.invokeOnfortifyFromMultiplayerBridge(_event_string);
    }
    private void EventReceiver_OnplaceCapitalMultiplayerBridge(SBMFR_Team.EventInfo_OnplaceCapital _EventInfo)
    {
        if (!MultiplayerBridge_Godot.is_enabled.value)
            return;

        Rpc("RPC_OnplaceCapital", _EventInfo.exportToString());
    }
    [Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = false)]
    private void RPC_OnplaceCapital(string _event_string)
    {
        SBMFR_Team.invokeOnplaceCapitalFromMultiplayerBridge(_event_string);
    }
    private void EventReceiver_OnuseItem_MultiplayerBridge(SBMFR_Team.EventInfo_OnuseItem _EventInfo)
    {
        if (!MultiplayerBridge_Godot.is_enabled.value)
            return;

        Rpc("RPC_OnuseItem", _EventInfo.exportToString());
    }
    [Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = false)]
    private void RPC_OnuseItem(string _event_string)
    {
        SBMFR_Team.invokeOnuseItemFromMultiplayerBridge(_event_string);
    }
    private void EventReceiver_OnstartTurn_MultiplayerBridge(SBMFR_Team _Team)
    {
        if (!MultiplayerBridge_Godot.is_enabled.value)
            return;

        // Turn events send only the team's integer ID rather than a serialized event object.
        Rpc("RPC_OnstartTurn", _Team.team_ID.value);
    }
    [Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = false)]
    private void RPC_OnstartTurn(int _team_ID)
    {
        SBMFR_Team.invokeOnstartTurnFromMultiplayerBridge(_team_ID);
    }
    private void EventReceiver_OnendTurn_MultiplayerBridge(SBMFR_Team _Team)
    {
        if (!MultiplayerBridge_Godot.is_enabled.value)
            return;

        // This name must stay in step with PhotonRPC_OnendTurn below, which does not share the
        // RPC_ prefix of the other receivers.
        Rpc("PhotonRPC_OnendTurn", _Team.team_ID.value);
    }
    [Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = false)]
    private void PhotonRPC_OnendTurn(int _Team_ID)
    {
        SBMFR_Team.invokeOnendTurnFromMultiplayerBridge(_Team_ID);
    }
}
