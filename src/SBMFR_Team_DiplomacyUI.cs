/*
 * Per-team diplomacy panel that lets the local player ally with, or break from, the team it shows.
 * While in the tree it is listed in a static collection and subscribed to team alliance updates,
 * recomputing button enablement on each update and whenever it opens. Pressing a button doesn't
 * change alliances here; it raises a static event carrying the shown team for other code to
 * handle.
 */
using Godot;
using System;
using System.Collections.Generic;

public partial class SBMFR_Team_DiplomacyUI : Node
{
    [Export] private ObservableBool PRIVATE_root_state;
    [Export] private SBMFR_Team my_Team;
    [Export] private Button PRIVATE_make_alliance_Button;
    [Export] private Button PRIVATE_break_alliance_Button;

    // STATICS
    public static List<SBMFR_Team_DiplomacyUI> all_instances = new();
    public static event Action<SBMFR_Team> OnmakeAllianceButtonPressed_STATIC;
    public static event Action<SBMFR_Team> OnbreakAllianceButtonPressed_STATIC;
    

    public override void _EnterTree()
    {
        all_instances.Add(this);
        SBMFR_Team.OnVariableUpdate_alliance_string_STATIC += EventReceiver_OnVariableUpdate_alliance_string_STATIC;
    }
    public override void _ExitTree()
    {
        all_instances.Remove(this);
        SBMFR_Team.OnVariableUpdate_alliance_string_STATIC -= EventReceiver_OnVariableUpdate_alliance_string_STATIC;
    }
    private void EventReceiver_OnVariableUpdate_alliance_string_STATIC(SBMFR_Team _Team)
    {
        recalculateButtonStates();
    }
    private void recalculateButtonStates()
    {
        // When in-game allying is turned off, both buttons are locked whatever the alliance state.
        if (!SBMFR_MainGameVariables.instance.enable_in_game_allying.value)
        {
            PRIVATE_make_alliance_Button.Disabled = true;
            PRIVATE_break_alliance_Button.Disabled = true;
            return;
        }

        // With no local team, or when this panel shows the local team itself, there is no other
        // side to ally with, so both buttons stay disabled.
        if (SBMFR_Team.local_Team == null || my_Team.is_local_Team.value)
        {
            PRIVATE_make_alliance_Button.Disabled = true;
            PRIVATE_break_alliance_Button.Disabled = true;
            return;
        }

        // Exactly one button is enabled: make while not yet allied, break once allied.
        PRIVATE_make_alliance_Button.Disabled = SBMFR_Team.local_Team.allies.Contains(my_Team);
        PRIVATE_break_alliance_Button.Disabled = !SBMFR_Team.local_Team.allies.Contains(my_Team);
    }

    public void enableUI()
    {
        PRIVATE_root_state.value = true;

        // Otherwise the buttons refresh only on alliance updates, so opening the panel also picks
        // up changes to the allying setting or the local team.
        recalculateButtonStates();
    }
    public void disableUI()
    {
        PRIVATE_root_state.value = false;
    }

    public void EventReceiver_OncloseButtonPressed()
    {
        disableUI();
    }
    public void EventReceiver_OnmakeAllianceButtonPressed()
    {
        OnmakeAllianceButtonPressed_STATIC?.Invoke(my_Team);
    }
    public void EventReceiver_OnbreakAllianceButtonPressed()
    {
        OnbreakAllianceButtonPressed_STATIC?.Invoke(my_Team);
    }
}
