/*
 * Moves this team's lobby widgets down by a row height taken from the team ID, and keeps a local
 * copy of the lobby menu's root state. Handlers added on entering the tree are removed on exit.
 */
using Godot;
using System;


/// <summary>
/// soley to offset all team ui from their default position into something sorted
/// </summary>
public partial class SBMFR_Team_LobbyUI : Node
{
    SBMFR_Team my_Team
    {
        get { return SBMFR_Team.GET_Team((int)PRIVATE_team_ID); }
    }
    [Export] Button join_Team_Button;
    [Export] Godot.Collections.Array<CanvasItem> ui_elements = new Godot.Collections.Array<CanvasItem>();
    [Export] ObservableInt PRIVATE_team_ID;
    [Export] ObservableBool PRIVATE_root_state;

    public override void _EnterTree ()
    {
        PRIVATE_team_ID.OnUpdate += EventReceiver_OnVariableUpdate_team_ID;
        // The current value is copied before subscribing, so the local state is right even if the
        // menu's state never changes again.
        PRIVATE_root_state.value = SBMFR_LobbyMenu.instance.root_state.value;
        SBMFR_LobbyMenu.instance.root_state.OnUpdate += LobbyMenuEventReceiver_OnVariableUpdate_root_state;
    }
    public override void _ExitTree ()
    {
        PRIVATE_team_ID.OnUpdate -= EventReceiver_OnVariableUpdate_team_ID;
        SBMFR_LobbyMenu.instance.root_state.OnUpdate -= LobbyMenuEventReceiver_OnVariableUpdate_root_state;
    }

    void EventReceiver_OnVariableUpdate_team_ID(ObservableInt _team_ID)
    {
        foreach (Godot.CanvasItem item in ui_elements)
        {
            Node2D item_Node2D = (Node2D)(item);
            // Each ID update adds to the current position, so ID 2 moves every item down 80
            // pixels. Every entry must be a Node2D, or the cast throws.
            item_Node2D.Position += new Vector2(0, _team_ID.value * 40);
        }
    }
    void LobbyMenuEventReceiver_OnVariableUpdate_root_state(ObservableBool _root_state)
    {
        PRIVATE_root_state.value = _root_state.value;
    }
}
