// Stand-in for the Godot engine's C# API: a plain replacement, not the engine (see README).
using System;
using System.Collections.Generic;

namespace Godot
{
	/// <summary>Marks a method that peers may call through Rpc/RpcId.</summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class RpcAttribute : Attribute
	{
		public MultiplayerApi.RpcMode Mode { get; }
		public bool CallLocal { get; set; }
		public MultiplayerPeer.TransferModeEnum TransferMode { get; set; } = MultiplayerPeer.TransferModeEnum.Reliable;
		public int TransferChannel { get; set; }
		public RpcAttribute(MultiplayerApi.RpcMode mode = MultiplayerApi.RpcMode.Authority) { Mode = mode; }
	}

	public partial class SceneTree
	{
		MultiplayerApi multiplayer;
		/// <summary>The tree's one MultiplayerApi, made on first use.</summary>
		public MultiplayerApi Multiplayer => multiplayer ??= new MultiplayerApi(this);
		partial void PollNetwork() { multiplayer?.Poll(); }
		/// <summary>For Dispose: closes the tree's connections and frees its port.</summary>
		partial void CloseNetwork();
		partial void CloseNetwork() { multiplayer?.MultiplayerPeer?.Close(); }
	}

	public partial class Node
	{
		int multiplayer_authority; // 0: not set here, so the parent's

		/// <summary>The tree's MultiplayerApi (outside a tree: the last tree's).</summary>
		public MultiplayerApi Multiplayer => GetTree()?.Multiplayer ?? MultiplayerApi.last ?? new MultiplayerApi(null);

		/// <summary>Calls the [Rpc] method on every other peer (and here too if CallLocal).</summary>
		public Error Rpc(string method, params object[] args) => Multiplayer.SendRpc(this, MultiplayerPeer.TargetPeerBroadcast, method, args);

		/// <summary>Calls the [Rpc] method on one peer (0: all, negative: all but that one).</summary>
		public Error RpcId(long peerId, string method, params object[] args) => Multiplayer.SendRpc(this, peerId, method, args);

		public int GetMultiplayerAuthority()
		{
			for (Node n = this; n != null; n = n.GetParent())
				if (n.multiplayer_authority != 0) return n.multiplayer_authority;
			return 1;
		}

		public void SetMultiplayerAuthority(int id, bool recursive = true)
		{
			multiplayer_authority = id;
			if (recursive)
				foreach (Node child in GetChildren()) child.SetMultiplayerAuthority(id, true);
		}

		public bool IsMultiplayerAuthority() => GetMultiplayerAuthority() == Multiplayer.GetUniqueId();
	}
}
