using Godot;

/// <summary>
/// While is_enabled is set the match is being replayed from a battle log, so the rules neither
/// draw, log nor move on by themselves. step_backward_flag is set while a replay steps back.
/// </summary>
public partial class SBMFR_ReplaySystem : Node
{
	public static SBMFR_ReplaySystem instance {get; private set;}

	[Export] private ObservableBool PRIVATE_is_enabled;
	[Export] private ObservableBool PRIVATE_step_backward_flag;

	public ObservableBool is_enabled { get => PRIVATE_is_enabled; }
	public ObservableBool step_backward_flag { get => PRIVATE_step_backward_flag; }

	public override void _EnterTree()
	{
		instance = this;
	}
}
