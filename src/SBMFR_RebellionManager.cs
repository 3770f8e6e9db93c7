using Godot;

/// <summary>
/// Told by the turn manager at the end of every round. Rebellions are not written yet, as the
/// unstable portals are not: the round end only warns.
/// </summary>
public partial class SBMFR_RebellionManager : Node
{
	public static SBMFR_RebellionManager instance {get; private set;}

	[Export] private bool debugging;

	public override void _EnterTree()
	{
		instance = this;
	}

	public void EventReceiver_OnEndRound()
	{
		if (SBMFR_ReplaySystem.instance.is_enabled.value)
		{
			if (debugging) { GlobalFunctions.print("replay system is enabled... ignoring this event", this); }
			return;
		}

		GlobalFunctions.printWarning("unimplemented...", this);
	}
}
