// Stand-in for the Godot engine's C# API: a plain replacement, not the engine (see README).
using System;
using System.Collections.Generic;

namespace Godot
{
	/// <summary>
	/// A node that the server adds under SpawnPath (empty: this spawner's parent), made from a
	/// PackedScene (in the spawnable list, when the list is not empty), appears on every client
	/// with its name, and goes when the server's leaves the tree. The MultiplayerApi does the work.
	/// </summary>
	public partial class MultiplayerSpawner : Node
	{
		public string SpawnPath { get; set; } = "";
		readonly List<string> scenes = new List<string>();

		/// <summary>On a client: a node made from the server's message (after it entered the tree), or one about to go.</summary>
		public event Action<Node> Spawned;
		public event Action<Node> Despawned;

		public void AddSpawnableScene(string path) => scenes.Add(path);
		public int GetSpawnableSceneCount() => scenes.Count;
		public string GetSpawnableScene(int index) => scenes[index];
		public void ClearSpawnableScenes() => scenes.Clear();

		internal Node GetSpawnNode() => string.IsNullOrEmpty(SpawnPath) || SpawnPath == ".." ? GetParent() : GetNodeOrNull(SpawnPath);

		internal bool Accepts(Node node) => node is not MultiplayerSpawner && !string.IsNullOrEmpty(node.SceneFilePath)
			&& (scenes.Count == 0 || scenes.Contains(node.SceneFilePath));

		internal void Emit(bool spawned, Node node)
		{
			Action<Node> handlers = spawned ? Spawned : Despawned;
			if (handlers == null) return;
			foreach (Action<Node> h in handlers.GetInvocationList())
				try { h(node); } catch (Exception e) { GD.PrintErr(e.ToString()); }
		}
	}
}
