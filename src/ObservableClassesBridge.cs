using Godot;
using System.Collections.Generic;
using System.Linq;

/*
	Carries the observables' values over a multiplayer match. Every observable in the tree raises
	Onsynchronize when its value has to go out (as its ObservableClasses_VariableSettings say); the
	bridge sends the value, with the observable's node path, by RPC to all peers, which apply it
	through the SET_...FromMultiplayerBridge setters without sending it again. Only the server's
	values go out: the server is authoritative, and what a client asks for goes through the RPCs of
	its SBMFR_HumanPlayer. A peer that joins is sent every synchronised value.
*/

public partial class ObservableClassesBridge : Node
{
	/// <summary>
	/// The last bridge to enter the tree; every send and every RPC goes through it.
	/// </summary>
	public static ObservableClassesBridge instance { get; private set; }

	[Export] private bool debugging;

	/// <summary>
	/// The observables in the tree now; a node is listed again each time it comes back.
	/// </summary>
	private readonly List<Node> observables = new List<Node>();
	/// <summary>
	/// Nodes whose Onsynchronize already has a handler. They are kept after leaving the tree, so a
	/// returning node doesn't get a second handler that would send every value twice.
	/// </summary>
	private readonly HashSet<Node> subscribed = new HashSet<Node>();

	public override void _EnterTree()
	{
		instance = this;
		// Subscribing before the walk below means nodes added from here on are caught by
		// NodeAdded.
		GetTree().NodeAdded += EventReceiver_OnNodeAdded;
		GetTree().NodeRemoved += EventReceiver_OnNodeRemoved;
		Multiplayer.PeerConnected += EventReceiver_OnPeerConnected;
		// the observables already in the tree; the later ones come through NodeAdded
		Stack<Node> nodes = new Stack<Node>(new[] { GetTree().Root });
		while (nodes.Count > 0)
		{
			Node node = nodes.Pop();
			EventReceiver_OnNodeAdded(node);
			// Children are pushed in reverse so they pop first child first, giving a depth-first
			// walk in tree order.
			foreach (Node child in node.GetChildren().Reverse()) nodes.Push(child);
		}
	}

	public override void _ExitTree()
	{
		GetTree().NodeAdded -= EventReceiver_OnNodeAdded;
		GetTree().NodeRemoved -= EventReceiver_OnNodeRemoved;
		Multiplayer.PeerConnected -= EventReceiver_OnPeerConnected;
		observables.Clear();
		subscribed.Clear();
	}

	private void EventReceiver_OnNodeAdded(Node _node)
	{
		// subscribed once, though a node may leave the tree and come back
		if (!subscribed.Contains(_node))
		{
			switch (_node)
			{
				// Peer 0 means every peer.
				case ObservableBool x: x.Onsynchronize += (_) => send(0, x); break;
				case ObservableInt x: x.Onsynchronize += (_) => send(0, x); break;
				case ObservableFloat x: x.Onsynchronize += (_) => send(0, x); break;
				case ObservableString x: x.Onsynchronize += (_) => send(0, x); break;
				case ObservableVector3 x: x.Onsynchronize += (_) => send(0, x); break;
				case ObservableBoolList x: x.Onsynchronize += (_) => send(0, x); break;
				case ObservableIntList x: x.Onsynchronize += (_) => send(0, x); break;
				case ObservableStringList x: x.Onsynchronize += (_) => send(0, x); break;
				case ObservableVector3List x: x.Onsynchronize += (_) => send(0, x); break;
				// Anything that is not an observable is neither subscribed nor listed.
				default: return;
			}
			subscribed.Add(_node);
		}
		observables.Add(_node);
	}

	private void EventReceiver_OnNodeRemoved(Node _node)
	{
		// The handler stays attached, but send ignores a node outside the tree.
		observables.Remove(_node);
	}

	private void EventReceiver_OnPeerConnected(long _peer_id)
	{
		// Only the server's values are authoritative, so clients send nothing to a newcomer.
		if (!PrototypingAssets.run_server_code.value) return;
		if (debugging) { GlobalFunctions.print("sending every synchronised value to peer " + _peer_id, this); }
		// Loops over a copy, so a node added or removed meanwhile can't break the loop.
		foreach (Node observable in observables.ToList())
		{
			// A missing settings node counts as not synchronised.
			ObservableClasses_VariableSettings settings = GlobalFunctions.GetComponentInChildren<ObservableClasses_VariableSettings>(observable);
			// A value whose settings neither send it at once nor resend it is the peer's own.
			if (settings == null || (!settings.synchronise_immediately && settings.auto_resync_rate <= 0)) continue;
			send(_peer_id, observable);
		}
	}

	/// <summary>
	/// Sends the observable's value to one peer, or to all (0); only the server sends.
	/// </summary>
	private void send(long _peer_id, Node _observable)
	{
		// A node outside the tree has no path that the peers could resolve.
		if (!MultiplayerBridge_Godot.is_enabled.value || !PrototypingAssets.run_server_code.value || !_observable.IsInsideTree()) return;
		// Lists go out as arrays. Each value is boxed to object so that every arm yields the same
		// tuple type.
		var (method, value) = _observable switch
		{
			ObservableBool x => (nameof(RPC_synchronizeBool), (object)x.value),
			ObservableInt x => (nameof(RPC_synchronizeInt), x.value),
			ObservableFloat x => (nameof(RPC_synchronizeFloat), x.value),
			ObservableString x => (nameof(RPC_synchronizeString), x.value),
			ObservableVector3 x => (nameof(RPC_synchronizeVector3), x.value),
			ObservableBoolList x => (nameof(RPC_synchronizeBoolList), x.ToArray()),
			ObservableIntList x => (nameof(RPC_synchronizeIntList), x.ToArray()),
			ObservableStringList x => (nameof(RPC_synchronizeStringList), x.ToArray()),
			ObservableVector3List x => (nameof(RPC_synchronizeVector3List), x.ToArray()),
			_ => (null, null)
		};
		if (method == null) return;
		// The path is absolute, so every peer must hold the same node at the same path.
		if (_peer_id == 0) { Rpc(method, _observable.GetPath().ToString(), value); }
		else { RpcId(_peer_id, method, _observable.GetPath().ToString(), value); }
	}

	private T find<T>(string _path) where T : Node
	{
		// This is null if nothing is at the path or the node there is of another type; its value
		// is then dropped.
		T observable = GetTree().Root.GetNodeOrNull(_path) as T;
		if (observable == null && debugging) { GlobalFunctions.print("no " + typeof(T).Name + " at " + _path + "... skipping its value", this); }
		return observable;
	}

	/// <summary>
	/// Only the multiplayer authority may call these. CallLocal is false so the server never
	/// applies its own value again.
	/// </summary>
	[Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = false)]
	private void RPC_synchronizeBool(string _path, bool _value) { find<ObservableBool>(_path)?.SET_valueFromMultiplayerBridge(_value); }
	[Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = false)]
	private void RPC_synchronizeInt(string _path, int _value) { find<ObservableInt>(_path)?.SET_valueFromMultiplayerBridge(_value); }
	[Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = false)]
	private void RPC_synchronizeFloat(string _path, float _value) { find<ObservableFloat>(_path)?.SET_valueFromMultiplayerBridge(_value); }
	[Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = false)]
	private void RPC_synchronizeString(string _path, string _value) { find<ObservableString>(_path)?.SET_valueFromMultiplayerBridge(_value); }
	[Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = false)]
	private void RPC_synchronizeVector3(string _path, Vector3 _value) { find<ObservableVector3>(_path)?.SET_valueFromMultiplayerBridge(_value); }
	[Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = false)]
	private void RPC_synchronizeBoolList(string _path, bool[] _items) { find<ObservableBoolList>(_path)?.SET_itemsFromMultiplayerBridge(_items); }
	[Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = false)]
	private void RPC_synchronizeIntList(string _path, int[] _items) { find<ObservableIntList>(_path)?.SET_itemsFromMultiplayerBridge(_items); }
	[Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = false)]
	private void RPC_synchronizeStringList(string _path, string[] _items) { find<ObservableStringList>(_path)?.SET_itemsFromMultiplayerBridge(_items); }
	[Rpc(MultiplayerApi.RpcMode.Authority, CallLocal = false)]
	private void RPC_synchronizeVector3List(string _path, Vector3[] _items) { find<ObservableVector3List>(_path)?.SET_itemsFromMultiplayerBridge(_items); }
}
