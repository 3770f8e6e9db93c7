// The engine's part: the typed commands that stand in for the mouse, keyboard and screen.
using Godot;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

/// <summary>
/// Acts out text commands on the running scene tree, through Godot's Input or the controls' own
/// signals. Where a press must be seen before its release, the command ticks the tree by 1/60 s.
/// </summary>
public static class Commands
{
	/// <summary>
	/// Runs one command; returns the seconds to wait before the next one.
	/// </summary>
	public static double run(SceneTree _tree, string _line)
	{
		// a command without its word, or with one it can't read, is as an unknown command
		try { return command(_tree, _line); }
		catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException) { Console.WriteLine(usage); return 0; }
	}

	/// <summary>
	/// Printed for an unknown first word and, through run, for any line whose words are missing or
	/// can't be parsed.
	/// </summary>
	const string usage = "commands: press NAME, click X Y [right], click TILE [right], move X Y, wheel up|down, key KEY, hold KEY, release KEY, type NAME TEXT, select NAME INDEX, wait SECONDS, screen, quit";

	static double command(SceneTree _tree, string _line)
	{
		// Split into at most three parts, so the rest of the line stays whole in words[2]: "type
		// Name hello world" gives the text "hello world".
		string[] words = _line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
		// Blank lines and lines starting with # are skipped without being echoed and cost no wait.
		if (words.Length == 0 || words[0].StartsWith("#")) return 0;
		Console.WriteLine("> " + _line.Trim());
		switch (words[0])
		{
			case "press":
				// Only a visible, enabled button is pressed; its pressed signal is emitted
				// straight away, with no mouse event.
				if (find<BaseButton>(_tree, words[1]) is BaseButton button && !button.Disabled) button.EmitSignalPressed();
				else Console.WriteLine("no visible button " + words[1]);
				return 0;
			case "key":
				// Key names match case-insensitively, so "key space" reads Key.Space; an unknown
				// name throws ArgumentException and prints the usage.
				Key key = Enum.Parse<Key>(words[1], true);
				Input.PressKey(key);
				// Held over two ticks so code that polls the key each frame sees it down before it
				// is released.
				_tree.Iterate(1.0 / 60.0);
				_tree.Iterate(1.0 / 60.0);
				Input.ReleaseKey(key);
				return 0;
			case "type":
				if (find<LineEdit>(_tree, words[1]) is LineEdit line_edit)
				{
					// A missing text sets the field empty; emitting text_submitted afterwards
					// stands for pressing Enter in the field.
					line_edit.Text = words.Length > 2 ? words[2] : "";
					line_edit.EmitSignalTextSubmitted(line_edit.Text);
				}
				else Console.WriteLine("no visible text field " + words[1]);
				return 0;
			case "select":
				if (find<OptionButton>(_tree, words[1]) is OptionButton option_button)
				{
					// Select only changes the shown item, so item_selected is emitted by hand with
					// the same index; a non-number index prints the usage.
					option_button.Select(int.Parse(words[2]));
					option_button.EmitSignalItemSelected(int.Parse(words[2]));
				}
				else Console.WriteLine("no visible option button " + words[1]);
				return 0;
			case "click":
				// Split again without the limit so every word counts: "click North", "click 10
				// 20", "click North right", "click 10 20 right".
				string[] click = _line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
				// A second word that isn't a number is taken as a tile name, so "click right" on
				// its own looks for a tile named right.
				if (click.Length > 1 && !float.TryParse(click[1], NumberStyles.Float, CultureInfo.InvariantCulture, out _))
				{
					// a tile by its name: the mouse goes to where its troops show
					if (SBMFR_Tile.all_instances_as_SBMFR.FirstOrDefault(x => x.tile_name.value == click[1]) is not SBMFR_Tile tile) { Console.WriteLine("no tile " + click[1]); return 0; }
					_tree.Root.WarpMouse(SBMFR_CameraControls.the_camera.UnprojectPosition(tile.ui_position.value));
				}
				else if (click.Length > 2)
					_tree.Root.WarpMouse(new Vector2(float.Parse(click[1], CultureInfo.InvariantCulture), float.Parse(click[2], CultureInfo.InvariantCulture)));
				// "right" counts only as the last of three or more words; "click" alone clicks
				// left wherever the mouse already is.
				string mouse_button = click.Length > 2 && click[^1] == "right" ? "mouse_right" : "mouse_left";
				Input.ActionPress(mouse_button);
				_tree.Iterate(1.0 / 60.0);
				Input.ActionRelease(mouse_button);
				return 0;
			case "move":
				_tree.Root.WarpMouse(new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture)));
				// One tick so code reading the mouse each frame sees the new position.
				_tree.Iterate(1.0 / 60.0);
				return 0;
			case "hold":
			case "release":
				// a key or a mouse button (mouse_left, mouse_right) stays down from hold to release
				bool down = words[0] == "hold";
				// Names starting with mouse_ are input actions, and anything else is a key name;
				// nothing is released until a matching release command.
				if (words[1].StartsWith("mouse_")) { if (down) Input.ActionPress(words[1]); else Input.ActionRelease(words[1]); }
				else if (down) Input.PressKey(Enum.Parse<Key>(words[1], true));
				else Input.ReleaseKey(Enum.Parse<Key>(words[1], true));
				_tree.Iterate(1.0 / 60.0);
				_tree.Iterate(1.0 / 60.0);
				return 0;
			case "wheel":
				// Only a press event is sent, one per command; any word but down scrolls up.
				Input.ParseInputEvent(new InputEventMouseButton() { ButtonIndex = words.Length > 1 && words[1] == "down" ? MouseButton.WheelDown : MouseButton.WheelUp, Pressed = true });
				_tree.Iterate(1.0 / 60.0);
				return 0;
			case "wait":
				// Read with the invariant culture, so "wait 0.5" is half a second on any locale.
				return double.Parse(words[1], CultureInfo.InvariantCulture);
			case "screen":
				Console.Write(screen(_tree));
				return 0;
			case "quit":
				_tree.Quit();
				return 0;
			default:
				Console.WriteLine(usage);
				return 0;
		}
	}

	/// <summary>
	/// Returns the first visible control of type T with exactly that node name, searching
	/// depth-first from the root.
	/// </summary>
	static T find<T>(SceneTree _tree, string _name) where T : Control
	{
		return visible(_tree.Root).OfType<T>().FirstOrDefault(x => x.Name == _name);
	}

	/// <summary>
	/// Yields a node and then its descendants depth-first. A hidden CanvasItem or Node3D is dropped
	/// together with everything under it, while other nodes, such as a plain Node, never stop the
	/// walk.
	/// </summary>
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
			// Buttons print as [Name], adding their text only when it differs from the name, plus
			// the texture's file name and (disabled). A Control whose parent isn't a Control
			// prints its bare name as a panel heading.
			if (node is BaseButton button)
				text.Append("  [" + node.Name + "]" + (button is Button b && b.Text != node.Name ? " " + b.Text : "") + (button is TextureButton t ? picture(t.TextureNormal) : "") + (button.Disabled ? " (disabled)" : "") + "\n");
			else if (node is Label label)
				text.Append("  " + node.Name + ": " + label.Text + "\n");
			else if (node is LineEdit line_edit)
				text.Append("  " + node.Name + " <" + line_edit.Text + ">\n");
			else if (node is ColorRect rect)
				text.Append("  " + node.Name + ": " + colour(rect.Color) + "\n");
			else if (node is TextureRect rect_picture)
				text.Append("  " + node.Name + ":" + picture(rect_picture.Texture) + "\n");
			else if (node is Control && node.GetParent() is not Control)
				text.Append(node.Name + "\n");
		}
		// The board part: a Board heading when any tile exists, a turn line only once a match has
		// started, then one line per tile.
		if (SBMFR_Tile.all_instances_as_SBMFR.Count > 0) text.Append("Board\n");
		if (SBMFR_MainGameVariables.instance != null && SBMFR_MainGameVariables.instance.game_started.value)
			text.Append("  turn " + SBMFR_MainGameVariables.instance.turn_number.value + ": " + (SBMFR_Team.all_instances.FirstOrDefault(x => x.is_my_turn.value) is SBMFR_Team team ? "team " + team.team_ID.value + " to play" : "no team to play") + "\n");
		// A negative team ID shows as neutral. The triangle count comes from the tile's child
		// named Mesh, and after the bar come the colours and texts drawn under the tile.
		foreach (SBMFR_Tile tile in SBMFR_Tile.all_instances_as_SBMFR)
			text.Append("  " + tile.tile_name.value + ": " + (tile.my_Team_ID.value < 0 ? "neutral" : "team " + tile.my_Team_ID.value) + ", " + tile.n_troops.value + " troops" + (tile.GetNodeOrNull<MeshInstance3D>("Mesh")?.Mesh is Mesh mesh ? ", mesh " + triangles(mesh) : "")
				+ (tile.has_capital.value ? ", capital" : "") + (tile.has_warlord.value ? ", warlord" : "") + (tile.has_blizard.value ? ", blizzard" : "")
				+ (tile.has_stable_portal.value ? ", portal" : "") + (tile.has_unstable_portal.value ? ", unstable portal" : "") + (tile.has_flag.value ? ", flag" : "") + " | " + shows(tile) + "\n");
		board(_tree, text);
		if (SBMFR_LevelEditor.instance?.is_enabled.value == true) levelEditor(_tree, text);
		return text.ToString();
	}

	/// <summary>
	/// What the board draws besides the tiles: the bonuses' borders, the arrows, the map picture, the water,
	/// the sounds that play, where the camera is.
	/// </summary>
	static void board(SceneTree _tree, System.Text.StringBuilder _text)
	{
		// A bonus shows only when a visible part of it has a material override; equal colours are
		// listed once.
		foreach (SBMFR_Bonus bonus in SBMFR_Bonus.all_instances)
			if (visible(bonus).OfType<GeometryInstance3D>().Where(x => x.MaterialOverride != null).Select(x => colour(x.MaterialOverride)).Distinct().ToList() is var borders && borders.Count > 0)
				_text.Append("  bonus " + bonus.bonus_name.value + " | border " + string.Join(", ", borders) + "\n");
		// One else-if chain, so each node gives at most one line; sounds show only while playing,
		// by the file name of their stream.
		foreach (Node node in visible(_tree.Root))
			if (node is SBMFR_Arrow arrow) _text.Append("  arrow " + arrow.start_Tile.tile_name.value + " -> " + arrow.end_Tile.tile_name.value + "\n");
			else if (node is Sprite3D sprite && sprite.Texture != null) _text.Append("  picture " + node.Name + ": " + sprite.Texture.GetWidth() + "x" + sprite.Texture.GetHeight() + "\n");
			else if (node is MeshInstance3D water && water.GetParent()?.GetParent() is SBMFR_WaterMesh) _text.Append("  " + water.Name + "\n");
			else if (node is AudioStreamPlayer player && player.Playing) _text.Append("  sound " + System.IO.Path.GetFileNameWithoutExtension(player.Stream.ResourcePath) + "\n");
		if (SBMFR_CameraControls.instance != null)
			_text.Append("  camera at " + SBMFR_CameraControls.the_camera.Position.ToString() + "\n");
	}

	/// <summary>
	/// What shows of a node drawn on the board: the colours of its meshes and the texts of its labels.
	/// </summary>
	static string shows(Node _node) => string.Join(", ", visible(_node).Skip(1).Select(x => x switch
	{
		Label3D label => label.Text == "" ? null : label.Name + " " + label.Text,
		GeometryInstance3D geometry when geometry.MaterialOverride != null => geometry.Name + " " + colour(geometry.MaterialOverride),
		_ => null,
	}).Where(x => x != null));

	/// <summary>
	/// How many triangles a mesh draws.
	/// </summary>
	static string triangles(Mesh _mesh) => (_mesh.GetSurfaceCount() > 0 ? ((int[])_mesh.SurfaceGetArrays(0)[(int)Mesh.ArrayType.Index]).Length / 3 : 0) + " triangles";

	/// <summary>
	/// The picture a texture shows: the name of its art file (" name"), or nothing.
	/// </summary>
	static string picture(Texture2D _texture) => _texture?.ResourcePath is string path && path != "" ? " " + System.IO.Path.GetFileNameWithoutExtension(path) : "";

	/// <summary>
	/// Uses the material's resource name when it has one, else the albedo colour of a
	/// BaseMaterial3D, else the material's type name.
	/// </summary>
	static string colour(Material _material) => _material.ResourceName != "" ? _material.ResourceName : _material is BaseMaterial3D m ? colour(m.AlbedoColor) : _material.GetType().Name;

	static string colour(Color _colour)
	{
		// Named when every channel is within 0.02 of the entry; the first match wins and alpha is
		// ignored, so (1, 0.49, 0) reads orange.
		foreach (var (name, r, g, b) in new[] { ("red", 1, 0, 0), ("green", 0, 1, 0), ("blue", 0, 0, 1), ("yellow", 1, 1, 0), ("cyan", 0, 1, 1), ("magenta", 1, 0, 1), ("purple", 0.5, 0, 0.5), ("orange", 1, 0.5, 0), ("grey", 0.5, 0.5, 0.5), ("white", 1, 1, 1), ("black", 0, 0, 0) })
			if (Math.Abs(_colour.R - r) < 0.02 && Math.Abs(_colour.G - g) < 0.02 && Math.Abs(_colour.B - b) < 0.02) return name;
		// Other colours print as lowercase hex with each channel truncated: (0.25, 0.5, 0.75)
		// gives 63, 127, 191, so #3f7fbf.
		return "#" + ((int)(_colour.R * 255)).ToString("x2") + ((int)(_colour.G * 255)).ToString("x2") + ((int)(_colour.B * 255)).ToString("x2");
	}

	/// <summary>
	/// The level editor's board: each tile's outline and colour, the bonuses, the permanent lines, the
	/// handles (with the screen point where each shows) and the preview of their outline.
	/// </summary>
	static void levelEditor(SceneTree _tree, System.Text.StringBuilder _text)
	{
		// Only X and Z print, in the invariant culture, as in (1.5, -2).
		string points(IEnumerable<Vector3> _points) => string.Join(" ", _points.Select(p => "(" + p.X.ToString(CultureInfo.InvariantCulture) + ", " + p.Z.ToString(CultureInfo.InvariantCulture) + ")"));
		string name(SBMFR_Tile _tile) => _tile.tile_name.value != "" ? _tile.tile_name.value : "#" + _tile.ID.value;
		_text.Append("Level editor\n");
		foreach (SBMFR_Tile tile in SBMFR_Tile.all_instances_as_SBMFR)
		{
			Material material = tile.GetNodeOrNull<MeshInstance3D>("Mesh")?.MaterialOverride;
			// Only the two shared materials white and red are named, compared by reference; any
			// other material adds nothing.
			_text.Append("  tile " + name(tile) + ": " + points(tile.mesh_points_2D) + (material == PrototypingAssets_Materials.white ? ", white" : material == PrototypingAssets_Materials.red ? ", red" : "") + "\n");
		}
		foreach (SBMFR_Bonus bonus in SBMFR_Bonus.all_instances)
			_text.Append("  bonus " + bonus.bonus_name.value + ": " + string.Join(", ", bonus.my_Tiles.Select(name)) + (bonus.borders_string.value == "" ? "" : "; borders: " + bonus.borders_string.value.Split('|').Length)
				+ (bonus == SBMFR_LevelEditor_BonusMode.instance?.selected_bonus ? " (selected)" : "") + "\n");
		foreach (SBMFR_PermanentLine line in visible(_tree.Root).OfType<SBMFR_PermanentLine>())
			_text.Append("  line: " + points(line.points) + "\n");
		foreach (SBMFR_LevelEditor_Handle handle in SBMFR_LevelEditor_Handle.all_instances)
		{
			// The handle's screen point, rounded, is what a following "click X Y" needs to reach
			// it.
			Vector2 at = SBMFR_CameraControls.the_camera.UnprojectPosition(handle.GlobalPosition);
			_text.Append("  handle " + points(new[] { handle.GlobalPosition }) + " at " + Mathf.Round(at.X) + " " + Mathf.Round(at.Y) + "\n");
		}
		if (SBMFR_LevelEditor_HandlesManager.instance is not SBMFR_LevelEditor_HandlesManager handles) return;
		Mesh mesh = SceneBuilder.get<MeshInstance3D>(handles, "PRIVATE_my_MeshInstance3D").Mesh;
		Godot.Collections.Array arrays = mesh?.GetSurfaceCount() > 0 ? mesh.SurfaceGetArrays(0) : null;
		_text.Append("  preview: mesh " + (arrays == null ? "empty" : points((Vector3[])arrays[(int)Mesh.ArrayType.Vertex]) + ", " + ((int[])arrays[(int)Mesh.ArrayType.Index]).Length / 3 + " triangles")
			+ "; line " + points(SceneBuilder.get<Godot.Collections.Array<Vector3>>(SceneBuilder.get<PrototypingAssets_LineRenderer>(handles, "PRIVATE_my_LineRenderer"), "positions")) + "\n");
	}
}
