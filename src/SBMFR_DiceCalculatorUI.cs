using Godot;
using System;
using System.Globalization;

/// <summary>
/// The dice calculator: the chance that an attack with one troop count beats a tile with another, from the
/// battle simulator's table.
/// </summary>
public partial class SBMFR_DiceCalculatorUI : Node
{
	public static SBMFR_DiceCalculatorUI instance { get; private set; }

	[Export] private bool debugging;
	[Export] private ObservableBool PRIVATE_root_state;
	[Export] private LineEdit n_attackers_LineEdit;
	[Export] private LineEdit n_defenders_LineEdit;
	[Export] private CheckBox has_capital_CheckBox;
	[Export] private Label win_chance_Text;

	public override void _EnterTree()
	{
		instance = this;
		n_attackers_LineEdit.TextSubmitted += (_) => updateUI();
		n_defenders_LineEdit.TextSubmitted += (_) => updateUI();
		has_capital_CheckBox.Pressed += updateUI;
	}

	public void enableUI() { PRIVATE_root_state.value = true; }
	public void disableUI() { PRIVATE_root_state.value = false; }

	public void EventReceiver_OncloseButtonPressed() { disableUI(); }

	/// <summary>
	/// Counts that are not whole numbers show no chance; counts are kept from 0 to 1000, the table's size.
	/// </summary>
	private void updateUI()
	{
		if (!int.TryParse(n_attackers_LineEdit.Text, out int n_attackers) || !int.TryParse(n_defenders_LineEdit.Text, out int n_defenders))
		{
			win_chance_Text.Text = "-";
			return;
		}
		n_attackers = Math.Clamp(n_attackers, 0, 1000);
		n_defenders = Math.Clamp(n_defenders, 0, 1000);
		float chance = SBMFR_BattleSimulator.GET_percentageChance(n_attackers, n_defenders, SBMFR_Team.attack_method_true_random, has_capital_CheckBox.ButtonPressed, false, false);
		if (debugging) { GlobalFunctions.print(n_attackers + " against " + n_defenders + ": " + chance + "%", this); }
		win_chance_Text.Text = chance.ToString("0.0", CultureInfo.InvariantCulture) + "%";
	}
}
