/*
 * Shows the translated "Turn" label with the current turn number, writing it once when ready and
 * rewriting it on each turn_number update.
 */
using Godot;

public partial class SBMFR_MainGameUI_TurnNumberText : Node
{
	[Export] private Label turn_number_Text;

    public override void _EnterTree()
    {
        
    }

    public override void _ExitTree()
    {

    }

    public override void _Ready()
	{
		// Filled in once here so the label shows the current turn before any update arrives.
		updateTurnNumberText();

		SBMFR_MainGameVariables.instance.turn_number.OnUpdate += EventReceiver_OnVariableUpdate_turn_number;
	}

    private void updateTurnNumberText()
    {
        turn_number_Text.Text = PrototypingAssets.GET_translation("Turn")+": "+SBMFR_MainGameVariables.instance.turn_number.value.ToString();
    }

    private void EventReceiver_OnVariableUpdate_turn_number(ObservableInt _turn_number)
    {
        updateTurnNumberText();
    }
}
