/*
 * Runs the level editor's bonus mode, which is active while the observable enable flag is true. In
 * that state, each frame Space toggles the hovered tile in the selected bonus, Shift+Space creates
 * a handle, and releasing Shift turns the handle positions into a border on the selected bonus.
 * Turning the mode on selects the first bonus and broadcasts a mode switch. Any later mode switch
 * or editor disable turns it off and clears the selection.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class SBMFR_LevelEditor_BonusMode : Node
{
    // utilities
    public static SBMFR_LevelEditor_BonusMode instance;
    [Export] private ObservableBool PRIVATE_enable_behaviour;
    private bool just_enabled_behaviour = false;
    [Export] private SBMFR_Bonus PRIVATE_selected_bonus;
    /// <summary>
    /// The setter hides the previous bonus's editor UI before showing the new one, so selecting
    /// through this property leaves one bonus showing it. Assigning null hides the old UI and
    /// clears the selection. The event fires on every assignment, even when the value is unchanged.
    /// </summary>
    public SBMFR_Bonus selected_bonus
    {
        get { return PRIVATE_selected_bonus; }
        set
        {
            if (PRIVATE_selected_bonus != null) PRIVATE_selected_bonus.show_level_editor_ui.value = false;
            PRIVATE_selected_bonus = value;
            if (value != null) value.show_level_editor_ui.value = true;
            OnVariableUpdate_selected_bonus?.Invoke(value);
        }
    }
    // events
    public static event Action<SBMFR_Bonus> OnVariableUpdate_selected_bonus;
    // work for the parent
    private void handleSpaceClick()
    {
        // When several tiles report hovering, only the first one in the list is used. When none
        // do, the press does nothing.
        List<SBMFR_Tile> potential_tiles_to_add = SBMFR_Tile.all_instances_as_SBMFR.Where(x => x.is_hovering == true).ToList();
        if (potential_tiles_to_add.Count <= 0) return;
        int tile_ID = potential_tiles_to_add[0].ID;
        // Toggles the tile: an ID already in the bonus is removed and a missing one is added, so
        // pressing Space twice over the same tile restores the list.
        if (selected_bonus.my_Tile_IDs.Contains(tile_ID))
        {
            selected_bonus.my_Tile_IDs.Remove(tile_ID);
            return;
        }
        // if this part is executed, we want to add something new
        selected_bonus.my_Tile_IDs.Add(tile_ID);
    }
    private void handleShiftSpaceClick()
    {
        // create
        SBMFR_LevelEditor_HandlesManager.instance.createHandleAtMousePosition();
    }
    // ----------
    public override void _EnterTree()
    {
        instance = this;
        PRIVATE_enable_behaviour.OnUpdate_true += EventReceiver_OnVariableUpdate_enable_behaviour_true;
        // The flag is set before broadcasting, so this class's own OnswitchModes handler ignores
        // the switch it just caused while other listeners still receive it.
        PRIVATE_enable_behaviour.OnUpdate_true += delegate { just_enabled_behaviour = true; SBMFR_LevelEditor.instance.invokeEvent_OnswitchModes(); };
        PRIVATE_enable_behaviour.OnUpdate_false += delegate { selected_bonus = null; };
        SBMFR_LevelEditor.Ondisable += EventReceiver_Ondisable;
        SBMFR_LevelEditor.OnswitchModes += EventReceiver_OnswitchModes;
        SBMFR_Bonus.OnselfDestructFromLevelEditorUI += BonusEventReceiver_OnselfDestruct;
        PrototypingAssets.Onframe += EventReceiver_Onframe;
    }
    public override void _ExitTree()
    {
        SBMFR_LevelEditor.Ondisable -= EventReceiver_Ondisable;
        SBMFR_LevelEditor.OnswitchModes -= EventReceiver_OnswitchModes;
        SBMFR_Bonus.OnselfDestructFromLevelEditorUI -= BonusEventReceiver_OnselfDestruct;
        PrototypingAssets.Onframe -= EventReceiver_Onframe;
    }
    private void EventReceiver_OnswitchModes()
    {
        // The flag is consumed by one mode switch. Every later switch turns the mode off.
        if (just_enabled_behaviour)
        {
            just_enabled_behaviour = false;
            return;
        }
        PRIVATE_enable_behaviour.value = false;
    }
    private void EventReceiver_Ondisable()
    {
        PRIVATE_enable_behaviour.value = false;
    }
    private void EventReceiver_OnVariableUpdate_enable_behaviour_true(ObservableBool _enable_behaviour)
    {
        // When no bonuses exist, the selection stays null, because the false update cleared it.
        if (SBMFR_Bonus.all_instances.Count > 0) selected_bonus = SBMFR_Bonus.all_instances[0];
    }
    private void BonusEventReceiver_OnselfDestruct(SBMFR_Bonus _Bonus)
    {
        // Only the selected bonus's removal matters. Clearing it lets the frame handler stop using
        // a destroyed bonus.
        if (_Bonus != selected_bonus) return;
        selected_bonus = null;
    }
    public void EventReceiver_OncreateBonusButtonPressed()
    {
        selected_bonus = SBMFR_Map.instance.createBonus();
    }
    public void EventReceiver_OnselectPreviousBonusButtonPressed()
    {
        if (SBMFR_Bonus.all_instances.Count <= 0) return;
        int switch_to_index = 0;
        if (selected_bonus != null)
        {
            // Wraps around: with 3 bonuses, previous from index 0 gives -1, which becomes 2. A
            // selection missing from the list gives IndexOf -1, then -2, which becomes the last
            // index.
            switch_to_index = SBMFR_Bonus.all_instances.IndexOf(selected_bonus) - 1;
            if (switch_to_index < 0) switch_to_index = SBMFR_Bonus.all_instances.Count - 1;
        }
        selected_bonus = SBMFR_Bonus.all_instances[switch_to_index];
    }
    public void EventReceiver_OnselectNextBonusButtonPressed()
    {
        if (SBMFR_Bonus.all_instances.Count <= 0) return;
        int switch_to_index = 0;
        if (selected_bonus != null)
        {
            // Next from index 2 of 3 gives 3, which wraps to 0. A selection missing from the list
            // gives -1 + 1 = 0.
            switch_to_index = SBMFR_Bonus.all_instances.IndexOf(selected_bonus) + 1;
            if (switch_to_index >= SBMFR_Bonus.all_instances.Count) switch_to_index = 0;
        }
        selected_bonus = SBMFR_Bonus.all_instances[switch_to_index];
    }
    private void EventReceiver_Onframe(PrototypingAssets.EventInfo_Onframe _EventInfo)
    {
        if (PRIVATE_enable_behaviour == false) return;
        if (selected_bonus == null) return;
        // check input
        if (SBMFR.instance.space_KeyCode.just_pressed)
        {
            // handle accordingly
            if (SBMFR.instance.left_shift_KeyCode.pressed) handleShiftSpaceClick();
            else handleSpaceClick();
        }
        // This check is independent of Space, so any Shift release while the mode is on and a
        // bonus is selected adds the current handle positions as a border and then destroys the
        // handles.
        if (SBMFR.instance.left_shift_KeyCode.just_released)
        {
            // add border
            selected_bonus.addBorder(SBMFR_LevelEditor_Handle.handle_positions);
            // destroy handles
            SBMFR_LevelEditor_HandlesManager.instance.destroyHandles();
        }
    }
}
