// The engine's part: the typed commands that stand in for the mouse, keyboard and screen.
using Godot;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public static class Commands
{
	/// <summary>
	/// Runs one command; returns the seconds to wait before the next one.
	/// </summary>
	public static double run(SceneTree _tree, string _line)
	{
		string[] words = _line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0 || words[0].StartsWith("#")) return 0;
		Console.WriteLine("> " + _line.Trim());
		switch (words[0])
		{
			case "press":
				if (find<BaseButton>(_tree, words[1]) is BaseButton button && !button.Disabled) button.EmitSignalPressed();
				else Console.WriteLine("no visible button " + words[1]);
				return 0;
			case "key":
				Key key = Enum.Parse<Key>(words[1], true);
				Input.PressKey(key);
				_tree.Iterate(1.0 / 60.0);
				_tree.Iterate(1.0 / 60.0);
				Input.ReleaseKey(key);
				return 0;
			case "type":
				if (find<LineEdit>(_tree, words[1]) is LineEdit line_edit)
				{
					line_edit.Text = words.Length > 2 ? words[2] : "";
					line_edit.EmitSignalTextSubmitted(line_edit.Text);
				}
				else Console.WriteLine("no visible text field " + words[1]);
				return 0;
			case "select":
				if (find<OptionButton>(_tree, words[1]) is OptionButton option_button)
				{
					option_button.Select(int.Parse(words[2]));
					option_button.EmitSignalItemSelected(int.Parse(words[2]));
				}
				else Console.WriteLine("no visible option button " + words[1]);
				return 0;
			case "click":
				if (words.Length > 2)
					_tree.Root.WarpMouse(new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture)));
				Input.ActionPress("mouse_left");
				_tree.Iterate(1.0 / 60.0);
				Input.ActionRelease("mouse_left");
				return 0;
			case "wait":
				return double.Parse(words[1], CultureInfo.InvariantCulture);
			case "screen":
				Console.Write(screen(_tree));
				return 0;
			case "quit":
				_tree.Quit();
				return 0;
			default:
				Console.WriteLine("commands: press NAME, click X Y, key KEY, type NAME TEXT, select NAME INDEX, wait SECONDS, screen, quit");
				return 0;
		}
	}

	static T find<T>(SceneTree _tree, string _name) where T : Control
	{
		return visible(_tree.Root).OfType<T>().FirstOrDefault(x => x.Name == _name);
	}

	static IEnumerable<Node> visible(Node _node)
	{
		if (_node is CanvasItem canvas_item && !canvas_item.Visible) yield break;
		if (_node is Node3D node3D && !node3D.Visible) yield break;
		yield return _node;
		foreach (Node child in _node.GetChildren())
			foreach (Node n in visible(child)) yield return n;
	}

	/// <summary>
	/// What is visible: each panel's labels and buttons.
	/// </summary>
	public static string screen(SceneTree _tree)
	{
		System.Text.StringBuilder text = new System.Text.StringBuilder();
		foreach (Node node in visible(_tree.Root))
		{
			if (node is BaseButton button)
				text.Append("  [" + node.Name + "]" + (button is Button b && b.Text != node.Name ? " " + b.Text : "") + (button.Disabled ? " (disabled)" : "") + "\n");
			else if (node is Label label)
				text.Append("  " + node.Name + ": " + label.Text + "\n");
			else if (node is LineEdit line_edit)
				text.Append("  " + node.Name + " <" + line_edit.Text + ">\n");
			else if (node is Control && node.GetParent() is not Control)
				text.Append(node.Name + "\n");
		}
		if (SBMFR_Tile.all_instances_as_SBMFR.Count > 0) text.Append("Board\n");
		foreach (SBMFR_Tile tile in SBMFR_Tile.all_instances_as_SBMFR)
			text.Append("  " + tile.tile_name.value + ": " + (tile.my_Team_ID.value < 0 ? "neutral" : "team " + tile.my_Team_ID.value) + ", " + tile.n_troops.value + " troops"
				+ (tile.has_capital.value ? ", capital" : "") + (tile.has_warlord.value ? ", warlord" : "") + (tile.has_blizard.value ? ", blizzard" : "")
				+ (tile.has_stable_portal.value ? ", portal" : "") + (tile.has_flag.value ? ", flag" : "") + "\n");
		return text.ToString();
	}
}
