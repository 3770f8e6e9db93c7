/*
 * Shows or hides one bonus's UI by copying the global show_bonuses flag into a local observable
 * bool, and tints its background from the bonus's red, green and blue values. Subscriptions are
 * made in _EnterTree, then _Ready copies the current flag and places the elements in a grid slot
 * chosen by the bonus's index among all bonuses.
 */
using Godot;
using System;

public partial class SBMFR_Bonus_ShowBonusesUI : Node
{
    [Export] ObservableBool PRIVATE_root_state;
    [Export] SBMFR_Bonus my_Bonus;
    [Export] Godot.Collections.Array<CanvasItem> ui_elements = new Godot.Collections.Array<CanvasItem>{};
    [Export] ColorRect background_Image;

    [Export] public Vector2 element_start_position = new Vector2(0, 200);

    #region EVENTS
	public override void _EnterTree()
	{
		SBMFR_MainGameVariables.instance.show_bonuses.OnUpdate += EventReceiver_OnVariableUpdate_show_bonuses;
        my_Bonus.show_bonuses_color_r.OnUpdate += (ObservableInt _) => updateBackGroundColor();
        my_Bonus.show_bonuses_color_g.OnUpdate += (ObservableInt _) => updateBackGroundColor();
        my_Bonus.show_bonuses_color_b.OnUpdate += (ObservableInt _) => updateBackGroundColor();
	}
	public override void _ExitTree()
	{
        SBMFR_MainGameVariables.instance.show_bonuses.OnUpdate -= EventReceiver_OnVariableUpdate_show_bonuses;
    }
    #endregion

    public override void _Ready()
    {
        // Update this node's Variable values
        PRIVATE_root_state.value = SBMFR_MainGameVariables.instance.show_bonuses.value;
        updateElementPositions();
    }

    private void updateBackGroundColor()
    {
        // Each channel is an int scaled into Godot's 0–1 range by dividing by 255, and alpha stays
        // fully opaque.
        background_Image.Color = new Color((int)my_Bonus.show_bonuses_color_r/255.0f, (int)my_Bonus.show_bonuses_color_g/255.0f, (int)my_Bonus.show_bonuses_color_b/255.0f, 1.0f);
    }

    private void updateElementPositions()
    {
        foreach (CanvasItem node in ui_elements)
        {
            int bonus_index = SBMFR_Bonus.all_instances.IndexOf(my_Bonus);
            // Slots fill columns of 11 rows. For example, index 13 gives column 1 and row 2, so
            // the offset is (100, 60) and the element lands at (100, 260) from the start (0, 200).
            float distance_to_offscreen_horizontal = 100 * (bonus_index / 11);
            float distance_to_ofscreen_vertical = 30 * (bonus_index % 11);
            Vector2 position_offscreen = element_start_position + new Vector2(distance_to_offscreen_horizontal, distance_to_ofscreen_vertical);
            ((Node2D)node).Position = position_offscreen;
        }
    }

    #region VARIABLE Event Receiver

    private void EventReceiver_OnVariableUpdate_show_bonuses(ObservableBool _show_bonuses)
    {
        PRIVATE_root_state.value = _show_bonuses.value;
    }
    #endregion
}
