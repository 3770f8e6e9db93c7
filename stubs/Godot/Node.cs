// Stand-in for the Godot engine's C# API: a plain replacement, not the engine (see README).
using System;
using System.Collections.Generic;
using System.Text;

namespace Godot
{
	/// <summary>
	/// The node tree as the engine keeps it: children with unique names, paths, and the lifecycle
	/// callbacks (_EnterTree parent first, _Ready children first and once, _ExitTree children first).
	/// </summary>
	public partial class Node : GodotObject
	{
		string name = "";
		Node parent;
		readonly List<Node> children = new List<Node>();
		SceneTree tree;
		bool ready_first = true;
		internal bool ready_notified;
		bool queued_for_deletion;

		/// <summary>
		/// Unique among its siblings: a clashing name gets a number appended ("Node2", "Node3").
		/// </summary>
		public string Name
		{
			get => name;
			set
			{
				string new_name = validName(value);
				if (parent == null)
				{
					name = new_name;
					return;
				}
				if (new_name == "") new_name = GetType().Name;
				name = parent.uniqueChildName(this, new_name);
			}
		}

		/// <summary>
		/// The path of the scene this node is the root of (set by PackedScene.Instantiate).
		/// </summary>
		public string SceneFilePath { get; set; } = "";

		public virtual void _EnterTree() { }
		public virtual void _ExitTree() { }
		public virtual void _Ready() { }
		public virtual void _Process(double delta) { }
		public virtual void _PhysicsProcess(double delta) { }
		public virtual void _Input(InputEvent @event) { }

		// What engine classes do on their own notifications (Timer, Camera3D).
		internal virtual void enterTreeInternal() { }
		internal virtual void exitTreeInternal() { }
		internal virtual void readyInternal() { }
		internal virtual void processInternal(double delta) { }

		static string validName(string value)
		{
			if (string.IsNullOrEmpty(value)) return "";
			StringBuilder text = new StringBuilder(value.Length);
			foreach (char c in value) text.Append(c == '.' || c == ':' || c == '@' || c == '/' || c == '"' || c == '%' ? '_' : c);
			return text.ToString();
		}

		Node childNamed(string child_name, Node except)
		{
			foreach (Node child in children)
				if (child != except && child.name == child_name) return child;
			return null;
		}

		string uniqueChildName(Node child, string wanted)
		{
			if (childNamed(wanted, child) == null) return wanted;
			int digits = 0;
			while (digits < wanted.Length && char.IsDigit(wanted[wanted.Length - 1 - digits])) digits++;
			string stem = wanted;
			long number = 2;
			if (digits > 0 && digits < 18)
			{
				stem = wanted.Substring(0, wanted.Length - digits);
				number = long.Parse(wanted.Substring(wanted.Length - digits)) + 1;
			}
			while (childNamed(stem + number, child) != null) number++;
			return stem + number;
		}

		/// <summary>
		/// Adds a child; into the tree when this node is in it (_EnterTree, then _Ready when this
		/// node is ready). The name is made unique among the siblings in either case.
		/// </summary>
		public void AddChild(Node node, bool forceReadableName = false)
		{
			if (node == null) { GD.PushError("AddChild: the child is null."); return; }
			if (node == this) { GD.PushError("AddChild: can't add a node as a child of itself."); return; }
			if (node.is_freed || is_freed) { GD.PushError("AddChild: the node was freed."); return; }
			if (node.parent != null)
			{
				GD.PushError("Can't add child '" + node.name + "' to '" + name + "', already has a parent '" + node.parent.name + "'.");
				return;
			}
			for (Node ancestor = parent; ancestor != null; ancestor = ancestor.parent)
				if (ancestor == node) { GD.PushError("AddChild: can't add an ancestor as a child."); return; }
			node.name = uniqueChildName(node, node.name == "" ? node.GetType().Name : node.name);
			children.Add(node);
			node.parent = this;
			if (tree != null && node.tree == null)
			{
				node.propagateEnterTree(tree);
				if (ready_notified) node.propagateReady();
			}
		}

		public void RemoveChild(Node node)
		{
			if (node == null || node.parent != this)
			{
				GD.PushError("RemoveChild: the node is not a child of '" + name + "'.");
				return;
			}
			if (node.tree != null) node.propagateExitTree();
			children.Remove(node);
			node.parent = null;
		}

		void propagateEnterTree(SceneTree _tree)
		{
			tree = _tree;
			try { enterTreeInternal(); } catch (Exception e) { GD.PrintErr(e.ToString()); }
			try { _EnterTree(); } catch (Exception e) { GD.PrintErr(e.ToString()); }
			if (tree != _tree) return;
			_tree.nodeAdded(this);
			foreach (Node child in children.ToArray())
				if (child.parent == this && child.tree == null && tree != null) child.propagateEnterTree(_tree);
		}

		void propagateReady()
		{
			ready_notified = true;
			for (int i = 0; i < children.Count; i++)
			{
				Node child = children[i];
				if (child.tree != null && !child.ready_notified) child.propagateReady();
			}
			if (ready_first && tree != null)
			{
				ready_first = false;
				try { _Ready(); } catch (Exception e) { GD.PrintErr(e.ToString()); }
				try { readyInternal(); } catch (Exception e) { GD.PrintErr(e.ToString()); }
			}
		}

		void propagateExitTree()
		{
			for (int i = children.Count - 1; i >= 0; i--)
			{
				if (i >= children.Count) continue;
				Node child = children[i];
				if (child.tree != null) child.propagateExitTree();
			}
			try { _ExitTree(); } catch (Exception e) { GD.PrintErr(e.ToString()); }
			try { exitTreeInternal(); } catch (Exception e) { GD.PrintErr(e.ToString()); }
			SceneTree old = tree;
			old?.nodeRemoved(this);
			ready_notified = false;
			tree = null;
		}

		/// <summary>
		/// Puts the root of a tree into it (SceneTree's Root).
		/// </summary>
		internal void enterAsRoot(SceneTree _tree)
		{
			propagateEnterTree(_tree);
			propagateReady();
		}

		/// <summary>
		/// Frees now: leaves the tree (_ExitTree children first), then frees the children.
		/// </summary>
		public override void Free()
		{
			if (is_freed) return;
			if (parent != null) parent.RemoveChild(this);
			else if (tree != null) propagateExitTree();
			while (children.Count > 0)
			{
				Node child = children[children.Count - 1];
				child.Free();
				if (children.Count > 0 && children[children.Count - 1] == child) children.RemoveAt(children.Count - 1);
			}
			base.Free();
		}

		/// <summary>
		/// Frees the node at the end of the current frame (of its tree, or of the current tree when
		/// it is not in one).
		/// </summary>
		public void QueueFree()
		{
			if (is_freed || queued_for_deletion) return;
			SceneTree target = tree ?? SceneTree.Current;
			if (target == null) return;
			queued_for_deletion = true;
			target.queueDelete(this);
		}

		public bool IsQueuedForDeletion() => queued_for_deletion;

		public SceneTree GetTree() => tree;

		public bool IsInsideTree() => tree != null;

		public bool IsNodeReady() => ready_notified;

		/// <summary>
		/// The nearest viewport above (or this node), which is the tree's Root.
		/// </summary>
		public Viewport GetViewport()
		{
			if (tree == null) return null;
			for (Node node = this; node != null; node = node.parent)
				if (node is Viewport viewport) return viewport;
			return tree.Root;
		}

		public Node GetParent() => parent;

		public T GetParent<T>() where T : class => (T)(object)parent;

		public T GetParentOrNull<T>() where T : class => parent as T;

		public int GetChildCount() => children.Count;

		public Node GetChild(int idx)
		{
			if (idx < 0) idx += children.Count;
			if (idx < 0 || idx >= children.Count)
			{
				GD.PushError("GetChild: index " + idx + " out of range (" + children.Count + " children).");
				return null;
			}
			return children[idx];
		}

		public T GetChild<T>(int idx) where T : class => (T)(object)GetChild(idx);

		public Godot.Collections.Array<Node> GetChildren() => new Godot.Collections.Array<Node>(children);

		public int GetIndex() => parent == null ? -1 : parent.children.IndexOf(this);

		/// <summary>
		/// The absolute path, "/root/Main/Bridge"; empty and an error when not in the tree.
		/// </summary>
		public string GetPath()
		{
			if (tree == null)
			{
				GD.PushError("Cannot get path of node '" + name + "' as it is not in a scene tree.");
				return "";
			}
			List<string> names = new List<string>();
			for (Node node = this; node != null; node = node.parent) names.Add(node.name);
			names.Reverse();
			return "/" + string.Join("/", names);
		}

		/// <summary>
		/// A node by path: absolute ("/root/...") or relative to this node ("..", "." and names).
		/// </summary>
		public Node GetNodeOrNull(string path)
		{
			if (path == null) return null;
			Node current = this;
			string[] parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
			int start = 0;
			if (path.StartsWith("/"))
			{
				if (tree == null) return null;
				if (parts.Length == 0 || parts[0] != tree.Root.name) return null;
				current = tree.Root;
				start = 1;
			}
			for (int i = start; i < parts.Length && current != null; i++)
			{
				string part = parts[i];
				if (part == ".") continue;
				if (part == "..") { current = current.parent; continue; }
				current = current.childNamed(part, null);
			}
			return current;
		}

		public T GetNodeOrNull<T>(string path) where T : class => GetNodeOrNull(path) as T;

		public Node GetNode(string path)
		{
			Node node = GetNodeOrNull(path);
			if (node == null) GD.PushError("Node not found: \"" + path + "\" (relative to \"" + (tree != null ? GetPath() : name) + "\").");
			return node;
		}

		public T GetNode<T>(string path) where T : class => (T)(object)GetNode(path);

		public bool HasNode(string path) => GetNodeOrNull(path) != null;

		/// <summary>
		/// This node and every node below it, parents before children, in child order.
		/// </summary>
		internal void collect(List<Node> into)
		{
			into.Add(this);
			foreach (Node child in children) child.collect(into);
		}

		public override string ToString() => name + ":" + base.ToString();
	}
}
