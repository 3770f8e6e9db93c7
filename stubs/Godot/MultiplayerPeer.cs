// Stand-in for the Godot engine's C# API: a plain replacement, not the engine (see README).
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Godot
{
	public abstract class MultiplayerPeer : GodotObject
	{
		public const long TargetPeerBroadcast = 0;
		public const long TargetPeerServer = 1;
		public enum ConnectionStatus { Disconnected, Connecting, Connected }
		public enum TransferModeEnum { Unreliable, UnreliableOrdered, Reliable }

		internal MultiplayerApi api;
		public abstract void DisconnectPeer(int peer, bool force = false);
		public abstract void Close();
		public abstract int GetUniqueId();
		public abstract ConnectionStatus GetConnectionStatus();
		internal abstract bool IsServerPeer { get; }
		/// <summary>The remote peers: a server's clients; for a client, 1 and the other clients.</summary>
		internal abstract IEnumerable<int> PeerIds { get; }
		/// <summary>Sends a message to one peer (a client sends everything to the server).</summary>
		internal abstract void Send(int to, byte[] data);
		internal abstract void Poll(MultiplayerApi api);
	}

	/// <summary>
	/// In place of ENet: TCP on this machine, one ordered stream per connection. Threads read the
	/// sockets into a queue; Poll (the main thread, once a frame) handles it.
	/// </summary>
	public class ENetMultiplayerPeer : MultiplayerPeer
	{
		sealed class Conn
		{
			public readonly TcpClient tcp;
			public readonly int session;
			public int id;
			int closing;
			public Conn(TcpClient tcp, int session) { this.tcp = tcp; this.session = session; tcp.NoDelay = true; }

			public void Send(byte[] data)
			{
				byte[] frame = new byte[4 + data.Length];
				BinaryPrimitives.WriteInt32LittleEndian(frame, data.Length);
				Buffer.BlockCopy(data, 0, frame, 4, data.Length);
				lock (this)
				{
					try { tcp.GetStream().Write(frame, 0, frame.Length); }
					catch (Exception) { Close(); }
				}
			}

			/// <summary>Ends the sending side (what was sent still arrives), then closes.</summary>
			public void Close()
			{
				if (Interlocked.Exchange(ref closing, 1) == 1) return;
				try { tcp.Client.Shutdown(SocketShutdown.Send); } catch (Exception) { }
				Task.Delay(2000).ContinueWith(_ => tcp.Close(), TaskScheduler.Default);
			}
		}

		const int max_frame = 256 << 20;
		readonly ConcurrentQueue<(int session, Conn conn, byte[] data)> inbox = new ConcurrentQueue<(int, Conn, byte[])>();
		int session;
		ConnectionStatus status;
		bool server;
		int unique_id, max_clients;
		TcpListener listener;
		Conn server_conn;
		readonly Dictionary<int, Conn> clients = new Dictionary<int, Conn>();
		readonly List<int> others = new List<int>();

		/// <summary>Hosts on 127.0.0.1:port. CantCreate when the port is taken.</summary>
		public Error CreateServer(int port, int maxClients = 32)
		{
			if (status != ConnectionStatus.Disconnected) { GD.PrintErr("The multiplayer instance is already active."); return Error.AlreadyInUse; }
			// Only the loopback address is bound, so peers on other machines can't connect.
			// Godot's ENet server listens on every address by default.
			TcpListener l = new TcpListener(IPAddress.Loopback, port);
			try
			{
				// SO_REUSEADDR alone, so that the port can be hosted again at once (its closed connections
				// linger) and a port that another listener holds stays refused: .NET's ReuseAddress also
				// sets SO_REUSEPORT on Unix, which would let two servers share the port.
				if (OperatingSystem.IsLinux()) l.Server.SetRawSocketOption(1, 2, BitConverter.GetBytes(1));
				else if (OperatingSystem.IsMacOS() || OperatingSystem.IsFreeBSD()) l.Server.SetRawSocketOption(0xffff, 4, BitConverter.GetBytes(1));
				l.Start();
			}
			catch (SocketException e)
			{
				l.Server.Dispose();
				GD.PrintErr("Couldn't create an ENet multiplayer server on port " + port + ": " + e.Message);
				return Error.CantCreate;
			}
			int s = Interlocked.Increment(ref session);
			listener = l; server = true; unique_id = 1; max_clients = maxClients; status = ConnectionStatus.Connected;
			new Thread(() =>
			{
				while (true)
				{
					TcpClient t;
					try { t = l.AcceptTcpClient(); } catch (Exception) { return; }
					Read(new Conn(t, s));
				}
			}) { IsBackground = true, Name = "network accept" }.Start();
			return Error.Ok;
		}

		/// <summary>Starts connecting to address:port; ConnectedToServer or ConnectionFailed follows in a later frame.</summary>
		public Error CreateClient(string address, int port)
		{
			if (status != ConnectionStatus.Disconnected) { GD.PrintErr("The multiplayer instance is already active."); return Error.AlreadyInUse; }
			int s = Interlocked.Increment(ref session);
			server = false; unique_id = Random.Shared.Next(2, int.MaxValue); status = ConnectionStatus.Connecting;
			int id = unique_id;
			Task.Run(() =>
			{
				try
				{
					IPAddress ip = address == "localhost" || string.IsNullOrEmpty(address) ? IPAddress.Loopback
						: IPAddress.TryParse(address, out IPAddress parsed) ? parsed
						: Dns.GetHostAddresses(address).First(a => a.AddressFamily == AddressFamily.InterNetwork);
					TcpClient t = new TcpClient(ip.AddressFamily);
					if (!t.ConnectAsync(ip, port).Wait(5000)) { t.Close(); throw new TimeoutException(); }
					Conn c = new Conn(t, s);
					c.Send(MultiplayerWire.Ids(MultiplayerWire.HELLO, new[] { id }));
					if (s != Volatile.Read(ref session)) { c.Close(); return; }
					server_conn = c;
					Read(c);
				}
				catch (Exception) { inbox.Enqueue((s, null, null)); }
			});
			return Error.Ok;
		}

		void Read(Conn c) => new Thread(() =>
		{
			try
			{
				using BinaryReader r = new BinaryReader(c.tcp.GetStream());
				while (true)
				{
					int n = r.ReadInt32();
					if (n <= 0 || n > max_frame) break;
					byte[] data = r.ReadBytes(n);
					if (data.Length < n) break;
					inbox.Enqueue((c.session, c, data));
				}
			}
			catch (Exception) { }
			c.Close();
			inbox.Enqueue((c.session, c, null));
		}) { IsBackground = true, Name = "network read" }.Start();

		public override void Close()
		{
			Interlocked.Increment(ref session);
			listener?.Stop();
			listener = null;
			server_conn?.Close();
			server_conn = null;
			foreach (Conn c in clients.Values) c.Close();
			clients.Clear();
			others.Clear();
			inbox.Clear();
			status = ConnectionStatus.Disconnected;
		}

		/// <summary>
		/// The force flag is ignored: the connection always ends by shutting down its sending side,
		/// so data already sent still arrives. In Godot, force drops the peer at once without
		/// flushing queued messages.
		/// </summary>
		public override void DisconnectPeer(int peer, bool force = false)
		{
			Conn c = server ? (clients.TryGetValue(peer, out Conn found) ? found : null) : (peer == 1 ? server_conn : null);
			if (c == null) { GD.PrintErr("DisconnectPeer: no peer " + peer); return; }
			c.Close();
			inbox.Enqueue((c.session, c, null));
		}

		public override int GetUniqueId() => unique_id;
		public override ConnectionStatus GetConnectionStatus() => status;
		internal override bool IsServerPeer => server;
		internal override IEnumerable<int> PeerIds => server ? clients.Keys : status == ConnectionStatus.Connected ? others.Prepend(1) : Enumerable.Empty<int>();

		internal override void Send(int to, byte[] data)
		{
			Conn c = server ? (clients.TryGetValue(to, out Conn found) ? found : null) : server_conn;
			c?.Send(data);
		}

		internal override void Poll(MultiplayerApi api)
		{
			int s = session;
			// Handlers may close or replace this peer: then the session changes and the rest is dropped.
			while (s == session && inbox.TryDequeue(out var e))
			{
				if (e.session != s) continue;
				if (server) PollServer(api, e.conn, e.data);
				else PollClient(api, e.conn, e.data);
			}
		}

		void PollServer(MultiplayerApi api, Conn c, byte[] data)
		{
			if (data == null)
			{
				if (c.id == 0 || !clients.TryGetValue(c.id, out Conn known) || known != c) return;
				clients.Remove(c.id);
				byte[] left = MultiplayerWire.Ids(MultiplayerWire.LEFT, new[] { c.id });
				foreach (Conn other in clients.Values) other.Send(left);
				api.OnPeerLeft(c.id);
			}
			else if (c.id == 0)
			{
				int id = data[0] == MultiplayerWire.HELLO ? MultiplayerWire.ReadIds(data)[0] : 0;
				if (id < 2 || clients.ContainsKey(id) || clients.Count >= max_clients) { c.Close(); return; }
				c.id = id;
				c.Send(MultiplayerWire.Ids(MultiplayerWire.WELCOME, clients.Keys));
				byte[] joined = MultiplayerWire.Ids(MultiplayerWire.JOINED, new[] { id });
				foreach (Conn other in clients.Values) other.Send(joined);
				clients[id] = c;
				api.OnPeerJoined(id);
			}
			else if (data[0] < MultiplayerWire.HELLO && clients.TryGetValue(c.id, out Conn known) && known == c) api.OnPacket(c.id, data);
		}

		void PollClient(MultiplayerApi api, Conn c, byte[] data)
		{
			if (data == null)
			{
				if (c != null && c != server_conn) return;
				ConnectionStatus was = status;
				Close();
				if (was == ConnectionStatus.Connecting) api.OnConnectionFailed();
				else api.OnServerLost();
				return;
			}
			switch (data[0])
			{
				case MultiplayerWire.WELCOME:
					status = ConnectionStatus.Connected;
					others.Clear();
					others.AddRange(MultiplayerWire.ReadIds(data));
					api.OnPeerJoined(1);
					foreach (int id in others.ToArray()) api.OnPeerJoined(id);
					api.OnConnected();
					break;
				case MultiplayerWire.JOINED:
					int joined = MultiplayerWire.ReadIds(data)[0];
					others.Add(joined);
					api.OnPeerJoined(joined);
					break;
				case MultiplayerWire.LEFT:
					int left = MultiplayerWire.ReadIds(data)[0];
					if (others.Remove(left)) api.OnPeerLeft(left);
					break;
				default:
					if (status == ConnectionStatus.Connected) api.OnPacket(1, data);
					break;
			}
		}
	}
}
