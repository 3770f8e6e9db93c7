/*
 * Shows a team's final placement when the game ends. While in the tree it listens for the
 * game-over flag turning true. It then reveals its root, writes an ordinal label from the team's
 * zero-based placement and shifts the element right by that placement.
 */
using Godot;

public partial class SBMFR_Team_GameOverUI : Node
{
    [Export] private ObservableBool PRIVATE_root_state;
    [Export] private SBMFR_Team my_Team;
    [Export] private Label placement_Text;
    [Export] private Node element_root;

    public override void _EnterTree()
    {
        SBMFR_MainGameVariables.instance.game_over_flag.OnUpdate_true += EventReceiver_OnendGame;
    }
    public override void _ExitTree()
    {
        SBMFR_MainGameVariables.instance.game_over_flag.OnUpdate_true -= EventReceiver_OnendGame;
    }

    public override void _Ready()
    {
        // Syncing to the current flag covers a panel created after the game already ended, when
        // OnUpdate_true will not fire again: it then shows its placement at once.
        PRIVATE_root_state.value = (bool)SBMFR_MainGameVariables.instance.game_over_flag;
        if (PRIVATE_root_state.value) { EventReceiver_OnendGame(SBMFR_MainGameVariables.instance.game_over_flag); }
    }

    private void EventReceiver_OnendGame(ObservableBool _game_over_flag)
    {
        GlobalFunctions.print("Game over detected... updating ui", this);

        PRIVATE_root_state.value = true;

        // Placement is zero-based: 0 gives "1st" and 2 gives "3rd", while anything from 3 up adds
        // one and appends "th", so 3 gives "4th".
        switch (my_Team.game_over_placement)
        {
            case 0:
                placement_Text.Text = "1st";
                break;
            case 1:
                placement_Text.Text = "2nd";
                break;
            case 2:
                placement_Text.Text = "3rd";
                break;
            default:
                placement_Text.Text = string.Format("{0}th", my_Team.game_over_placement + 1);
                break;
        }

        ((Control)element_root).Position = new Vector2(25, 0) + new Vector2(50 * my_Team.game_over_placement, 0);
    }
}
