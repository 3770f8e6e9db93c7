// Stand-in for the Godot engine's C# API: a plain replacement, not the engine (see README).
using System;
using System.Collections.Generic;

namespace Godot
{
	/// <summary>
	/// A 2D item: visibility (through its CanvasItem parents) and modulation. Nothing is drawn.
	/// </summary>
	public partial class CanvasItem : Node
	{
		public bool Visible { get; set; } = true;
		public Color Modulate { get; set; } = new Color(1, 1, 1);

		public void Show() => Visible = true;

		public void Hide() => Visible = false;

		/// <summary>
		/// Visible itself and through every CanvasItem parent, and in the tree.
		/// </summary>
		public bool IsVisibleInTree()
		{
			if (!IsInsideTree()) return false;
			for (Node node = this; node is CanvasItem item; node = node.GetParent())
				if (!item.Visible) return false;
			return true;
		}

		/// <summary>
		/// The position on the canvas: the sum of the positions up the CanvasItem parents
		/// (rotation and scale are not kept).
		/// </summary>
		internal Vector2 canvasPosition()
		{
			Vector2 sum = Vector2.Zero;
			for (Node node = this; node is CanvasItem; node = node.GetParent())
			{
				if (node is Control control) sum += control.Position;
				else if (node is Node2D node2D) sum += node2D.Position;
			}
			return sum;
		}
	}

	public partial class Node2D : CanvasItem
	{
		public Vector2 Position { get; set; }

		public Vector2 GlobalPosition
		{
			get => canvasPosition();
			set => Position += value - canvasPosition();
		}
	}

	public partial class CanvasGroup : Node2D
	{
	}

	/// <summary>
	/// A UI element: its rectangle and the mouse signals (raised by the stand-in's program).
	/// </summary>
	public partial class Control : CanvasItem
	{
		public Vector2 Position { get; set; }
		public Vector2 Size { get; set; }

		public Vector2 GlobalPosition
		{
			get => canvasPosition();
			set => Position += value - canvasPosition();
		}

		public Rect2 GetGlobalRect() => new Rect2(GlobalPosition, Size);

		public event Action MouseEntered;
		public event Action MouseExited;

		/// <summary>
		/// Stand-in only: raises MouseEntered as the pointer entering the control would.
		/// </summary>
		public void EmitSignalMouseEntered() => Signals.raise(MouseEntered);

		/// <summary>
		/// Stand-in only: raises MouseExited as the pointer leaving the control would.
		/// </summary>
		public void EmitSignalMouseExited() => Signals.raise(MouseExited);
	}

	/// <summary>
	/// Raises the stand-in's signals as the engine does: an exception in a handler is printed and
	/// the rest goes on.
	/// </summary>
	static class Signals
	{
		public static void raise(Action handlers)
		{
			if (handlers == null) return;
			foreach (Action handler in handlers.GetInvocationList())
			{
				try { handler(); } catch (Exception e) { GD.PrintErr(e.ToString()); }
			}
		}

		public static void raise<T>(Delegate handlers, T argument)
		{
			if (handlers == null) return;
			foreach (Delegate handler in handlers.GetInvocationList())
			{
				try { handler.DynamicInvoke(argument); }
				catch (System.Reflection.TargetInvocationException e) { GD.PrintErr((e.InnerException ?? e).ToString()); }
				catch (Exception e) { GD.PrintErr(e.ToString()); }
			}
		}
	}

	public partial class Label : Control
	{
		public string Text { get; set; } = "";
	}

	public partial class ColorRect : Control
	{
		public Color Color { get; set; } = new Color(1, 1, 1);
	}

	public partial class TextureRect : Control
	{
		public enum ExpandModeEnum { KeepSize = 0, IgnoreSize = 1, FitWidth = 2, FitWidthProportional = 3, FitHeight = 4, FitHeightProportional = 5 }
		public enum StretchModeEnum { Scale = 0, Tile = 1, Keep = 2, KeepCentered = 3, KeepAspect = 4, KeepAspectCentered = 5, KeepAspectCovered = 6 }

		public Texture2D Texture { get; set; }
		public ExpandModeEnum ExpandMode { get; set; }
		public StretchModeEnum StretchMode { get; set; }
	}

	/// <summary>
	/// A button: Pressed is raised by the stand-in's program through EmitSignalPressed (a click).
	/// </summary>
	public partial class BaseButton : Control
	{
		public bool Disabled { get; set; }
		public bool ToggleMode { get; set; }
		public bool ButtonPressed { get; set; }

		public event Action Pressed;

		/// <summary>
		/// Stand-in only: what a click does, a toggle button flips ButtonPressed, then Pressed is
		/// raised (each handler's exception printed).
		/// </summary>
		public void EmitSignalPressed()
		{
			if (ToggleMode) ButtonPressed = !ButtonPressed;
			Signals.raise(Pressed);
		}
	}

	public partial class Button : BaseButton
	{
		public string Text { get; set; } = "";
	}

	public partial class CheckBox : Button
	{
		public CheckBox()
		{
			ToggleMode = true;
		}
	}

	public partial class TextureButton : BaseButton
	{
		public enum StretchModeEnum { Scale = 0, Tile = 1, Keep = 2, KeepCentered = 3, KeepAspect = 4, KeepAspectCentered = 5, KeepAspectCovered = 6 }

		public Texture2D TextureNormal { get; set; }
		public bool IgnoreTextureSize { get; set; }
		public StretchModeEnum StretchMode { get; set; }
	}

	/// <summary>
	/// A choice of items; Text shows the selected one.
	/// </summary>
	public partial class OptionButton : Button
	{
		readonly List<(string text, int id)> items = new List<(string, int)>();
		int selected = -1;

		public delegate void ItemSelectedEventHandler(long index);
		public event ItemSelectedEventHandler ItemSelected;

		public int ItemCount => items.Count;

		public int Selected
		{
			get => selected;
			set => Select(value);
		}

		/// <summary>
		/// Adds an item (its id the index when -1); the first item is selected.
		/// </summary>
		public void AddItem(string label, int id = -1)
		{
			items.Add((label, id < 0 ? items.Count : id));
			if (items.Count == 1) Select(0);
		}

		public void Clear()
		{
			items.Clear();
			selected = -1;
			Text = "";
		}

		public void Select(int idx)
		{
			if (idx < -1 || idx >= items.Count)
			{
				GD.PushError("OptionButton.Select: index " + idx + " out of range (" + items.Count + " items).");
				return;
			}
			selected = idx;
			Text = idx < 0 ? "" : items[idx].text;
		}

		public string GetItemText(int idx) => idx >= 0 && idx < items.Count ? items[idx].text : "";

		public void SetItemText(int idx, string text)
		{
			if (idx < 0 || idx >= items.Count) return;
			items[idx] = (text, items[idx].id);
			if (idx == selected) Text = text;
		}

		public int GetItemId(int idx) => idx >= 0 && idx < items.Count ? items[idx].id : -1;

		public int GetSelectedId() => GetItemId(selected);

		/// <summary>
		/// Stand-in only: raises ItemSelected as choosing an item would (after Select).
		/// </summary>
		public void EmitSignalItemSelected(long index) => Signals.raise(ItemSelected, index);
	}

	/// <summary>
	/// A text field: TextSubmitted is raised by the stand-in's program (Enter).
	/// </summary>
	public partial class LineEdit : Control
	{
		public string Text { get; set; } = "";

		public delegate void TextSubmittedEventHandler(string newText);
		public event TextSubmittedEventHandler TextSubmitted;

		/// <summary>
		/// Stand-in only: raises TextSubmitted as pressing Enter in the field would.
		/// </summary>
		public void EmitSignalTextSubmitted(string newText) => Signals.raise(TextSubmitted, newText);
	}

	/// <summary>
	/// A value between MinValue and MaxValue (kept within them).
	/// </summary>
	public partial class Range : Control
	{
		double value;

		public double MinValue { get; set; } = 0;
		public double MaxValue { get; set; } = 100;

		public double Value
		{
			get => value;
			set => this.value = Math.Max(MinValue, Math.Min(MaxValue, value));
		}
	}

	public partial class TextureProgressBar : Range
	{
		public Color TintProgress { get; set; } = new Color(1, 1, 1);
	}
}
