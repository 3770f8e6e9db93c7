/*
 * Runs the tile-editing mode of the map editor: it turns on whenever the editor's is_enabled
 * becomes true, and turning on raises the editor's OnswitchModes so the other modes turn off. It
 * turns off when another mode raises that switch or the editor closes, and turning off clears the
 * selected tile. Each frame while on, a fresh Space press either places a handle (left shift held)
 * or selects the hovered tile.
 */
using Godot;
using System;
using System.Linq;

/// <summary>
/// The editor's first mode, on when the editor opens: shift+Space places a handle at the mouse (the
/// handles become a tile or a line), Space selects the tile under the mouse.
/// </summary>
public partial class SBMFR_LevelEditor_EditTileMode : Node
{
	public static SBMFR_LevelEditor_EditTileMode instance {get; private set;}

	public static event Action<SBMFR_Tile> OnVariableUpdate_selected_Tile;

	[Export] private bool debugging;
	[Export] private ObservableBool PRIVATE_enable_behaviour;
	/// <summary>
	/// Set just before this mode raises OnswitchModes, which runs its handlers at once; the handler
	/// here consumes it so the mode does not turn itself back off.
	/// </summary>
	private bool just_enabled_behaviour = false;
	private SBMFR_Tile PRIVATE_selected_Tile;

	public SBMFR_Tile selected_Tile
	{
		get => PRIVATE_selected_Tile;
		private set
		{
			// Raises the event on every set, even when the tile is unchanged, so listeners also
			// hear a repeated null.
			PRIVATE_selected_Tile = value;
			OnVariableUpdate_selected_Tile?.Invoke(value);
		}
	}

	public override void _EnterTree()
	{
		instance = this;
		// The flag lets this mode skip the switch it raises itself (as BonusMode does).
		PRIVATE_enable_behaviour.OnUpdate_true += EventReceiver_OnVariableUpdate_enable_behaviour_true;
		PRIVATE_enable_behaviour.OnUpdate_false += EventReceiver_OnVariableUpdate_enable_behaviour_false;
		SBMFR_LevelEditor.instance.is_enabled.OnUpdate_true += EventReceiver_OnVariableUpdate_is_enabled_true;
		SBMFR_LevelEditor.Ondisable += EventReceiver_Ondisable;
		SBMFR_LevelEditor.OnswitchModes += EventReceiver_OnswitchModes;
		PrototypingAssets.Onframe += EventReceiver_Onframe;
	}

	public override void _ExitTree()
	{
		SBMFR_LevelEditor.instance.is_enabled.OnUpdate_true -= EventReceiver_OnVariableUpdate_is_enabled_true;
		SBMFR_LevelEditor.Ondisable -= EventReceiver_Ondisable;
		SBMFR_LevelEditor.OnswitchModes -= EventReceiver_OnswitchModes;
		PrototypingAssets.Onframe -= EventReceiver_Onframe;
	}

	private void EventReceiver_OnVariableUpdate_enable_behaviour_true(ObservableBool _enable_behaviour)
	{
		just_enabled_behaviour = true;
		SBMFR_LevelEditor.instance.invokeEvent_OnswitchModes();
	}

	private void EventReceiver_OnVariableUpdate_enable_behaviour_false(ObservableBool _enable_behaviour)
	{
		selected_Tile = null;
	}

	private void EventReceiver_OnVariableUpdate_is_enabled_true(ObservableBool _is_enabled)
	{
		PRIVATE_enable_behaviour.value = true;
	}

	private void EventReceiver_Ondisable()
	{
		PRIVATE_enable_behaviour.value = false;
	}

	private void EventReceiver_OnswitchModes()
	{
		if (just_enabled_behaviour)
		{
			just_enabled_behaviour = false;
			return;
		}
		PRIVATE_enable_behaviour.value = false;
	}

	private void EventReceiver_Onframe(PrototypingAssets.EventInfo_Onframe _EventInfo)
	{
		if (!PRIVATE_enable_behaviour.value) return;
		if (!SBMFR.instance.space_KeyCode.just_pressed) return;
		if (SBMFR.instance.left_shift_KeyCode.pressed)
		{
			SBMFR_LevelEditor_HandlesManager.instance.createHandleAtMousePosition();
			// Returning here keeps the current selection while a handle is placed.
			return;
		}
		// Null when no tile is hovered, so Space over empty space deselects.
		selected_Tile = SBMFR_Tile.all_instances_as_SBMFR.FirstOrDefault(x => x.is_hovering);
		if (debugging) { GlobalFunctions.print("selected_Tile = " + selected_Tile?.tile_name.value, this); }
	}
}
