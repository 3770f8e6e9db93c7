using Godot;

/*
	How the observable it sits under is synchronised in a multiplayer match. An observable finds
	it among its children.
*/

public partial class ObservableClasses_VariableSettings : Node
{
	/// <summary>
	/// Whether every change is sent to the other peers at once.
	/// </summary>
	[Export] private bool PRIVATE_synchronise_immediately = true;

	/// <summary>
	/// Every how many seconds the whole value is sent again, changed or not; zero or less never.
	/// </summary>
	[Export] private float PRIVATE_auto_resync_rate = 0f;

	public bool synchronise_immediately
	{
		get { return PRIVATE_synchronise_immediately; }
	}

	public float auto_resync_rate
	{
		get { return PRIVATE_auto_resync_rate; }
	}
}
