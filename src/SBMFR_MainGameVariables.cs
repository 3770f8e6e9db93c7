using Godot;

/// <summary>
/// The state and the settings of the match that every team shares. The scene puts it in the tree
/// before the tiles, bonuses and teams that read it.
/// </summary>
public partial class SBMFR_MainGameVariables : Node
{
	public static SBMFR_MainGameVariables instance {get; private set;}

	[Export] private bool debugging;

	// state of the match
	[Export] private ObservableString PRIVATE_game_ID;
	[Export] private ObservableBool PRIVATE_game_started;
	[Export] private ObservableBool PRIVATE_game_over_flag;
	[Export] private ObservableBool PRIVATE_capitals_mode_setup_complete;
	[Export] private ObservableInt PRIVATE_turn_number;
	[Export] private ObservableFloat PRIVATE_current_time;
	[Export] private ObservableBool PRIVATE_unstable_portals_open_flag;

	// settings of the match
	[Export] private ObservableInt PRIVATE_n_Teams;
	[Export] private ObservableString PRIVATE_sog_neutral_tile_troop_distribution;
	[Export] private ObservableInt PRIVATE_n_wildcards;
	[Export] private ObservableInt PRIVATE_speed_blitz_round_number;
	[Export] private ObservableBool PRIVATE_enable_in_game_allying;
	[Export] private ObservableBool PRIVATE_enable_diseases;
	[Export] private ObservableBool PRIVATE_show_bonuses;
	[Export] private ObservableInt PRIVATE_n_blizards;
	[Export] private ObservableInt PRIVATE_delta_n_blizards;
	[Export] private ObservableInt PRIVATE_delta_n_blizards_round_number;
	[Export] private ObservableInt PRIVATE_n_stable_portals;
	[Export] private ObservableInt PRIVATE_delta_n_stable_portals;
	[Export] private ObservableInt PRIVATE_delta_n_stable_portals_round_number;
	[Export] private ObservableInt PRIVATE_n_unstable_portals;
	[Export] private ObservableInt PRIVATE_n_flags;

	public ObservableString game_ID { get => PRIVATE_game_ID; }
	public ObservableBool game_started { get => PRIVATE_game_started; }
	public ObservableBool game_over_flag { get => PRIVATE_game_over_flag; }
	public ObservableBool capitals_mode_setup_complete { get => PRIVATE_capitals_mode_setup_complete; }
	public ObservableInt turn_number { get => PRIVATE_turn_number; }
	/// <summary>
	/// Seconds of play: set to 0 when the match starts and advanced every frame while it runs.
	/// </summary>
	public ObservableFloat current_time { get => PRIVATE_current_time; }
	public ObservableBool unstable_portals_open_flag { get => PRIVATE_unstable_portals_open_flag; }

	public ObservableInt n_Teams { get => PRIVATE_n_Teams; }
	/// <summary>
	/// Comma list of the troops each neutral tile starts with, repeated over the neutral tiles,
	/// e.g. "1,2".
	/// </summary>
	public ObservableString sog_neutral_tile_troop_distribution { get => PRIVATE_sog_neutral_tile_troop_distribution; }
	public ObservableInt n_wildcards { get => PRIVATE_n_wildcards; }
	/// <summary>
	/// The round at which the team with the most tiles wins; 0 or less turns the rule off.
	/// </summary>
	public ObservableInt speed_blitz_round_number { get => PRIVATE_speed_blitz_round_number; }
	public ObservableBool enable_in_game_allying { get => PRIVATE_enable_in_game_allying; }
	public ObservableBool enable_diseases { get => PRIVATE_enable_diseases; }
	public ObservableBool show_bonuses { get => PRIVATE_show_bonuses; }
	public ObservableInt n_blizards { get => PRIVATE_n_blizards; }
	public ObservableInt delta_n_blizards { get => PRIVATE_delta_n_blizards; }
	public ObservableInt delta_n_blizards_round_number { get => PRIVATE_delta_n_blizards_round_number; }
	public ObservableInt n_stable_portals { get => PRIVATE_n_stable_portals; }
	public ObservableInt delta_n_stable_portals { get => PRIVATE_delta_n_stable_portals; }
	public ObservableInt delta_n_stable_portals_round_number { get => PRIVATE_delta_n_stable_portals_round_number; }
	public ObservableInt n_unstable_portals { get => PRIVATE_n_unstable_portals; }
	public ObservableInt n_flags { get => PRIVATE_n_flags; }

	public override void _EnterTree()
	{
		instance = this;
	}

	public override void _Process(double delta)
	{
		// The game clock: it runs from the start of the match, and the turn timers and messages
		// read it.
		if (game_started.value)
		{
			current_time.value += (float)delta;
		}
	}
}
