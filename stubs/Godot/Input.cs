// Stand-in for the Godot engine's C# API: a plain replacement, not the engine (see README).
using System.Collections.Generic;

namespace Godot
{
	/// <summary>
	/// Keys (the engine's codes).
	/// </summary>
	public enum Key : long
	{
		None = 0,
		Special = 4194304, Escape = 4194305, Tab = 4194306, Backtab = 4194307, Backspace = 4194308, Enter = 4194309,
		KpEnter = 4194310, Insert = 4194311, Delete = 4194312, Pause = 4194313, Print = 4194314, Sysreq = 4194315,
		Clear = 4194316, Home = 4194317, End = 4194318, Left = 4194319, Up = 4194320, Right = 4194321, Down = 4194322,
		Pageup = 4194323, Pagedown = 4194324, Shift = 4194325, Ctrl = 4194326, Meta = 4194327, Alt = 4194328,
		Capslock = 4194329, Numlock = 4194330, Scrolllock = 4194331,
		F1 = 4194332, F2 = 4194333, F3 = 4194334, F4 = 4194335, F5 = 4194336, F6 = 4194337, F7 = 4194338, F8 = 4194339,
		F9 = 4194340, F10 = 4194341, F11 = 4194342, F12 = 4194343,
		Space = 32, Exclam = 33, Quotedbl = 34, Numbersign = 35, Dollar = 36, Percent = 37, Ampersand = 38, Apostrophe = 39,
		Parenleft = 40, Parenright = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Key0 = 48, Key1 = 49, Key2 = 50, Key3 = 51, Key4 = 52, Key5 = 53, Key6 = 54, Key7 = 55, Key8 = 56, Key9 = 57,
		Colon = 58, Semicolon = 59, Less = 60, Equal = 61, Greater = 62, Question = 63, At = 64,
		A = 65, B = 66, C = 67, D = 68, E = 69, F = 70, G = 71, H = 72, I = 73, J = 74, K = 75, L = 76, M = 77,
		N = 78, O = 79, P = 80, Q = 81, R = 82, S = 83, T = 84, U = 85, V = 86, W = 87, X = 88, Y = 89, Z = 90,
		Bracketleft = 91, Backslash = 92, Bracketright = 93, Asciicircum = 94, Underscore = 95, Quoteleft = 96,
	}

	public enum MouseButton : long
	{
		None = 0, Left = 1, Right = 2, Middle = 3, WheelUp = 4, WheelDown = 5, WheelLeft = 6, WheelRight = 7, Xbutton1 = 8, Xbutton2 = 9,
	}

	public partial class InputEvent : Resource
	{
		public virtual bool IsPressed() => false;
	}

	public partial class InputEventMouse : InputEvent
	{
		public Vector2 Position { get; set; }
		public Vector2 GlobalPosition { get; set; }
	}

	public partial class InputEventMouseButton : InputEventMouse
	{
		public MouseButton ButtonIndex { get; set; }
		public bool Pressed { get; set; }
		public float Factor { get; set; } = 1f;
		public bool DoubleClick { get; set; }

		public override bool IsPressed() => Pressed;
	}

	public partial class InputEventKey : InputEvent
	{
		public Key Keycode { get; set; }
		public bool Pressed { get; set; }
		public bool Echo { get; set; }

		public override bool IsPressed() => Pressed;
	}

	/// <summary>
	/// The keyboard and the actions. An action's just pressed / just released holds until the end of
	/// the frame in which it happened (SceneTree.Iterate clears it).
	/// </summary>
	public static class Input
	{
		class ActionState
		{
			public bool pressed;
			public bool just_pressed;
			public bool just_released;
		}

		static readonly object gate = new object();
		static readonly HashSet<Key> keys = new HashSet<Key>();
		static readonly Dictionary<string, ActionState> actions = new Dictionary<string, ActionState>();
		static readonly List<InputEvent> queued = new List<InputEvent>();

		public static bool IsKeyPressed(Key keycode)
		{
			lock (gate) return keys.Contains(keycode);
		}

		public static bool IsActionPressed(string action, bool exactMatch = false)
		{
			lock (gate) return actions.TryGetValue(action, out ActionState state) && state.pressed;
		}

		public static bool IsActionJustPressed(string action, bool exactMatch = false)
		{
			lock (gate) return actions.TryGetValue(action, out ActionState state) && state.just_pressed;
		}

		public static bool IsActionJustReleased(string action, bool exactMatch = false)
		{
			lock (gate) return actions.TryGetValue(action, out ActionState state) && state.just_released;
		}

		public static void ActionPress(string action, float strength = 1f)
		{
			lock (gate)
			{
				if (!actions.TryGetValue(action, out ActionState state)) actions[action] = state = new ActionState();
				if (!state.pressed) state.just_pressed = true;
				state.pressed = true;
			}
		}

		public static void ActionRelease(string action)
		{
			lock (gate)
			{
				if (!actions.TryGetValue(action, out ActionState state)) actions[action] = state = new ActionState();
				if (state.pressed) state.just_released = true;
				state.pressed = false;
			}
		}

		/// <summary>
		/// Stand-in only: the key goes down (IsKeyPressed is true until ReleaseKey).
		/// </summary>
		public static void PressKey(Key key)
		{
			lock (gate) keys.Add(key);
		}

		/// <summary>
		/// Stand-in only: the key goes up.
		/// </summary>
		public static void ReleaseKey(Key key)
		{
			lock (gate) keys.Remove(key);
		}

		/// <summary>
		/// The event goes to every node's _Input at the start of the next frame. A key event also
		/// sets the key's state; a left / right mouse button event also presses or releases the
		/// actions mouse_left / mouse_right (the project's input map).
		/// </summary>
		public static void ParseInputEvent(InputEvent @event)
		{
			if (@event == null) return;
			lock (gate) queued.Add(@event);
		}

		internal static List<InputEvent> takeEvents()
		{
			lock (gate)
			{
				List<InputEvent> events = new List<InputEvent>(queued);
				queued.Clear();
				return events;
			}
		}

		internal static void apply(InputEvent @event)
		{
			if (@event is InputEventKey key)
			{
				if (key.Pressed) PressKey(key.Keycode);
				else ReleaseKey(key.Keycode);
			}
			else if (@event is InputEventMouseButton button)
			{
				string action = button.ButtonIndex == MouseButton.Left ? "mouse_left" : button.ButtonIndex == MouseButton.Right ? "mouse_right" : null;
				if (action == null) return;
				if (button.Pressed) ActionPress(action);
				else ActionRelease(action);
			}
		}

		internal static void endFrame()
		{
			lock (gate)
			{
				foreach (ActionState state in actions.Values)
				{
					state.just_pressed = false;
					state.just_released = false;
				}
			}
		}

		internal static void reset()
		{
			lock (gate)
			{
				keys.Clear();
				actions.Clear();
				queued.Clear();
			}
		}
	}
}
