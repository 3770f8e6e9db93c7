// Stand-in for the Godot engine's C# API: a plain replacement, not the engine (see README).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Godot
{
	/// <summary>
	/// The main loop. The program that stands in for the engine calls Iterate once a frame.
	/// </summary>
	public partial class SceneTree : GodotObject
	{
		/// <summary>
		/// The last tree made (stand-in only): QueueFree of a node outside any tree frees it at the
		/// end of this tree's next frame.
		/// </summary>
		public static SceneTree Current { get; private set; }

		public Window Root { get; }

		/// <summary>
		/// Set by Quit (stand-in only): the program ends its loop on it.
		/// </summary>
		public bool QuitRequested { get; private set; }

		public int ExitCode { get; private set; }

		/// <summary>
		/// Raised for every node entering the tree (after its _EnterTree) and leaving it (after its
		/// _ExitTree).
		/// </summary>
		public event Action<Node> NodeAdded;
		public event Action<Node> NodeRemoved;

		readonly GodotSynchronizationContext context = new GodotSynchronizationContext();
		readonly List<Node> delete_queue = new List<Node>();

		/// <summary>
		/// Implemented by the network part: reads what the peers sent, at the start of each frame.
		/// </summary>
		partial void PollNetwork();

		public SceneTree()
		{
			Current = this;
			System.Threading.SynchronizationContext.SetSynchronizationContext(context);
			Root = new Window();
			Root.Name = "root";
			Root.enterAsRoot(this);
		}

		public void Quit(int exitCode = -1)
		{
			if (exitCode >= 0) ExitCode = exitCode;
			QuitRequested = true;
		}

		internal void nodeAdded(Node node)
		{
			try { NodeAdded?.Invoke(node); } catch (Exception e) { GD.PrintErr(e.ToString()); }
		}

		internal void nodeRemoved(Node node)
		{
			try { NodeRemoved?.Invoke(node); } catch (Exception e) { GD.PrintErr(e.ToString()); }
		}

		internal void queueDelete(Node node)
		{
			lock (delete_queue) delete_queue.Add(node);
		}

		List<Node> snapshot()
		{
			List<Node> nodes = new List<Node>();
			Root.collect(nodes);
			return nodes;
		}

		bool live(Node node) => node.GetTree() == this && !node.is_freed && node.ready_notified;

		/// <summary>
		/// One frame: the network, the queued input to _Input, _PhysicsProcess and _Process (and the
		/// Timers) in tree order, the continuations of await, the deferred frees, then the end of
		/// the frame for Input's just pressed / released.
		/// </summary>
		public void Iterate(double delta)
		{
			System.Threading.SynchronizationContext.SetSynchronizationContext(context);

			try { PollNetwork(); } catch (Exception e) { GD.PrintErr(e.ToString()); }

			foreach (InputEvent input_event in Input.takeEvents())
			{
				Input.apply(input_event);
				foreach (Node node in snapshot())
				{
					if (!live(node)) continue;
					try { node._Input(input_event); } catch (Exception e) { GD.PrintErr(e.ToString()); }
				}
			}

			List<Node> nodes = snapshot();
			foreach (Node node in nodes)
			{
				if (!live(node)) continue;
				try { node._PhysicsProcess(delta); } catch (Exception e) { GD.PrintErr(e.ToString()); }
			}
			foreach (Node node in nodes)
			{
				if (!live(node)) continue;
				try { node.processInternal(delta); } catch (Exception e) { GD.PrintErr(e.ToString()); }
				if (!live(node)) continue;
				try { node._Process(delta); } catch (Exception e) { GD.PrintErr(e.ToString()); }
			}

			context.RunPending();
			flushDeletes();
			Input.endFrame();
		}

		void flushDeletes()
		{
			while (true)
			{
				Node[] queued;
				lock (delete_queue)
				{
					if (delete_queue.Count == 0) return;
					queued = delete_queue.ToArray();
					delete_queue.Clear();
				}
				foreach (Node node in queued)
				{
					try { node.Free(); } catch (Exception e) { GD.PrintErr(e.ToString()); }
				}
			}
		}

		/// <summary>
		/// Frees every node under Root (their _ExitTree runs) and what was queued for freeing, forgets
		/// the input state, and stops being Current: a test builds a scene, runs it, and frees it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			for (int i = Root.GetChildCount() - 1; i >= 0; i--)
			{
				Node child = Root.GetChild(i);
				try { child.Free(); } catch (Exception e) { GD.PrintErr(e.ToString()); }
			}
			flushDeletes();
			CloseNetwork();
			context.Clear();
			Input.reset();
			if (Current == this) Current = null;
			if (System.Threading.SynchronizationContext.Current == context) System.Threading.SynchronizationContext.SetSynchronizationContext(null);
		}

		public void Finish() => Dispose();
	}

	/// <summary>
	/// The main loop's synchronization context: what await posts runs on the loop thread, in the
	/// frame's continuation pass; an exception (as from an async void) is printed and the loop goes on.
	/// </summary>
	public sealed class GodotSynchronizationContext : System.Threading.SynchronizationContext
	{
		readonly ConcurrentQueue<(SendOrPostCallback callback, object state, ManualResetEventSlim done)> queue = new ConcurrentQueue<(SendOrPostCallback, object, ManualResetEventSlim)>();

		public override void Post(SendOrPostCallback d, object state)
		{
			queue.Enqueue((d, state, null));
		}

		public override void Send(SendOrPostCallback d, object state)
		{
			if (Current == this)
			{
				d(state);
				return;
			}
			using (ManualResetEventSlim done = new ManualResetEventSlim())
			{
				queue.Enqueue((d, state, done));
				done.Wait();
			}
		}

		public override System.Threading.SynchronizationContext CreateCopy() => this;

		/// <summary>
		/// Runs what was posted before this call (what those post runs at the next call).
		/// </summary>
		public void RunPending()
		{
			int count = queue.Count;
			for (int i = 0; i < count && queue.TryDequeue(out var item); i++)
			{
				try { item.callback(item.state); }
				catch (Exception e) { GD.PrintErr(e.ToString()); }
				finally { item.done?.Set(); }
			}
		}

		internal void Clear()
		{
			while (queue.TryDequeue(out var item)) item.done?.Set();
		}
	}

	/// <summary>
	/// A viewport: the mouse position in it, its visible rectangle and its current 3D camera.
	/// </summary>
	public partial class Viewport : Node
	{
		Vector2 mouse_position;
		internal Vector2I size = new Vector2I(1152, 648);
		internal Camera3D current_camera;

		public Vector2 GetMousePosition() => mouse_position;

		public void WarpMouse(Vector2 position)
		{
			mouse_position = position;
		}

		public Rect2 GetVisibleRect() => new Rect2(Vector2.Zero, new Vector2(size.X, size.Y));

		/// <summary>
		/// The camera made current last, or else the first camera in the tree below this viewport.
		/// </summary>
		public Camera3D GetCamera3D()
		{
			if (current_camera != null && GodotObject.IsInstanceValid(current_camera) && current_camera.IsInsideTree() && current_camera.GetViewport() == this)
				return current_camera;
			current_camera = null;
			List<Node> nodes = new List<Node>();
			collect(nodes);
			foreach (Node node in nodes)
				if (node is Camera3D camera && camera.GetViewport() == this) return current_camera = camera;
			return null;
		}
	}

	/// <summary>
	/// The window: the tree's Root.
	/// </summary>
	public partial class Window : Viewport
	{
		public Vector2I Size
		{
			get => size;
			set => size = value;
		}
	}

	/// <summary>
	/// Counts down during the process pass; Timeout when it reaches zero.
	/// </summary>
	public partial class Timer : Node
	{
		double time_left = -1;
		bool running;

		public double WaitTime { get; set; } = 1.0;
		public bool OneShot { get; set; }
		public bool Autostart { get; set; }
		public bool Paused { get; set; }

		public double TimeLeft => running && time_left > 0 ? time_left : 0;

		public event Action Timeout;

		public void Start(double timeSec = -1)
		{
			if (timeSec > 0) WaitTime = timeSec;
			if (!IsInsideTree())
			{
				GD.PushError("Timer was not added to the SceneTree. Either add it or set autostart to true.");
				return;
			}
			time_left = WaitTime;
			running = true;
		}

		public void Stop()
		{
			time_left = -1;
			running = false;
			Autostart = false;
		}

		public bool IsStopped() => TimeLeft <= 0;

		internal override void readyInternal()
		{
			if (Autostart)
			{
				Start();
				Autostart = false;
			}
		}

		internal override void processInternal(double delta)
		{
			if (!running || Paused) return;
			time_left -= delta;
			if (time_left >= 0) return;
			if (!OneShot) time_left += WaitTime;
			else Stop();
			Signals.raise(Timeout);
		}
	}
}
