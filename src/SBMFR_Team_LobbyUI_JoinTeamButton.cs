using Godot;
using System;

public partial class SBMFR_Team_LobbyUI_JoinTeamButton : Node
{
    public static event Action<SBMFR_Team> OnJoinTeamButtonPressed; // used by GAME to signal when ANY team wishes to change 

    [Export] bool debugging;
    [Export] SBMFR_Team my_Team; // we need to know what team button this is
    [Export] Button my_Button;

    public override void _EnterTree ()
    {
        // A spawned team gets its ID after it enters the tree, so the row follows the ID too.
        my_Team.team_ID.OnUpdate += EventReceiver_OnVariableUpdate_team_ID;
        SBMFR_HumanPlayer.OnVariableUpdate_my_Team_ID_STATIC += EventReceiver_OnVariableUpdate_my_Team_ID;
        SBMFR_HumanPlayer.all_instances.OnUpdate += EventReceiver_OnHumanPlayerListUpdate;
        
        my_Button.Pressed += EventReceiver_OnButtonPressed;
    }
    public override void _ExitTree ()
    {
        my_Team.team_ID.OnUpdate -= EventReceiver_OnVariableUpdate_team_ID;
        SBMFR_HumanPlayer.OnVariableUpdate_my_Team_ID_STATIC -= EventReceiver_OnVariableUpdate_my_Team_ID;
        SBMFR_HumanPlayer.all_instances.OnUpdate -= EventReceiver_OnHumanPlayerListUpdate;
        my_Button.Pressed -= EventReceiver_OnButtonPressed;
    }
    public override void _Ready()
    {
        // The event handlers only fire on later changes, so the starting state is set here.
        updateButtonState();
    }

    void updateButtonState()
    {
        SBMFR_HumanPlayer player = SBMFR_HumanPlayer.GET_HumanPlayer(my_Team);
        // The button is disabled while any human player holds this team, so a held team cannot be
        // picked.
        my_Button.Disabled = player != null;
    }
    void EventReceiver_OnButtonPressed()
    {
        OnJoinTeamButtonPressed?.Invoke(my_Team);
    }
    void EventReceiver_OnHumanPlayerListUpdate()
    {
        updateButtonState();
    }
    void EventReceiver_OnVariableUpdate_my_Team_ID(SBMFR_HumanPlayer _Player)
    {
        updateButtonState();
    }
    void EventReceiver_OnVariableUpdate_team_ID(ObservableInt _team_ID)
    {
        updateButtonState();
    }
}
