using Godot;
using System.Net.Http;
using System.Text;

/// <summary>
/// Hosts the matches of a dedicated server (the start with --server) on port 12345.
/// </summary>
public partial class SBMFR_DedicatedServer : Node
{
	public static SBMFR_DedicatedServer instance { get; private set; }

	[Export] private bool debugging;
	[Export] private int max_clients = 32;
	[Export] private float announce_interval = 2;
	[Export] private int n_Teams = 3;
	[Export] private ObservableBool PRIVATE_in_lobby;

	/// <summary>
	/// Set while the players wait in the lobby of the match that the server hosts, until it starts.
	/// The clients get it from the server: their game setup menu shows while it is false, their
	/// lobby menu while it is true.
	/// </summary>
	public ObservableBool in_lobby { get => PRIVATE_in_lobby; }

	public override void _EnterTree()
	{
		instance = this;
		MultiplayerBridge_Godot.OnplayerDisconnected += EventReceiver_OnplayerDisconnected;
	}

	public override void _ExitTree()
	{
		MultiplayerBridge_Godot.OnplayerDisconnected -= EventReceiver_OnplayerDisconnected;
	}

	public override void _Ready()
	{
		// A client that leaves the server waits in no lobby; joining again, it gets the server's value.
		MultiplayerBridge_Godot.is_enabled.OnUpdate_false += (a => in_lobby.value = false);
		if (!PrototypingAssets.is_dedicated_server) { return; }
		if (debugging) { GlobalFunctions.print("hosting on port 12345", this); }
		MultiplayerBridge_Godot.startServer(12345, max_clients);

		Timer announce_Timer = new Timer() { WaitTime = announce_interval, Autostart = true };
		AddChild(announce_Timer);
		announce_Timer.Timeout += announce;
		announce();
	}

	/// <summary>
	/// Tells the game's web service that this server is up, as "n_players,started" (the service sees
	/// the address), so its server lists hold it. A failure is printed only when debugging; the next
	/// announce tries again.
	/// </summary>
	async void announce()
	{
		bool started = SBMFR_MainGameVariables.instance != null && SBMFR_MainGameVariables.instance.game_started.value;
		try
		{
			using HttpClient client = new HttpClient();
			using StringContent body = new StringContent(MultiplayerBridge_Godot.n_players + "," + started, Encoding.UTF8, "text/plain");
			await client.PostAsync(SBMFR_Website.ping_url, body);
		}
		catch (HttpRequestException e)
		{
			if (debugging) { GlobalFunctions.print("announcing to the game service failed: " + e.Message, this); }
		}
	}

	/// <summary>
	/// A player asked for the lobby (Go To Lobby): it opens for everyone, with a fresh set of
	/// n_Teams teams, until the match starts.
	/// </summary>
	public void openLobby()
	{
		if (in_lobby.value || SBMFR_MainGameVariables.instance.game_started.value) { return; }
		if (debugging) { GlobalFunctions.print("opening the lobby with " + n_Teams + " teams", this); }
		// Setting the count makes the spawner spawn the teams; the same count again needs asking.
		if (SBMFR_MainGameVariables.instance.n_Teams.value != n_Teams) { SBMFR_MainGameVariables.instance.n_Teams.value = n_Teams; }
		else { SBMFR_Lobby_TeamSpawner.instance.spawnTeams(); }
		in_lobby.value = true;
	}

	public void EventReceiver_OnStartGame()
	{
		// The match has begun, so nobody is waiting in the lobby any more.
		in_lobby.value = false;
	}

	/// <summary>
	/// The players read their placements, and the game over panel takes each back to the main menu,
	/// which leaves the server; once the last has gone, the server is ready for the next match.
	/// </summary>
	public void EventReceiver_OnendGame()
	{
		if (debugging) { GlobalFunctions.print("the match is over", this); }
		if (PrototypingAssets.is_dedicated_server && MultiplayerBridge_Godot.n_players == 0) { prepareNextMatch(); }
	}

	private void EventReceiver_OnplayerDisconnected(long _peer_id)
	{
		if (!PrototypingAssets.is_dedicated_server || SBMFR_MainGameVariables.instance == null) { return; }
		if (SBMFR_MainGameVariables.instance.game_over_flag.value && MultiplayerBridge_Godot.n_players == 0) { prepareNextMatch(); }
	}

	private void prepareNextMatch()
	{
		if (debugging) { GlobalFunctions.print("getting ready for the next match", this); }
		SBMFR_Lobby_TeamSpawner.instance.destroyTeams();
		SBMFR_MainGameVariables.instance.game_over_flag.value = false;
		SBMFR_MainGameVariables.instance.capitals_mode_setup_complete.value = false;
		SBMFR_MainGameVariables.instance.game_started.value = false;
		in_lobby.value = false;
	}
}
