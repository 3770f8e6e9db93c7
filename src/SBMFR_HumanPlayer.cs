using Godot;

/// <summary>
/// A person in the match, one per connected peer. A team that no person holds is played by its
/// SBMFR_AIPlayer.
/// </summary>
public partial class SBMFR_HumanPlayer : Node
{
	public static ObservableList<SBMFR_HumanPlayer> all_instances = new();

	[Export] private ObservableInt PRIVATE_my_Team_ID;
	[Export] private ObservableString PRIVATE_username;

	/// <summary>
	/// -1 while the player holds no team.
	/// </summary>
	public ObservableInt my_Team_ID { get => PRIVATE_my_Team_ID; }
	public SBMFR_Team my_Team { get => SBMFR_Team.GET_Team(my_Team_ID.value); }
	public ObservableString username { get => PRIVATE_username; }

	/// <summary>
	/// The player holding _Team, or null when no person holds it.
	/// </summary>
	public static SBMFR_HumanPlayer GET_HumanPlayer(SBMFR_Team _Team)
	{
		if (_Team == null) { return null; }
		foreach (SBMFR_HumanPlayer player in all_instances)
		{
			if (player.my_Team_ID.value == _Team.team_ID.value)
			{
				return player;
			}
		}
		return null;
	}

	public override void _EnterTree()
	{
		all_instances.Add(this);
	}
	public override void _ExitTree()
	{
		all_instances.Remove(this);
	}
}
