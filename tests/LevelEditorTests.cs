/*
 * Drives the level editor through typed commands as a player would: the client opens it from the
 * main menu, and handles are placed, dragged, inserted and deleted at screen points projected from
 * map coordinates. The checks then read the handle positions, the preview mesh and line, and the
 * tiles, permanent lines and bonus borders built from the handles. Every batch of commands is
 * followed by two frames so the editor has handled the input before the asserts read its static
 * state.
 */
using Godot;
using System.Globalization;
using System.Linq;
using Xunit;

public class LevelEditorTests
{
	/// <summary>
	/// A client's start with the level editor opened from the main menu.
	/// </summary>
	static Game open()
	{
		Game game = new Game();
		Commands.run(game.tree, "press LevelEditor");
		return game;
	}

	/// <summary>
	/// Typed commands, then two frames (as the loop runs between commands).
	/// </summary>
	static void run(Game _game, params string[] _lines)
	{
		foreach (string line in _lines) Commands.run(_game.tree, line);
		_game.frames(2);
	}

	/// <summary>
	/// The screen point "X Y" where the map's point (x, 0, z) shows.
	/// </summary>
	static string at(float _x, float _z)
	{
		// Projecting through the editor camera makes the click land on the map point wherever the
		// camera is; invariant formatting keeps a dot in "X Y" even while a test runs under de-DE.
		Vector2 point = SBMFR_CameraControls.the_camera.UnprojectPosition(new Vector3(_x, 0, _z));
		return point.X.ToString(CultureInfo.InvariantCulture) + " " + point.Y.ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Handles placed with shift+Space at the given map points.
	/// </summary>
	static void place(Game _game, params (float x, float z)[] _points)
	{
		// Shift stays held for all points, and each point gets its own two frames after its move
		// and Space.
		run(_game, "hold Shift");
		foreach (var (x, z) in _points) run(_game, "move " + at(x, z), "key Space");
		run(_game, "release Shift");
	}

	static Vector3[] handles => SBMFR_LevelEditor_Handle.handle_positions;

	[Fact]
	public void the_main_menu_opens_the_editor_and_the_editor_returns_to_it()
	{
		using Game game = new Game();
		run(game, "press LevelEditor");
		Assert.True(SBMFR_LevelEditor.instance.is_enabled.value);
		Assert.DoesNotContain("MainMenuPanel", game.screen());
		Assert.Contains("[EditTileMode] Edit Tile Mode", game.screen());
		run(game, "press ReturnToMainMenu");
		Assert.False(SBMFR_LevelEditor.instance.is_enabled.value);
		Assert.Contains("MainMenuPanel", game.screen());
		Assert.DoesNotContain("LevelEditorPanel", game.screen());
	}

	[Fact]
	public void handles_are_placed_on_the_grid_dragged_inserted_and_deleted()
	{
		using Game game = open();
		place(game, (1.1f, 3.2f), (2.2f, 2.9f));
		// Placed points land on the grid: 1.1, 3.2 becomes 1, 3 and 2.2, 2.9 becomes 2, 3.
		Assert.Equal(new[] { new Vector3(1, 0, 3), new Vector3(2, 0, 3) }, handles);
		run(game, "move " + at(2, 3), "hold mouse_left", "move " + at(2.4f, 4.1f), "release mouse_left");
		// Dragging snaps as well: released at 2.4, 4.1, the handle rests at 2.5, 4.
		Assert.Equal(new[] { new Vector3(1, 0, 3), new Vector3(2.5f, 0, 4) }, handles);
		run(game, "hold Shift", "click " + at(1, 3), "release Shift");
		// Shift-clicking an existing handle inserts a copy right after it at index 1, pushing the
		// second handle to index 2.
		Assert.Equal(new[] { new Vector3(1, 0, 3), new Vector3(1, 0, 3), new Vector3(2.5f, 0, 4) }, handles);
		// The inserted handle is the newest child of the manager although it sits in the middle of
		// the list.
		Assert.Same(SBMFR_LevelEditor_Handle.all_instances[1], SBMFR_LevelEditor_HandlesManager.instance.GetChildren().OfType<SBMFR_LevelEditor_Handle>().Last());
		// A right click deletes the handle under the cursor.
		run(game, "click " + at(2.5f, 4) + " right");
		Assert.Equal(new[] { new Vector3(1, 0, 3), new Vector3(1, 0, 3) }, handles);
	}

	[Fact]
	public void handles_snap_to_the_grid_are_cleared_and_follow_their_width()
	{
		using Game game = open();
		place(game, (1.5f, 3), (2, 3.5f));
		// With a one-unit grid, SnapToGrid moves 1.5 up to 2 and 3.5 up to 4.
		SBMFR_LevelEditor_HandlesManager.instance.grid_snapping_size.value = new Vector3(1, 0, 1);
		run(game, "press SnapToGrid");
		Assert.Equal(new[] { new Vector3(2, 0, 3), new Vector3(2, 0, 4) }, handles);

		Assert.Equal(0.3f, SBMFR_LevelEditor_Handle.all_instances[0].Scale.X);
		// Width 1 grows the handle from 0.3 to one unit, so a right click 0.4 from the handle at
		// 2, 3 still hits and deletes it.
		run(game, "type HandlesWidth 1", "click " + at(2.4f, 3) + " right");
		Assert.Equal(Vector3.One, SBMFR_LevelEditor_Handle.all_instances[0].Scale);
		Assert.Equal(new[] { new Vector3(2, 0, 4) }, handles);

		run(game, "press ClearHandles");
		Assert.Empty(handles);
	}

	[Fact]
	public void the_preview_mesh_and_line_follow_the_handles()
	{
		using Game game = open();
		MeshInstance3D mesh = SBMFR_LevelEditor_HandlesManager.instance.GetNode<MeshInstance3D>("my_MeshInstance3D");
		Godot.Collections.Array<Vector3> line = SceneBuilder.get<Godot.Collections.Array<Vector3>>(SBMFR_LevelEditor_HandlesManager.instance.GetNode("my_LineRenderer"), "positions");
		place(game, (0, 3), (1, 3), (1, 4));
		Godot.Collections.Array arrays = mesh.Mesh.SurfaceGetArrays(0);
		// Three handles give one triangle whose vertices are the handles in order, and the line
		// runs through the same points.
		Assert.Equal(handles, (Vector3[])arrays[(int)Mesh.ArrayType.Vertex]);
		Assert.Equal(3, ((int[])arrays[(int)Mesh.ArrayType.Index]).Length);
		Assert.Equal(handles, line);

		run(game, "move " + at(1, 4), "hold mouse_left", "move " + at(2, 4), "release mouse_left");
		Assert.Equal(new Vector3(2, 0, 4), ((Vector3[])mesh.Mesh.SurfaceGetArrays(0)[(int)Mesh.ArrayType.Vertex])[2]);
		Assert.Equal(new Vector3(2, 0, 4), line[2]);

		run(game, "press ClearHandles");
		// With no handles the preview mesh has no surface at all.
		Assert.Equal(0, mesh.Mesh.GetSurfaceCount());
		Assert.Empty(line);
	}

	[Fact]
	public void three_handles_become_a_tile_and_are_used_up()
	{
		using Game game = open();
		// With no handles placed, CreateTile adds nothing to the ten tiles already on the map.
		run(game, "press CreateTile");
		Assert.Equal(10, SBMFR_Tile.all_instances.Count);
		place(game, (0, 3), (3, 3), (0, 6));
		run(game, "press CreateTile");
		SBMFR_Tile tile = SBMFR_Tile.all_instances_as_SBMFR.Last();
		// The new tile takes ID 10, after the ten existing tiles.
		Assert.Equal(10, tile.ID.value);
		Assert.Equal(new[] { new Vector3(0, 0, 3), new Vector3(3, 0, 3), new Vector3(0, 0, 6) }, tile.mesh_points_2D.ToArray());
		// The UI position is the mean of the three points: ((0+3+0)/3, (3+3+6)/3) = (1, 4).
		Assert.Equal(new Vector3(1, 0, 4), tile.ui_position.value);
		Assert.Empty(handles);
	}

	[Fact]
	public void the_preset_tiles_and_a_tile_made_from_four_handles_show_their_mesh()
	{
		using Game game = open();
		place(game, (0, 3), (2, 3), (2, 5), (0, 5));
		run(game, "press CreateTile");
		Assert.Contains("\n  : neutral, 0 troops, mesh 2 triangles | ID 10\n", game.screen());
		// Eleven lines match: the ten existing tiles and the new one, each drawn with two
		// triangles.
		Assert.Equal(11, game.screen().Split('\n').Count(x => x.Contains(" troops, mesh 2 triangles |")));
	}

	[Fact]
	public void two_handles_become_a_permanent_line()
	{
		using Game game = open();
		// A single handle makes no line but stays placed, so one more handle is enough for the
		// second try.
		place(game, (0, 3));
		run(game, "press CreateLine");
		Assert.Empty(SBMFR_Map.instance.GetChildren().OfType<SBMFR_PermanentLine>());
		place(game, (2, 3));
		run(game, "press CreateLine");
		SBMFR_PermanentLine line = SBMFR_Map.instance.GetChildren().OfType<SBMFR_PermanentLine>().Single();
		Assert.Equal(new[] { new Vector3(0, 0, 3), new Vector3(2, 0, 3) }, line.points.ToArray());
	}

	[Fact]
	public void the_bonus_mode_makes_bonuses_their_tiles_and_borders()
	{
		using Game game = open();
		run(game, "press BonusMode");
		SBMFR_Bonus west = SBMFR_Bonus.all_instances[0], east = SBMFR_Bonus.all_instances[1];
		Assert.Same(west, SBMFR_LevelEditor_BonusMode.instance.selected_bonus);
		Assert.Contains("bonus West: Ashford, Brimley, Carrow, Fenwick, Glenmoor; borders: 1 (selected)", game.screen());
		Assert.Contains("bonus East: Dunmere, Eastholm, Harrowgate, Ironvale, Jarrow; borders: 1\n", game.screen());

		int carrow = SBMFR_Tile.all_instances_as_SBMFR.Single(x => x.tile_name.value == "Carrow").ID.value;
		// Space toggles the tile under the cursor in the selected bonus; Carrow starts in West, so
		// the first press takes it out and the second puts it back.
		run(game, "move " + at(2.5f, 0.5f), "key Space");
		Assert.DoesNotContain(carrow, west.my_Tile_IDs);
		run(game, "key Space");
		Assert.Contains(carrow, west.my_Tile_IDs);

		place(game, (0, 0), (3, 0), (3, 2));
		// Borders are separated by a bar and hold x,y,z triples: West's existing seven-point
		// border, then the three handles, which are used up.
		Assert.Equal("0,0,0,3,0,0,3,0,1,2,0,1,2,0,2,0,0,2,0,0,0|0,0,0,3,0,0,3,0,2", west.borders_string.value);
		Assert.Empty(handles);
		run(game, "press ResetBorders");
		Assert.Equal("", west.borders_string.value);
		// on a comma-decimal locale the numbers keep their dot, as the borders are read
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			place(game, (0.5f, 0), (1, 0));
			// The handles land at 0.5, 0 and 1, 0, and the stored text keeps dots under de-DE.
			Assert.Equal("0.5,0,0,1,0,0", west.borders_string.value);
			west.shiftVisuals(new Vector3(1, 0, 0.25f));
			// shiftVisuals adds its offset to every border point: 0.5 + 1 = 1.5 and 0 + 0.25 =
			// 0.25.
			Assert.Equal("1.5,0,0.25,2,0,0.25", west.borders_string.value);
		}
		finally { CultureInfo.CurrentCulture = culture; }

		run(game, "press selectNextBonus");
		Assert.Same(east, SBMFR_LevelEditor_BonusMode.instance.selected_bonus);
		// Next then previous returns to East.
		run(game, "press selectNextBonus", "press selectPreviousBonus");
		Assert.Same(east, SBMFR_LevelEditor_BonusMode.instance.selected_bonus);
		run(game, "press createBonus");
		Assert.Equal(3, SBMFR_Bonus.all_instances.Count);
		Assert.Same(SBMFR_Bonus.all_instances[2], SBMFR_LevelEditor_BonusMode.instance.selected_bonus);
		// Deleting the new bonus leaves the original two in order and clears the selection.
		run(game, "press DeleteBonus");
		Assert.Equal(new[] { west, east }, SBMFR_Bonus.all_instances.ToArray());
		Assert.Null(SBMFR_LevelEditor_BonusMode.instance.selected_bonus);
	}

	[Fact]
	public void the_editor_colours_the_selected_bonus_tile_and_connections()
	{
		using Game game = open();
		Material colour(string _name) => SBMFR_Tile.all_instances_as_SBMFR.Single(x => x.tile_name.value == _name).GetNode<MeshInstance3D>("Mesh").MaterialOverride;
		run(game, "press BonusMode");
		// On entering bonus mode West is selected, so its five tiles are white and East's tiles
		// have no override.
		Assert.All(new[] { "Ashford", "Brimley", "Carrow", "Fenwick", "Glenmoor" }, x => Assert.Same(PrototypingAssets_Materials.white, colour(x)));
		Assert.All(new[] { "Dunmere", "Eastholm", "Harrowgate", "Ironvale", "Jarrow" }, x => Assert.Null(colour(x)));

		// Space in tile mode at 3.5, 0.5 selects Dunmere, whose square runs from (3, 0) to (4, 1);
		// Carrow loses its white, so only the selected tile keeps it.
		run(game, "press EditTileMode", "move " + at(3.5f, 0.5f), "key Space");
		Assert.Same(PrototypingAssets_Materials.white, colour("Dunmere"));
		Assert.Null(colour("Carrow"));

		// The cursor has not moved, so Space in graph mode acts on Dunmere again.
		run(game, "press GraphMode", "key Space");
		Assert.Same(PrototypingAssets_Materials.white, colour("Dunmere"));
		Assert.All(new[] { "Carrow", "Eastholm", "Ironvale" }, x => Assert.Same(PrototypingAssets_Materials.red, colour(x)));
		Assert.All(new[] { "Ashford", "Brimley", "Fenwick", "Glenmoor", "Harrowgate", "Jarrow" }, x => Assert.Null(colour(x)));
		Assert.Contains("tile Dunmere: (3, 0) (4, 0) (4, 1) (3, 1), white", game.screen());
	}
}
