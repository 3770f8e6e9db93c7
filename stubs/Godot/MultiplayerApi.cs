// Stand-in for the Godot engine's C# API: a plain replacement, not the engine (see README).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Godot
{
	/// <summary>
	/// One per SceneTree. Runs RPCs by node path and method name, raises the connection events and
	/// replicates the nodes that the server adds under a MultiplayerSpawner. Everything that touches
	/// nodes or raises events happens in Poll, on the main thread.
	/// </summary>
	public class MultiplayerApi : GodotObject
	{
		public enum RpcMode { Disabled, AnyPeer, Authority }

		public event Action<long> PeerConnected;
		public event Action<long> PeerDisconnected;
		public event Action ConnectedToServer;
		public event Action ConnectionFailed;
		public event Action ServerDisconnected;

		internal static MultiplayerApi last;
		readonly SceneTree tree;
		MultiplayerPeer peer;
		int remote_sender;
		readonly List<MultiplayerSpawner> spawners = new List<MultiplayerSpawner>();
		readonly Dictionary<Node, (string spawner, string name)> spawned = new Dictionary<Node, (string, string)>();
		readonly List<Node> remote_spawns = new List<Node>();
		static readonly Dictionary<(Type, string), (MethodInfo, RpcAttribute)> rpc_methods = new Dictionary<(Type, string), (MethodInfo, RpcAttribute)>();

		internal MultiplayerApi(SceneTree tree)
		{
			this.tree = tree;
			if (tree == null) return;
			last = this;
			tree.NodeAdded += OnNodeAdded;
			tree.NodeRemoved += OnNodeRemoved;
			if (tree.Root != null) FindSpawners(tree.Root);
		}

		/// <summary>Setting another peer (or null) closes the previous one. No peer: offline, id 1, server.</summary>
		public MultiplayerPeer MultiplayerPeer
		{
			get => peer;
			set
			{
				if (value == peer) return;
				if (value != null && value.GetConnectionStatus() == MultiplayerPeer.ConnectionStatus.Disconnected)
				{
					GD.PrintErr("Supplied MultiplayerPeer must be connecting or connected.");
					return;
				}
				MultiplayerPeer old = peer;
				MultiplayerPeer.ConnectionStatus was = old?.GetConnectionStatus() ?? MultiplayerPeer.ConnectionStatus.Disconnected;
				peer = value;
				if (value != null)
				{
					if (value.api != null && value.api != this) value.api.MultiplayerPeer = null;
					value.api = this;
				}
				if (old == null) return;
				old.api = null;
				old.Close();
				FreeRemotes();
				if (was == MultiplayerPeer.ConnectionStatus.Connecting) Raise(ConnectionFailed);
				else if (was == MultiplayerPeer.ConnectionStatus.Connected) Raise(ServerDisconnected);
			}
		}

		public int[] GetPeers() => peer == null ? new int[0] : peer.PeerIds.ToArray();
		public int GetUniqueId() => peer == null ? 1 : peer.GetUniqueId();
		public bool IsServer() => peer == null || peer.IsServerPeer;
		public int GetRemoteSenderId() => remote_sender;
		public Error Poll() { peer?.Poll(this); return Error.Ok; }

		bool Hosting => peer != null && peer.IsServerPeer && peer.GetConnectionStatus() == MultiplayerPeer.ConnectionStatus.Connected;

		#region events from the peer (main thread)

		internal void OnPeerJoined(int id)
		{
			if (Hosting)
				foreach (MultiplayerSpawner s in spawners.ToArray())
				{
					Node parent = s.GetSpawnNode();
					if (parent == null || !s.IsInsideTree()) continue;
					foreach (Node child in parent.GetChildren())
						if (s.Accepts(child) && child.IsInsideTree())
						{
							spawned[child] = (s.GetPath().ToString(), child.Name.ToString());
							peer.Send(id, MultiplayerWire.Spawn(s.GetPath().ToString(), child.Name.ToString(), child.SceneFilePath));
						}
				}
			Raise(PeerConnected, id);
		}

		internal void OnPeerLeft(int id) => Raise(PeerDisconnected, id);
		internal void OnConnected() => Raise(ConnectedToServer);
		internal void OnConnectionFailed() => Raise(ConnectionFailed);
		internal void OnServerLost() { FreeRemotes(); Raise(PeerDisconnected, 1); Raise(ServerDisconnected); }

		internal void OnPacket(int from, byte[] data)
		{
			try
			{
				switch (data[0])
				{
					case MultiplayerWire.RPC:
						{
							var (claimed, to, path, method, args) = MultiplayerWire.ReadRpc(data);
							if (IsServer())
							{
								if (claimed != from) data = MultiplayerWire.WithSender(data, from);
								Route(from, to, data);
								if (to == 0 || to == 1 || (to < 0 && to != -1)) Execute(from, path, method, args);
							}
							else Execute(claimed, path, method, args);
							break;
						}
					case MultiplayerWire.SPAWN:
						{
							var (spawner_path, name, scene) = MultiplayerWire.ReadSpawn(data);
							Spawn(spawner_path, name, scene);
							break;
						}
					case MultiplayerWire.DESPAWN:
						{
							var (spawner_path, name, _) = MultiplayerWire.ReadSpawn(data);
							MultiplayerSpawner s = tree?.Root?.GetNodeOrNull(spawner_path) as MultiplayerSpawner;
							Node n = s?.GetSpawnNode()?.GetNodeOrNull(name);
							if (n == null) return;
							s.Emit(false, n);
							remote_spawns.Remove(n);
							n.QueueFree();
							break;
						}
				}
			}
			catch (Exception e) { GD.PrintErr("network message from peer " + from + " failed: " + e); }
		}

		#endregion

		#region RPC

		internal Error SendRpc(Node node, long target, string method, object[] args)
		{
			args ??= new object[0];
			if (!node.IsInsideTree()) { GD.PrintErr("RPC '" + method + "' on a node that is not inside the tree."); return Error.Failed; }
			var (mi, attr) = FindRpc(node.GetType(), method);
			if (mi == null) { GD.PrintErr("RPC '" + method + "' is not an [Rpc] method of " + node.GetPath()); return Error.Failed; }
			if (attr.Mode == RpcMode.Disabled) { GD.PrintErr("RPC '" + method + "' is disabled."); return Error.Failed; }
			int me = GetUniqueId();
			if (target == me)
			{
				if (!attr.CallLocal) { GD.PrintErr("RPC '" + method + "' on yourself is not allowed by selected mode."); return Error.Failed; }
				Invoke(node, mi, args, me);
				return Error.Ok;
			}
			if (peer != null)
			{
				if (peer.GetConnectionStatus() != MultiplayerPeer.ConnectionStatus.Connected)
				{
					GD.PrintErr("Trying to call RPC '" + method + "' via a multiplayer peer which is not connected.");
					return Error.Failed;
				}
				byte[] data;
				// The attribute's TransferMode and TransferChannel are never read here, so every
				// RPC goes reliable and in order on one stream. Godot honors unreliable modes and
				// separate channels.
				try { data = MultiplayerWire.Rpc(me, (int)target, node.GetPath().ToString(), method, args); }
				catch (Exception e) { GD.PrintErr("RPC '" + method + "': " + e.Message); return Error.Failed; }
				if (peer.IsServerPeer)
				{
					if (target > 1 && !peer.PeerIds.Contains((int)target)) { GD.PrintErr("RPC '" + method + "' to unknown peer ID " + target); return Error.Failed; }
					Route(me, (int)target, data);
				}
				else peer.Send(1, data);
			}
			if (attr.CallLocal && (target == 0 || (target < 0 && target != -me))) Invoke(node, mi, args, me);
			return Error.Ok;
		}

		/// <summary>On the server: sends a message to its targets among the clients, never back to its sender.</summary>
		void Route(int from, int to, byte[] data)
		{
			foreach (int id in peer.PeerIds.ToArray())
				if (id != from && (to == 0 || to == id || (to < 0 && id != -to))) peer.Send(id, data);
		}

		void Execute(int from, string path, string method, object[] args)
		{
			Node node = tree?.Root?.GetNodeOrNull(path);
			if (node == null) { GD.PrintErr("RPC '" + method + "': no node at " + path); return; }
			var (mi, attr) = FindRpc(node.GetType(), method);
			if (mi == null) { GD.PrintErr("RPC '" + method + "' is not an [Rpc] method of " + path); return; }
			if (attr.Mode == RpcMode.Disabled || (attr.Mode == RpcMode.Authority && from != node.GetMultiplayerAuthority()))
			{
				GD.PrintErr("RPC '" + method + "' on " + path + " is not allowed from peer " + from);
				return;
			}
			Invoke(node, mi, args, from);
		}

		void Invoke(Node node, MethodInfo mi, object[] args, int from)
		{
			int previous = remote_sender;
			remote_sender = from;
			try
			{
				ParameterInfo[] ps = mi.GetParameters();
				if (args.Length > ps.Length || args.Length < ps.Count(p => !p.IsOptional))
					throw new ArgumentException("RPC '" + mi.Name + "' takes " + ps.Length + " arguments, got " + args.Length);
				object[] call = new object[ps.Length];
				for (int i = 0; i < ps.Length; i++) call[i] = i < args.Length ? MultiplayerWire.Coerce(args[i], ps[i].ParameterType) : ps[i].DefaultValue;
				mi.Invoke(node, call);
			}
			catch (TargetInvocationException e) { GD.PrintErr(e.InnerException?.ToString() ?? e.ToString()); }
			catch (Exception e) { GD.PrintErr(e.ToString()); }
			finally { remote_sender = previous; }
		}

		static (MethodInfo, RpcAttribute) FindRpc(Type type, string name)
		{
			lock (rpc_methods)
			{
				if (rpc_methods.TryGetValue((type, name), out var found)) return found;
				found = (null, null);
				for (Type t = type; t != null && found.Item1 == null; t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == name && m.GetCustomAttribute<RpcAttribute>() is RpcAttribute a) { found = (m, a); break; }
				return rpc_methods[(type, name)] = found;
			}
		}

		#endregion

		#region spawner replication

		void FindSpawners(Node n)
		{
			if (n is MultiplayerSpawner s && n.IsInsideTree()) Register(s);
			foreach (Node child in n.GetChildren()) FindSpawners(child);
		}

		void Register(MultiplayerSpawner s)
		{
			if (spawners.Contains(s)) return;
			spawners.Add(s);
			Node parent = s.GetSpawnNode();
			if (parent != null && IsServer())
				foreach (Node child in parent.GetChildren())
					if (s.Accepts(child) && child.IsInsideTree()) spawned[child] = (s.GetPath().ToString(), child.Name.ToString());
		}

		void OnNodeAdded(Node n)
		{
			if (n is MultiplayerSpawner s) { Register(s); return; }
			// Only the server records and replicates spawns in this stub. In Godot, a
			// MultiplayerSpawner replicates from its own multiplayer authority, which is the
			// server only unless set otherwise.
			if (!IsServer()) return;
			Node parent = n.GetParent();
			MultiplayerSpawner spawner = spawners.FirstOrDefault(x => x.GetSpawnNode() == parent && x.Accepts(n));
			if (spawner == null) return;
			string spawner_path = spawner.GetPath().ToString(), name = n.Name.ToString();
			spawned[n] = (spawner_path, name);
			if (!Hosting) return;
			byte[] data = MultiplayerWire.Spawn(spawner_path, name, n.SceneFilePath);
			foreach (int id in peer.PeerIds.ToArray()) peer.Send(id, data);
		}

		void OnNodeRemoved(Node n)
		{
			if (n is MultiplayerSpawner s) spawners.Remove(s);
			if (!spawned.Remove(n, out var info) || !Hosting) return;
			byte[] data = MultiplayerWire.Spawn(info.spawner, info.name, "", MultiplayerWire.DESPAWN);
			foreach (int id in peer.PeerIds.ToArray()) peer.Send(id, data);
		}

		void Spawn(string spawner_path, string name, string scene_path)
		{
			MultiplayerSpawner s = tree?.Root?.GetNodeOrNull(spawner_path) as MultiplayerSpawner;
			Node parent = s?.GetSpawnNode();
			if (parent == null) { GD.PrintErr("spawn of '" + name + "': no spawner at " + spawner_path); return; }
			if (parent.GetNodeOrNull(name) != null) { GD.PrintErr("spawn of '" + name + "': a node of that name is already under " + parent.GetPath()); return; }
			PackedScene scene = GD.Load<PackedScene>(scene_path);
			if (scene == null) { GD.PrintErr("spawn of '" + name + "': no scene " + scene_path); return; }
			Node node = scene.Instantiate();
			node.Name = name;
			parent.AddChild(node, true);
			remote_spawns.Add(node);
			s.Emit(true, node);
		}

		/// <summary>On a client whose server is gone: the nodes that the server spawned go with it, as in Godot.</summary>
		void FreeRemotes()
		{
			foreach (Node n in remote_spawns)
				if (GodotObject.IsInstanceValid(n) && n.IsInsideTree()) n.QueueFree();
			remote_spawns.Clear();
		}

		#endregion

		static void Raise(Action handlers)
		{
			if (handlers == null) return;
			foreach (Action h in handlers.GetInvocationList())
				try { h(); } catch (Exception e) { GD.PrintErr(e.ToString()); }
		}

		static void Raise(Action<long> handlers, long id)
		{
			if (handlers == null) return;
			foreach (Action<long> h in handlers.GetInvocationList())
				try { h(id); } catch (Exception e) { GD.PrintErr(e.ToString()); }
		}
	}
}
