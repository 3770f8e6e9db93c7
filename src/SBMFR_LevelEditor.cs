using Godot;

/// <summary>
/// The map editor. While is_enabled is set the board is being edited, not played.
/// </summary>
public partial class SBMFR_LevelEditor : Node
{
	public static SBMFR_LevelEditor instance {get; private set;}

	[Export] private ObservableBool PRIVATE_is_enabled;

	public ObservableBool is_enabled { get => PRIVATE_is_enabled; }

	public override void _EnterTree()
	{
		instance = this;
	}
}
