/*
 * Trims troops on this team's tiles at the end of the team's own turn, once capitals-mode setup is
 * complete. Each tile loses at most the team's fixed attrition amount and never drops below the
 * team's attrition threshold.
 */
using Godot;
using System;

public partial class SBMFR_Team_AttritionManager : Node {
	[Export] private SBMFR_Team my_Team;

	public override void _EnterTree() {
		// The end-turn event is static and shared by every team, so the handler filters on
		// my_Team.
		SBMFR_Team.OnendTurn += EventReceiver_OnendTurn;
	}
	public override void _ExitTree() {
		SBMFR_Team.OnendTurn -= EventReceiver_OnendTurn;
	}

	private void EventReceiver_OnendTurn(SBMFR_Team _Team){
		if (_Team != my_Team) return;
		if (SBMFR_MainGameVariables.instance.capitals_mode_setup_complete == false) return;

		applyFixedAttrition();
	}

	private void applyFixedAttrition() {
		foreach (var tile in my_Team.my_Tiles) {
			if (tile.n_troops > my_Team.fixed_attrition_threshold) {
				int sustenance_troops = tile.n_troops - my_Team.fixed_attrition_threshold;
				// Only troops above the threshold are exposed. With threshold 10 and attrition 3,
				// a 12-troop tile loses 2 and ends at 10, while a 20-troop tile loses 3 and ends
				// at 17.
				int actual_attrited_troops = Math.Min(my_Team.fixed_attrition, sustenance_troops);
				
				tile.n_troops.value -= actual_attrited_troops;
				tile.n_troops.value = Math.Max(tile.n_troops.value, 0);
			}
		}
	}
}
