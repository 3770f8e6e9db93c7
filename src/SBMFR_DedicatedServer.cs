using Godot;

/// <summary>
/// Hosts the matches of a dedicated server (the start with --server) on port 12345.
/// </summary>
public partial class SBMFR_DedicatedServer : Node
{
	public static SBMFR_DedicatedServer instance { get; private set; }

	[Export] private bool debugging;
	[Export] private int max_clients = 32;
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
