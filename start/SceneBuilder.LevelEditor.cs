// The engine's part: the level editor's half of the main scene (its modes, the handles and their prefab, its
// panel), and what the tile and bonus prefabs hold for it (a tile's material manager, a bonus's borders and
// editor panel), built in code.
using Godot;
using System;
using System.Globalization;
using System.Reflection;

public static partial class SceneBuilder
{
	static readonly PackedScene line_renderer_prefab = new PackedScene("res://PrototypingAssets/LineRenderer.tscn", () => fill(new PrototypingAssets_LineRenderer() { Name = "LineRenderer" }));

	static partial void buildLevelEditor(Node _main)
	{
		SBMFR_LevelEditor editor = SBMFR_LevelEditor.instance;
		set(SBMFR_Resources.instance, "PRIVATE_level_editor_handle_prefab", new PackedScene("res://SBMFR/LevelEditor/Handle.tscn", buildHandle));
		Control panel = new Control() { Name = "LevelEditorPanel" };
		follow(panel, editor.is_enabled);
		editor.AddChild(panel);
		panel.AddChild(button("ReturnToMainMenu", editor.EventReceiver_OnReturnToMainMenuButtonPressed));
		localize(panel, "Return To Main Menu", panel.GetNode<Button>("ReturnToMainMenu"));

		// the handles, the preview of their outline (mesh and line), and their settings
		SBMFR_LevelEditor_HandlesManager handles = fill(new SBMFR_LevelEditor_HandlesManager());
		set(handles, "PRIVATE_my_LineRenderer", fill(new PrototypingAssets_LineRenderer() { Name = "my_LineRenderer" }));
		handles.AddChild(get<PrototypingAssets_LineRenderer>(handles, "PRIVATE_my_LineRenderer"));
		values(handles, ("handles_width", 0.3f), ("grid_snapping_size", new Vector3(0.5f, 0, 0.5f)));
		add(editor, handles);
		add(handles, new HandlePicking());
		LineEdit handles_width = new LineEdit() { Name = "HandlesWidth", Text = "0.3" };
		handles_width.TextSubmitted += (_text) => handles.handles_width.value = float.Parse(_text, CultureInfo.InvariantCulture);
		panel.AddChild(handles_width);
		panel.AddChild(button("SnapToGrid", handles.snapHandlesToGrid));
		panel.AddChild(button("ClearHandles", handles.destroyHandles));

		// the modes: a button turns one on, its panel shows while it is on
		foreach (var (mode, key) in new (Node, string)[] { (ui(editor, new SBMFR_LevelEditor_EditTileMode()), "Edit Tile Mode"), (ui(editor, new SBMFR_LevelEditor_GraphMode()), "Graph Mode"), (ui(editor, new SBMFR_LevelEditor_BonusMode()), "Bonus Mode") })
		{
			ObservableBool enable_behaviour = get<ObservableBool>(mode, "PRIVATE_enable_behaviour");
			follow(mode.GetChild<Control>(0), enable_behaviour);
			Button mode_button = button(key.Replace(" ", ""), () => enable_behaviour.value = true);
			panel.AddChild(mode_button);
			localize(panel, key, mode_button);
		}
		Control edit_tile_panel = SBMFR_LevelEditor_EditTileMode.instance.GetChild<Control>(0);
		edit_tile_panel.AddChild(button("CreateTile", () => handles.TRY_createTileFromHandles()));
		edit_tile_panel.AddChild(button("CreateLine", () => handles.TRY_createLineFromHandles()));
	}

	static void follow(CanvasItem _item, ObservableBool _state)
	{
		_item.Visible = _state.value;
		_state.OnUpdate += (_) => _item.Visible = _state.value;
	}

	/// <summary>
	/// A handle: a sphere of diameter 1 (its art is missing: a mesh instance that takes the colours), scaled
	/// to the handles' width.
	/// </summary>
	static Node buildHandle()
	{
		return fill(new SBMFR_LevelEditor_Handle() { Name = "Handle" });
	}

	/// <summary>
	/// The tile prefab: the tile, its mesh and the material manager that colours it.
	/// </summary>
	static Node buildTile()
	{
		SBMFR_Tile tile = new SBMFR_Tile() { Name = "Tile" };
		MeshInstance3D mesh = new MeshInstance3D() { Name = "Mesh" };
		set(tile, "PRIVATE_my_MeshInstance3D", mesh);
		fill(tile);
		tile.AddChild(mesh);
		SBMFR_Tile_MaterialManager material_manager = new SBMFR_Tile_MaterialManager();
		set(material_manager, "my_Tile", tile);
		set(material_manager, "PRIVATE_my_MeshInstance3D", mesh);
		add(tile, material_manager);
		return tile;
	}

	/// <summary>
	/// The bonus prefab: the bonus, its borders, and its panel in the level editor (shown while selected).
	/// </summary>
	static Node buildBonus()
	{
		SBMFR_Bonus bonus = fill(new SBMFR_Bonus() { Name = "Bonus" });
		values(bonus, ("border_width", 0.05f));
		SBMFR_Bonus_BorderManager border_manager = new SBMFR_Bonus_BorderManager();
		set(border_manager, "my_Bonus", bonus);
		set(border_manager, "line_renderer_prefab", line_renderer_prefab);
		add(bonus, border_manager);
		Control panel = new Control() { Name = "BonusPanel" };
		follow(panel, bonus.show_level_editor_ui);
		panel.AddChild(button("ResetBorders", bonus.EventReceiver_OnresetBordersButtonPressed));
		panel.AddChild(button("DeleteBonus", bonus.OnselfDestructButtonPressed));
		bonus.AddChild(panel);
		return bonus;
	}

	/// <summary>
	/// The engine's mouse picking of the handles (each an Area3D with a sphere in a scene file): at the
	/// physics step, before the frame's processing, the handle nearest the mouse's point on the map plane
	/// and within its sphere gets mouse_entered (its OnMouseEnter), the one left behind mouse_exited.
	/// </summary>
	public partial class HandlePicking : Node
	{
		SBMFR_LevelEditor_Handle hovered;

		public override void _PhysicsProcess(double _delta)
		{
			SBMFR_LevelEditor_Handle nearest = null;
			if (SBMFR_LevelEditor_Handle.all_instances.Count > 0)
			{
				Vector3 mouse = SBMFR_CameraControls.instance.plane_cast_mouse_position;
				float best = float.MaxValue;
				foreach (SBMFR_LevelEditor_Handle handle in SBMFR_LevelEditor_Handle.all_instances)
				{
					float distance = new Vector2(handle.GlobalPosition.X - mouse.X, handle.GlobalPosition.Z - mouse.Z).Length();
					if (distance <= handle.Scale.X * 0.5f && distance <= best) { nearest = handle; best = distance; }
				}
			}
			if (nearest == hovered) return;
			if (IsInstanceValid(hovered)) signal(hovered, "OnMouseExit");
			hovered = nearest;
			if (nearest != null) signal(nearest, "OnMouseEnter");
		}

		static void signal(Node _node, string _method) => _node.GetType().GetMethod(_method, FIELDS).Invoke(_node, null);
	}
}
