/*
 * Shows a team's name on its lobby labels: the name of the human player on that team if there is
 * one, otherwise a default name indexed by the team ID. Labels refresh when the node is ready, and
 * again when the team ID, any player's team or name, or the player list changes. Handlers are
 * added on entering the tree and removed on exit.
 */
using Godot;
using System;
using System.Collections.Generic;

public partial class SBMFR_Team_LobbyUI_TeamNameText : Node
{
    [Export] bool debugging;
    [Export] SBMFR_Team my_Team;
    [Export] Godot.Collections.Array<Label> my_Texts = new Godot.Collections.Array<Label>();
    private List<string> default_names { get { return SBMFR_Team.default_names; } }
    private string team_name
    {
        get
        {
            var player = SBMFR_HumanPlayer.GET_HumanPlayer(my_Team);
            if (player == null)
            {
                // An ID at or past the end of the default list, such as ID 4 with four names, gets
                // the error text instead of an out-of-range exception.
                if(my_Team.team_ID.value >= default_names.Count)
                {
                    return "UI ERROR?!?!";
                }
                return default_names[my_Team.team_ID.value];
            }
            return player.player_name.value;
        }

    }

    void updateTexts()
    {
        foreach (var item in my_Texts)
        {
            // A null label is skipped, so labels after it still get the name.
            if(item == null) { continue; }
            // The name is looked up again for each label.
            item.Text = team_name;
        }
    }


    public override void _EnterTree ()
    {
        // A spawned team gets its ID after it enters the tree, so the row follows the ID too.
        my_Team.team_ID.OnUpdate += EventReceiver_OnVariableUpdate_team_ID;
        SBMFR_HumanPlayer.OnVariableUpdate_my_Team_ID_STATIC += EventReceiver_OnVariableUpdate_my_Team_ID_STATIC;
        // A name change uses the team-change handler, since both only refresh every label.
        SBMFR_HumanPlayer.OnVariableUpdate_player_name_STATIC += EventReceiver_OnVariableUpdate_my_Team_ID_STATIC;
        SBMFR_HumanPlayer.all_instances.OnUpdate += EventReceiver_OnUpdate_HumanPlayerList;
    }
    public override void _ExitTree ()
    {
        my_Team.team_ID.OnUpdate -= EventReceiver_OnVariableUpdate_team_ID;
        SBMFR_HumanPlayer.OnVariableUpdate_my_Team_ID_STATIC -= EventReceiver_OnVariableUpdate_my_Team_ID_STATIC;
        SBMFR_HumanPlayer.OnVariableUpdate_player_name_STATIC -= EventReceiver_OnVariableUpdate_my_Team_ID_STATIC;
        SBMFR_HumanPlayer.all_instances.OnUpdate -= EventReceiver_OnUpdate_HumanPlayerList;
    }

    public override void _Ready ()
    {
        updateTexts();
    }

    void EventReceiver_OnUpdate_HumanPlayerList()
    {
        updateTexts();
    }

    void EventReceiver_OnVariableUpdate_my_Team_ID_STATIC(SBMFR_HumanPlayer _HumanPlayer)
    {
        updateTexts();
    }
    void EventReceiver_OnVariableUpdate_team_ID(ObservableInt _team_ID)
    {
        updateTexts();
    }
}
