/*
 * Runs a setup phase in which teams take turns placing their starting capitals. doSetup adds each
 * team's start-of-game capital count to what it owes. It then either signals completion to the
 * turn manager at once or starts the turn of the first team that still owes placements and has
 * candidates. After each turn ends, EventReceiver_OnendTurn moves team_index round-robin to the
 * next such team until none remain, then sets capitals_mode_setup_complete and notifies the turn
 * manager. Turn ends are ignored once setup is complete or while replay is enabled.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class SBMFR_CapitalsMode : Node
{
    public static SBMFR_CapitalsMode instance;
    [Export] private ObservableInt team_index;
    /// <summary>
    /// Recomputed from all_instances on each read, so it reflects placements made during the last
    /// turn and keeps all_instances order.
    /// </summary>
    private List<SBMFR_Team> remaining_Teams
    {get {
        return SBMFR_Team.all_instances.Where( x => x.required_capital_placements > 0 && x.capital_candidates.Count > 0).ToList();
    }}
    public override void _EnterTree()
    {
        instance = this;
    }
    public void doSetup()
    {
        foreach (SBMFR_Team each_Team in SBMFR_Team.all_instances)
        {
            // Adds rather than assigns, so placements still owed from earlier are kept.
            each_Team.required_capital_placements.value += (int)each_Team.start_of_game_n_capitals;
        }

        if (remaining_Teams.Count <= 0)
        {
            SBMFR_MainGameVariables.instance.capitals_mode_setup_complete.value = true;
            SBMFR_TurnManager.instance.EventReceiver_OncapitalsModeSetupComplete();
        }
        else
        {
            // start turn
            team_index.value = SBMFR_Team.all_instances.IndexOf(remaining_Teams[0]);
            SBMFR_Team.all_instances[(int)team_index].startTurn();
        }
    }
    public void EventReceiver_OnendTurn(SBMFR_Team _Team)
    {
        if (SBMFR_MainGameVariables.instance.capitals_mode_setup_complete == true)
        { return; }
        if (SBMFR_ReplaySystem.instance.is_enabled.value == true)
        { return; }
        if (remaining_Teams.Count <= 0)
        {
            SBMFR_MainGameVariables.instance.capitals_mode_setup_complete.value = true;
            SBMFR_TurnManager.instance.EventReceiver_OncapitalsModeSetupComplete();
        }
        else
        {
            // start turn
            do
            {
                // Steps through all_instances in order, wrapping to 0 after the last team, and
                // skips teams that owe no placements or have no candidate left to place on.
                team_index.value += 1;
                if ((int)team_index >= SBMFR_Team.all_instances.Count)
                { team_index.value = 0; }
            } while (!remaining_Teams.Contains(SBMFR_Team.all_instances[(int)team_index]));
            SBMFR_Team.all_instances[(int)team_index].startTurn();
        }
    }
}
