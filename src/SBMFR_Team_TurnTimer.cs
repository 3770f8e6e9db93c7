/*
 * Drives a team's turn countdown from the shared game clock, but only during this team's turn and
 * outside game over and replay. If the team's chess clock length is positive, a clock that carries
 * over between turns is run down, and the team is defeated when it reaches zero. Otherwise the
 * time left before the turn's deadline is measured, and a passed deadline ends the turn only where
 * server code runs. Both paths write the remaining seconds to the label and the remaining fraction
 * to each listed progress bar.
 */
using Godot;
using Godot.Collections;

public partial class SBMFR_Team_TurnTimer : Node
{
    [Export] private bool debugging = false; 

    [Export] private SBMFR_Team my_Team;
    [Export] private Label remaining_turn_length_Text;
    [Export] private Array<TextureProgressBar> remaining_turn_length_TextureProgressBars = new Array<TextureProgressBar>();

    public override void _EnterTree()
    {
        // Subscribed on entering the tree and removed on exit, so a node outside the tree gets no
        // clock updates.
        SBMFR_MainGameVariables.instance.current_time.OnUpdate += EventReceiver_OnVariableUpdate_current_time;
    }
    public override void _ExitTree()
    {
        SBMFR_MainGameVariables.instance.current_time.OnUpdate -= EventReceiver_OnVariableUpdate_current_time;
    }

    private void EventReceiver_OnVariableUpdate_current_time(ObservableFloat _current_time)
    {
        if (!my_Team.is_my_turn.value) { return; }

        if (SBMFR_MainGameVariables.instance.game_over_flag.value)
        {
            if (debugging) { GlobalFunctions.print("the game is over... so not doing the rest of this function...", this); }
            return;
        }
        if (SBMFR_ReplaySystem.instance.is_enabled.value)
        {
            if (debugging) { GlobalFunctions.print("replay system is enabled... so not doing the rest of this function...", this); }
            return;
        }

        if (my_Team.chess_clock_length_seconds.value > 0)
        {
            if (my_Team.remaining_chess_clock_seconds.value > 0)
            {
                // The subtraction runs only while time remains, so defeat fires once: on the
                // update that takes the clock from positive to zero or below.
                my_Team.remaining_chess_clock_seconds.value -= _current_time.delta_value;

                if (my_Team.remaining_chess_clock_seconds.value <= 0)
                {
                    my_Team.EventReceiver_Ondefeated("Chess Clock");
                }
            }

            remaining_turn_length_Text.Text = my_Team.remaining_chess_clock_seconds.value.ToString();
            float current_progress = my_Team.remaining_chess_clock_seconds.value / my_Team.chess_clock_length_seconds.value;
            foreach (TextureProgressBar remaining_turn_length_TextureProgressBar in remaining_turn_length_TextureProgressBars)
            {
                remaining_turn_length_TextureProgressBar.Value = current_progress;
            }
        }
        else
        {
            // Example: a deadline of 40 with the clock at 32.3 leaves 7.7 seconds, shown as 8 by
            // the ceiling, with a bar value of 7.7 divided by the turn length.
            float remaining_turn_seconds = (float)my_Team.end_turn_timestamp - _current_time.value;
            if (remaining_turn_seconds <= 0)
            {
                if (PrototypingAssets.run_server_code.value) { my_Team.endTurn(); }
                return;
            }

            remaining_turn_length_Text.Text = Mathf.Ceil(remaining_turn_seconds).ToString();
            float current_progress = remaining_turn_seconds / (float)my_Team.turn_length;
            foreach (TextureProgressBar remaining_turn_length_TextureProgressBar in remaining_turn_length_TextureProgressBars)
            {
                remaining_turn_length_TextureProgressBar.Value = current_progress;
            }
        }
    }

}
