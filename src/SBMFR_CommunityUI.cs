/*
 * Serves the community menu: it registers itself as the shared instance on entering the tree,
 * shows or hides through an observable flag, and routes button presses to external pages or back
 * to the main menu.
 */
using Godot;

public partial class SBMFR_CommunityUI : Node
{
	//singleton instance
	public static SBMFR_CommunityUI instance {get; private set;}

	//exports
	[Export] private bool debugging;
	[Export] private ObservableBool PRIVATE_root_state;

	//runs when this is loaded
	public override void _EnterTree() {
		instance = this;
	}

	//change root state
	public void enableUI() {PRIVATE_root_state.value = true;}
	public void disableUI() {PRIVATE_root_state.value = false;}

	//receivers for events in the GUI
	public void EventReceiver_OncloseButtonPressed() {
		disableUI();

		// Hides this menu before handing control back to the main menu.
		SBMFR_MainMenu.instance.enable();
	}

	public void EventReceiver_OndiscordButtonPressed() {
		OS.ShellOpen("https://chat.community.example/invite");
	}

	public void EventReceiver_OnredditButtonPressed() {
		OS.ShellOpen("https://forum.community.example/board/");
	}

	public void EventReceiver_OnwebsiteButtonPressed() {
		OS.ShellOpen(SBMFR_Website.root_url);
	}
}
