using Godot;

/// <summary>
/// The main menu: opens the account, server browser and community panels, and shows again when a
/// panel or a match returns to it.
/// </summary>
public partial class SBMFR_MainMenu : Node
{
	public static SBMFR_MainMenu instance { get; private set; }

	[Export] private bool debugging;
	[Export] private ObservableBool PRIVATE_root_state;

	public ObservableBool root_state { get => PRIVATE_root_state; }

	public override void _EnterTree()
	{
		instance = this;
		// Joining a server leaves the menu, whichever panel joined.
		MultiplayerBridge_Godot.is_enabled.OnUpdate_true += EventReceiver_OnenableMultiplayerBridge_Godot;
	}

	public override void _ExitTree()
	{
		MultiplayerBridge_Godot.is_enabled.OnUpdate_true -= EventReceiver_OnenableMultiplayerBridge_Godot;
	}

	/// <summary>
	/// Shows the menu. A client still connected to a server leaves it: returning to the menu ends
	/// the match for this player.
	/// </summary>
	public void enable()
	{
		if (MultiplayerBridge_Godot.is_enabled.value && !PrototypingAssets.is_dedicated_server)
		{
			if (debugging) { GlobalFunctions.print("leaving the server", this); }
			MultiplayerBridge_Godot.shutdown();
		}
		PRIVATE_root_state.value = true;
	}

	public void disable() { PRIVATE_root_state.value = false; }

	void EventReceiver_OnenableMultiplayerBridge_Godot(ObservableBool _is_enabled) { disable(); }

	public void EventReceiver_OnAccountButtonPressed()
	{
		disable();
		SBMFR_AccountSystem.instance.enableUI();
	}

	public void EventReceiver_OnServerBrowserButtonPressed()
	{
		disable();
		SBMFR_ServerBrowser.instance.enableUI();
	}

	public void EventReceiver_OnCommunityButtonPressed()
	{
		disable();
		SBMFR_CommunityUI.instance.enableUI();
	}

	public void EventReceiver_OnLevelEditorButtonPressed()
	{
		disable();
		SBMFR_LevelEditor.instance.enable();
	}
}
