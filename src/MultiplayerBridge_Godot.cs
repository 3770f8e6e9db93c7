/*
 * Wraps Godot's high-level multiplayer API in static calls that start an ENet server or client,
 * shut it down and kick peers, all through the single node held in instance. _EnterTree stores
 * that node and subscribes to the multiplayer signals, so it must be in the tree before any static
 * member is used. The handlers update the shared is_enabled flag and the PrototypingAssets
 * run_server_code and run_client_code flags, and forward connect, disconnect and kick events to
 * static C# events. On the server, each connecting peer gets an instance of player_scene, named
 * after its peer id and owned by that peer.
 */
using Godot;
using System;
using System.Threading.Tasks;

/// call startServer(), startClient(), or shutdown()

public partial class MultiplayerBridge_Godot : Node
{
	#region variables

	/// <summary>
	/// Set in _EnterTree; every static member reads through it, so it is null until the node has
	/// entered the tree.
	/// </summary>
	public static MultiplayerBridge_Godot instance { get; private set; }

	[Export] private bool debugging;
	[Export] private ObservableBool PRIVATE_is_enabled;
	public static ObservableBool is_enabled { get { return instance.PRIVATE_is_enabled; } }
	
	/// <summary>
	/// Reads the ids that Multiplayer.GetPeers reports, so it returns zero when no peer is set or
	/// nothing is connected.
	/// </summary>
	public static int n_players { get { return instance.Multiplayer.GetPeers().Length; } }

	[ExportCategory("player control")]
	[Export] private MultiplayerSpawner player_MultiplayerSpawner;
	[Export] private PackedScene player_scene;

	public static event Action<long> OnplayerConnected;
	public static event Action<long> OnplayerDisconnected;
	public static event Action<string> OnreceiveKickMessage;

	#endregion



	#region main

	/// <summary>
	/// Returns without changes when a session is already enabled; both flags are set only when
	/// CreateServer returns Error.Ok.
	/// </summary>
	public static void startServer(int _port, int _max_clients)
	{
		if (is_enabled.value)
		{
			if (instance.debugging) {GlobalFunctions.print("called startServer but is_enabled.value == true... returning", instance);}
			return;
		}

		if (instance.debugging) {GlobalFunctions.print("called startServer...", instance);}
		
		// server info: https://docs.godotengine.org/en/stable/classes/class_enetmultiplayerpeer.html#class-enetmultiplayerpeer-method-create-server:
		ENetMultiplayerPeer peer = new ENetMultiplayerPeer();
		Error code = peer.CreateServer(_port, _max_clients);
		
		instance.Multiplayer.MultiplayerPeer = peer;
		
		if (code == Error.Ok)
		{
			instance.PRIVATE_is_enabled.value = true;
			PrototypingAssets.run_server_code.value = true;
		}
	}
	
	
	
	/// <summary>
	/// is_enabled and run_client_code are left false here and only become true in
	/// OnConnectedToServer, once the connection is actually made.
	/// </summary>
	public static void startClient(string _ip_address, int _port)
	{
		if (is_enabled.value)
		{
			if (instance.debugging) {GlobalFunctions.print("called startClient but is_enabled.value == true... returning", instance);}
			return;
		}

		if (instance.debugging) {GlobalFunctions.print("called startClient", instance);}
		
		ENetMultiplayerPeer peer = new ENetMultiplayerPeer();
		peer.CreateClient(_ip_address, _port);

		instance.Multiplayer.MultiplayerPeer = peer;
	}



	public static void shutdown()
	{
		if (instance.debugging) {GlobalFunctions.print("called shutdown", instance);}
		
		// Clearing the peer closes the session; the flags are reset afterwards so that listeners
		// see the disabled state last.
		instance.Multiplayer.MultiplayerPeer = null;
		
		instance.PRIVATE_is_enabled.value = false;
		PrototypingAssets.run_client_code.value = false;
		PrototypingAssets.run_server_code.value = false;
	}

	#endregion



	#region kick

	public static void kickAllClients(string _reason = "unknown reason")
	{
		foreach (int _id in instance.Multiplayer.GetPeers())
		{
			// The server's own id is skipped because kickClient refuses it.
			if (_id == (int)MultiplayerPeer.TargetPeerServer) continue; // ignore host

			kickClient(_id, _reason);
		}
	}

	public static async void kickClient(int _id, string _reason = "unknown reason")
	{
		if (_id == (int)MultiplayerPeer.TargetPeerServer)
		{
			GlobalFunctions.printError("tried to kick the server... just ignoring this", instance);
			return;
		}
		
		// The reason is sent before disconnecting, so the client can raise OnreceiveKickMessage
		// first; the 50 ms delay gives the RPC time to go out.
		instance.RpcId(_id, nameof(RPC_receiveKickMessage), _reason);
		await Task.Delay(50);
		// The null check covers shutdown clearing the peer during the delay.
		instance.Multiplayer.MultiplayerPeer?.DisconnectPeer(_id);
	}

	#endregion



	#region multiplayer event receivers

	public override void _EnterTree()
	{
		// Subscribing here instead of _Ready makes the handlers active before any child enters the
		// tree.
		instance = this;

		Multiplayer.PeerConnected += OnPeerConnected;
		Multiplayer.PeerDisconnected += OnPeerDisconnected;
		Multiplayer.ConnectedToServer += OnConnectedToServer;
		Multiplayer.ConnectionFailed += OnConnectionFail;
		Multiplayer.ServerDisconnected += OnDisconnectFromServer;
	}

	public override void _ExitTree()
	{
		Multiplayer.PeerConnected -= OnPeerConnected;
		Multiplayer.PeerDisconnected -= OnPeerDisconnected;
		Multiplayer.ConnectedToServer -= OnConnectedToServer;
		Multiplayer.ConnectionFailed -= OnConnectionFail;
		Multiplayer.ServerDisconnected -= OnDisconnectFromServer;
	}
	
	
	
	// v important: most events are launched BEFORE added as child
	
	private void OnPeerConnected(long peerId)
	{
		// Runs on the server and on every client whenever another peer joins.
		if (debugging) {GlobalFunctions.print("Player connected with ID: " + peerId, this);}

		OnplayerConnected?.Invoke(peerId); // invoke local event

		// spawn into the scene (all clients and server):
		if (PrototypingAssets.run_server_code.value && player_scene != null)
		{
			if (debugging) {GlobalFunctions.print("creating a player scene for the new player...", this);}

			// Instantiate player:
			Node player_instance = player_scene.Instantiate();

			// Set the name to the player's ID:
			player_instance.Name = peerId.ToString();

			// give the new player authority over its scene:
			player_instance.SetMultiplayerAuthority((int)peerId);

			// then add it to the scene:
			AddChild(player_instance, forceReadableName: true);
		}
	}
	
	private void OnPeerDisconnected(long peerId)
	{
		if (debugging) {GlobalFunctions.print("Player disconnected with ID: " + peerId, this);}
		// Instances of MultiplayerBridge_Godot_AssignMultiplayerAuthorityByName listen for this to
		// remove the leaving peer's node on the server.
		OnplayerDisconnected?.Invoke(peerId);
	}
	
	private void OnConnectedToServer()
	{
		if (debugging) {GlobalFunctions.print("MultiplayerBridge_Godot.OnConnectedToServer()", this);}
		
		// Marks a client as enabled only after the handshake succeeds.
		PRIVATE_is_enabled.value = true;
		PrototypingAssets.run_client_code.value = true;
	}
	
	private void OnConnectionFail()
	{
		if (debugging) {GlobalFunctions.print("MultiplayerBridge_Godot.OnConnectionFail()", this);}
	}
	
	private void OnDisconnectFromServer()
	{
		if (debugging) {GlobalFunctions.print("MultiplayerBridge_Godot.OnDisconnectFromServer()", this);}

		PRIVATE_is_enabled.value = false;
		PrototypingAssets.run_client_code.value = false;
	}

	#endregion


	
	#region RPC event receivers
	
	/// <summary>
	/// With the attribute's default settings, only the node's multiplayer authority can call this
	/// remotely, which by default is the server.
	/// </summary>
	[Rpc()]
	private void RPC_receiveKickMessage(string _reason)
	{
		if (debugging) {GlobalFunctions.print("receiveKickMessage reason = '" + _reason + "'", this);}
		OnreceiveKickMessage?.Invoke(_reason);
	}
	
	#endregion
}
