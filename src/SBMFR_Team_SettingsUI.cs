using Godot;
using System;
using System.Collections.Generic;

/// <summary>
/// A team's settings panel, opened over the lobby: the lobby menu hides while any is open.
/// </summary>
public partial class SBMFR_Team_SettingsUI : Node
{
	public static event Action<SBMFR_Team_SettingsUI> Onopen;
	public static event Action<SBMFR_Team_SettingsUI> Onclose;

	/// <summary>
	/// The panels open now.
	/// </summary>
	public static List<SBMFR_Team_SettingsUI> all_instances_enabled { get; private set; } = new List<SBMFR_Team_SettingsUI>();

	[Export] private ObservableBool PRIVATE_root_state;
	public ObservableBool root_state { get => PRIVATE_root_state; }

	public override void _ExitTree()
	{
		disableUI();
	}

	public void enableUI()
	{
		if (all_instances_enabled.Contains(this)) { return; }
		all_instances_enabled.Add(this);
		PRIVATE_root_state.value = true;
		Onopen?.Invoke(this);
	}

	public void disableUI()
	{
		if (!all_instances_enabled.Remove(this)) { return; }
		PRIVATE_root_state.value = false;
		Onclose?.Invoke(this);
	}

	public void EventReceiver_OncloseButtonPressed()
	{
		disableUI();
	}
}
