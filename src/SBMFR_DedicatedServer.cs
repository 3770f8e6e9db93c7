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
	[Export] private ObservableBool PRIVATE_in_lobby;

	/// <summary>
	/// Set while the players wait in the lobby of the match that the server hosts, until it starts.
	/// </summary>
	public ObservableBool in_lobby { get => PRIVATE_in_lobby; }

	public override void _EnterTree()
	{
		instance = this;
	}

	public override void _Ready()
	{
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

	public void EventReceiver_OnStartGame()
	{
		// The match has begun, so nobody is waiting in the lobby any more.
		in_lobby.value = false;
	}

	public void EventReceiver_OnendGame()
	{
		if (debugging) { GlobalFunctions.print("the match is over", this); }
	}
}
