using Godot;
using System;

/// <summary>
/// The map editor. While is_enabled is set the board is being edited, not played. Its modes (edit
/// tile, graph, bonus) turn each other off through OnswitchModes, and all turn off when it closes.
/// </summary>
public partial class SBMFR_LevelEditor : Node
{
	public static SBMFR_LevelEditor instance {get; private set;}

	/// <summary>
	/// Raised by a mode that turns on: every other mode turns off.
	/// </summary>
	public static event Action OnswitchModes;
	/// <summary>
	/// Raised when the editor closes: every mode turns off.
	/// </summary>
	public static event Action Ondisable;

	[Export] private bool debugging;
	[Export] private ObservableBool PRIVATE_is_enabled;

	public ObservableBool is_enabled { get => PRIVATE_is_enabled; }

	public override void _EnterTree()
	{
		instance = this;
	}

	public void invokeEvent_OnswitchModes()
	{
		OnswitchModes?.Invoke();
	}

	public void enable()
	{
		if (debugging) { GlobalFunctions.print("opening the level editor", this); }
		PRIVATE_is_enabled.value = true;
	}

	public void disable()
	{
		if (debugging) { GlobalFunctions.print("closing the level editor", this); }
		Ondisable?.Invoke();
		PRIVATE_is_enabled.value = false;
	}

	public void EventReceiver_OnReturnToMainMenuButtonPressed()
	{
		disable();
		SBMFR_MainMenu.instance.enable();
	}
}
