using Godot;

public partial class SBMFR_MainGameUI_SettingsMenu : Node
{
	/// <summary>
	/// Declared but not read or written by any code in this class.
	/// </summary>
	[Export] private ObservableBool PRIVATE_root_state; //whether the UI root is visible - setting it makes it visible/invisible, and getting it returns the current state of visibility.
}
