/*
 * Checks the map's features, the board and the disease panel by driving a match through the game's
 * own objects and reading single lines of the text screen. Most tests start from MatchTests.host,
 * set fields with SceneBuilder.values before SBMFR_MainGame.instance.startGame, then act through
 * team methods or typed commands. Files the game reads (diseases, map pictures) are written by
 * UserData before the Game is made and deleted after it is disposed, since the using statements
 * dispose in reverse order. The turn helper plays one scripted turn and returns the screen after
 * each step for two tests, and the last server test joins a dedicated server in another process as
 * a client.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The map's features and what the board shows (issue 8), on a hosting scene (MatchTests.host: 3 AI teams),
/// read through the screen where a person would. Map: Ashford Brimley Carrow Dunmere Eastholm on the first
/// row, Fenwick Glenmoor Harrowgate Ironvale Jarrow below them; West = the first three and the two below.
/// </summary>
public class BoardTests
{
	/// <summary>
	/// Expression-bodied, so each use reads the singleton anew and follows whichever game is
	/// current.
	/// </summary>
	static SBMFR_MainGameVariables vars => SBMFR_MainGameVariables.instance;
	static SBMFR_Team T(int _ID) => SBMFR_Team.GET_Team(_ID);
	/// <summary>
	/// First throws when no tile has the name, so a misspelt name fails the test instead of giving
	/// null.
	/// </summary>
	static SBMFR_Tile tile(string _name) => SBMFR_Tile.all_instances_as_SBMFR.First(x => x.tile_name.value == _name);
	/// <summary>
	/// The trailing ": " keeps a name from matching a longer one that starts with it; First throws
	/// if the tile has no line.
	/// </summary>
	static string line(Game _game, string _name) => _game.screen().Split('\n').First(x => x.StartsWith("  " + _name + ": "));
	static void press(Game _game, string _name) => Commands.run(_game.tree, "press " + _name);
	/// <summary>
	/// ToList copies the teams first, so the loop runs over them as they were at the start of the
	/// round, in ascending team ID.
	/// </summary>
	static void endRound() { foreach (SBMFR_Team t in SBMFR_Team.all_instances.OrderBy(x => x.team_ID.value).ToList()) t.endTurn(); }

	/// <summary>A started match with no blizzard, portal, flag, capital or warlord: team 0 is in turn 1.</summary>
	static Game match()
	{
		Game game = MatchTests.host();
		// The counts go to zero before startGame, so the board it sets up has no blizzard, stable
		// portal or flag, and the teams below start with no capital or warlord.
		SceneBuilder.values(vars, ("n_blizards", 0), ("n_stable_portals", 0), ("n_flags", 0));
		foreach (SBMFR_Team t in SBMFR_Team.all_instances) SceneBuilder.values(t, ("start_of_game_n_capitals", 0), ("sog_n_warlords", 0));
		SBMFR_MainGame.instance.startGame();
		return game;
	}

	/// <summary>Writes the files into the test's user data folder (each "folder/name" with its text or bytes) until disposed.</summary>
	sealed class UserData : IDisposable
	{
		readonly string[] paths;
		public UserData(params (string path, object content)[] _files)
		{
			// Each relative path is joined to Game.user_data_dir, giving the list Dispose later
			// deletes.
			paths = _files.Select(x => Path.Combine(Game.user_data_dir, x.path)).ToArray();
			// Zip pairs each file with its full path in order; the deconstruction drops the
			// relative path.
			foreach (var ((_, content), path) in _files.Zip(paths))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				// Content that is not a string is cast to byte[], so any other type throws
				// InvalidCastException here.
				if (content is string text) File.WriteAllText(path, text); else File.WriteAllBytes(path, (byte[])content);
			}
		}
		/// <summary>
		/// Only the files are deleted, not the folders; File.Delete does nothing for a file already
		/// gone.
		/// </summary>
		public void Dispose() { foreach (string path in paths) File.Delete(path); }
	}

	/// <summary>
	/// The text puts duration before lethality, unlike the arguments: disease("Plague", 100, 100,
	/// 3) gives infectivity 100, lethality 100, duration 3, and every file starts on one tile with
	/// chance 100.
	/// </summary>
	static string disease(string _name, int _infectivity, int _lethality, int _duration) =>
		$"disease_name:{_name}\ninfectivity:{_infectivity}\nduration:{_duration}\nlethality:{_lethality}\nstart_chance:100\nstart_n_Tiles:1\n";

	[Fact]
	public void a_disease_file_loads_when_the_server_starts_and_each_round_its_tiles_count_down_lose_troops_and_infect_their_neighbours()
	{
		using UserData files = new UserData(("Diseases/Plague.txt", disease("Plague", 100, 100, 3)));
		using Game game = match();
		// One file in Diseases gives exactly one loaded disease.
		SBMFR_Disease plague = Assert.Single(SBMFR_Disease.all_instances);
		// The tuple checks every parsed field at once; infectivity, lethality and start chance
		// compare as floats, duration and tile count as ints.
		Assert.Equal(("Plague", 100f, 100f, 3, 100f, 1), (plague.disease_name.value, plague.infectivity.value, plague.lethality.value, plague.duration.value, plague.start_chance.value, plague.start_n_Tiles.value));

		vars.enable_diseases.value = false;
		// The disease object's own state (my_Tile_IDs) ends the round untouched, since the game
		// setting is off.
		endRound(); // diseases off: nothing
		Assert.Empty(plague.my_Tile_IDs);
		vars.enable_diseases.value = true;
		endRound(); // the outbreak: one tile with troops
		SBMFR_Tile first = Assert.Single(plague.my_Tiles);
		// A fresh case starts at the file's full duration of 3.
		Assert.Equal(3, plague.GET_remainingDuration(first));
		endRound(); // a round down, every troop dead, every neighbour with troops infected
		// With lethality 100 the first tile is emptied, and the countdown goes 3 to 2.
		Assert.Equal((2, 0), (plague.GET_remainingDuration(first), first.n_troops.value));
		// Only neighbours that had troops are expected to catch it, each at the full duration of
		// 3.
		List<SBMFR_Tile> neighbours = first.graph_connections.Where(x => x.n_troops.value > 0).ToList();
		Assert.NotEmpty(neighbours);
		Assert.All(neighbours, x => Assert.Equal(3, plague.GET_remainingDuration(x)));
	}

	[Fact]
	public void the_diseases_panel_pages_through_the_diseases_and_lists_their_cases()
	{
		using UserData files = new UserData(("Diseases/Flu.txt", disease("Flu", 20, 10, 2)), ("Diseases/Plague.txt", disease("Plague", 50, 30, 4)));
		using Game game = MatchTests.host();
		// Names and numbers are read from the instances, so the test does not care which file
		// became which; the panel is expected to open on the first.
		SBMFR_Disease first = SBMFR_Disease.all_instances[0], second = SBMFR_Disease.all_instances[1];

		// The panel is absent until enableUI.
		Assert.DoesNotContain("DiseasePanel", game.screen());
		SBMFR_DiseaseManagerUI.instance.enableUI(); // the main game panel's disease button
		first.infectTile(tile("Ashford"));
		first.infectTile(tile("Jarrow"));
		game.frames(1); // the old cases go at the end of the frame
		Assert.Contains("DiseasePanel\n  Disease: " + first.disease_name.value + "\n  lethality_Text: Lethality: " + first.lethality.value + "\n  duration_Text: Duration: " + first.duration.value, game.screen());
		// Case\d* accepts numbered node names; the cases are expected in the order infected, each
		// at the full duration.
		Assert.Matches("Case\\d*\n  Tile: Ashford\n  RoundsLeft: " + first.duration.value + "\n  Colour: grey\nCase\\d*\n  Tile: Jarrow\n", game.screen());

		press(game, "nextDisease");
		game.frames(1);
		Assert.Contains("DiseasePanel\n  Disease: " + second.disease_name.value + "\n", game.screen());
		// The second disease has no cases, so none of the first's remain after paging.
		Assert.DoesNotContain("Tile: Ashford", game.screen());
		press(game, "nextDisease"); // stays on the last
		Assert.Contains("Disease: " + second.disease_name.value, game.screen());
		press(game, "previousDisease");
		Assert.Contains("Disease: " + first.disease_name.value + "\n", game.screen());
		// Paging back lists the first disease's cases again.
		Assert.Contains("Tile: Ashford", game.screen());
		press(game, "Close");
		Assert.DoesNotContain("DiseasePanel", game.screen());
	}

	[Fact]
	public void a_client_of_the_server_pages_through_its_diseases_and_after_a_round_sees_their_cases_on_the_servers_troops()
	{
		using UserData files = new UserData(("Diseases/Flu.txt", disease("Flu", 20, 10, 2)), ("Diseases/Plague.txt", disease("Plague", 50, 30, 4)));
		using PlayerTests.Match m = new PlayerTests.Match();
		// The client reads the same two files through the server, in the same order.
		SBMFR_Disease first = SBMFR_Disease.all_instances[0], second = SBMFR_Disease.all_instances[1];
		m.type("press OpenDiseaseUI");
		m.sees("DiseasePanel\n  Disease: " + first.disease_name.value + "\n  lethality_Text: Lethality: " + first.lethality.value + "\n  duration_Text: Duration: " + first.duration.value + "\n");
		m.type("press nextDisease");
		m.sees("DiseasePanel\n  Disease: " + second.disease_name.value + "\n  lethality_Text: Lethality: " + second.lethality.value + "\n  duration_Text: Duration: " + second.duration.value + "\n");

		endRound(); // the outbreak: a tile of each, as the server has them
		// Second first, because the client's panel was left on the second; each pass ends with
		// previousDisease, so the next pass finds the first.
		foreach (SBMFR_Disease disease in new[] { second, first })
		{
			SBMFR_Tile x = Assert.Single(disease.my_Tiles);
			// The pattern allows any number of two-space lines between the name and the case; the
			// message names the disease that failed.
			Assert.True(m.shows(m.client, "Disease: " + disease.disease_name.value + "\n(  .*\n)*Case\\d*\n  Tile: " + x.tile_name.value + "\n  RoundsLeft: " + disease.duration.value + "\n"), disease.disease_name.value);
			// The part of the host's tile line before " | " (name, team, troops) must show on the
			// client as well.
			m.sees(line(m.game, x.tile_name.value).Split(" | ")[0]);
			m.type("press previousDisease");
		}
	}

	[Fact]
	public void the_board_shows_the_start_of_game_blizzard_portals_and_flag_and_the_blizzard_bomb_and_portal_gun_add_more()
	{
		using Game game = MatchTests.host();
		// Only blizzards and capitals are turned off, so the default stable portals and flag are
		// placed.
		SceneBuilder.values(vars, ("n_blizards", 0));
		foreach (SBMFR_Team t in SBMFR_Team.all_instances) SceneBuilder.values(t, ("start_of_game_n_capitals", 0));
		SBMFR_MainGame.instance.startGame();
		List<SBMFR_Tile> portals = SBMFR_Tile.all_instances_with_stable_portal;
		Assert.Equal(2, portals.Count);
		// The two stable portals are linked to each other as graph connections.
		Assert.Contains(portals[1], portals[0].graph_connections);
		Assert.Contains(", portal", line(game, portals[0].tile_name.value));
		Assert.Contains(", flag", line(game, SBMFR_Tile.all_instances_with_flag.Single().tile_name.value));

		SBMFR_Team t0 = T(0);
		// Two tiles with neither portal nor flag are handed to team 0 before the items are used on
		// them.
		SBMFR_Tile[] free = SBMFR_Tile.all_instances_as_SBMFR.Where(x => !x.has_stable_portal.value && !x.has_flag.value).Take(2).ToArray();
		foreach (SBMFR_Tile x in free) x.my_Team_ID.value = 0;
		SBMFR_Tile bombed = free[0], shot = free[1];
		t0.purchased_items.Add(SBMFR.item_type_blizard_bomb);
		t0.purchased_items.Add(SBMFR.item_type_stable_portal_gun);
		// Each item is purchased first; TRY_useItem returns true when it was used.
		Assert.True(t0.TRY_useItem(bombed, SBMFR.item_type_blizard_bomb));
		Assert.True(t0.TRY_useItem(shot, SBMFR.item_type_stable_portal_gun));
		Assert.Contains(", blizzard | Mesh white", line(game, bombed.tile_name.value));
		Assert.DoesNotContain("Troops", line(game, bombed.tile_name.value));
		// The blizzard tile shows white, hides its troops and loses every connection.
		Assert.Empty(bombed.graph_connections);
		Assert.Contains(", portal | ", line(game, shot.tile_name.value));
		// The shot tile joins the portal network, linked to the first portal.
		Assert.Contains(portals[0], shot.graph_connections);
	}

	[Fact]
	public void tiles_take_their_team_neutral_or_blizzard_colour_fog_where_the_local_team_has_no_sight_and_the_bonus_colour_while_bonuses_show()
	{
		using Game game = MatchTests.host();
		// Team 0 is the local team with dense fog, so its sight decides what shows.
		SceneBuilder.values(T(0), ("is_local_Team", true), ("enable_dense_fow", true));
		SBMFR_MainGame.instance.startGame();
		string[] colours = { "red", "blue", "green" };
		foreach (SBMFR_Tile x in SBMFR_Tile.all_instances_as_SBMFR)
			Assert.Contains("| Mesh " + (x.has_blizard.value ? "white" : x.my_Team_ID.value == 0 ? "red" : "fog of war"), line(game, x.tile_name.value));
		SceneBuilder.values(T(0), ("enable_dense_fow", false));
		// Ownership flips between 1 and 2, so the value surely changes: team 1 becomes 2, any
		// other owner becomes 1.
		tile("Ashford").my_Team_ID.value = tile("Ashford").my_Team_ID.value == 1 ? 2 : 1; // a change of owner repaints the board
		foreach (SBMFR_Tile x in SBMFR_Tile.all_instances_as_SBMFR)
			Assert.Contains("| Mesh " + (x.has_blizard.value ? "white" : x.my_Team_ID.value < 0 ? "grey" : colours[x.my_Team_ID.value]), line(game, x.tile_name.value));

		Assert.DoesNotContain("BonusLegend", game.screen());
		press(game, "ShowBonuses");
		foreach (SBMFR_Tile x in SBMFR_Tile.all_instances_as_SBMFR)
			Assert.Contains("| Mesh " + (SBMFR_Bonus.all_instances[0].my_Tiles.Contains(x) ? "cyan" : "magenta"), line(game, x.tile_name.value));
		Assert.Contains("BonusLegend\n  Colour: cyan\n  Bonus: West +2\nBonusLegend\n  Colour: magenta\n  Bonus: East +3\n", game.screen());
	}

	[Fact]
	public void tile_labels_show_the_troops_and_team_disc_where_the_local_team_sees_and_the_ID_in_the_editor()
	{
		using Game game = MatchTests.host();
		SceneBuilder.values(vars, ("n_blizards", 0));
		SceneBuilder.values(T(0), ("is_local_Team", true), ("enable_dense_fow", true));
		SBMFR_MainGame.instance.startGame();
		string[] colours = { "red", "blue", "green" };
		foreach (SBMFR_Tile x in SBMFR_Tile.all_instances_as_SBMFR.Where(x => !x.has_blizard.value))
			Assert.EndsWith(x.my_Team_ID.value != 0 ? "| Mesh fog of war" : "| Mesh red, Troops " + x.n_troops.value + (x.has_capital.value ? "" : ", Disc0 red"), line(game, x.tile_name.value));
		SBMFR_Tile ashford = tile("Ashford");
		ashford.n_troops.value = 42;
		ashford.my_Team_ID.value = 0;
		Assert.EndsWith("| Mesh red, Troops 42, Disc0 red", line(game, "Ashford"));
		ashford.has_capital.value = true;
		// A capital on the tile removes the disc and keeps the troops.
		Assert.EndsWith("| Mesh red, Troops 42", line(game, "Ashford"));

		SBMFR_LevelEditor.instance.enable();
		SBMFR_Tile drawn = SBMFR_Map.instance.createTile(); // as the editor's tile mode makes one
		// A tile just drawn in the editor has an empty name, no team, no troops and shows its ID.
		Assert.Contains("\n  : neutral, 0 troops | ID " + drawn.ID.value + "\n", game.screen());
	}

	[Fact]
	public void a_bonus_border_takes_its_owners_colour_where_the_local_team_sees_the_whole_bonus_and_is_black_elsewhere()
	{
		using Game game = MatchTests.host();
		SBMFR_Bonus west = SBMFR_Bonus.all_instances[0];
		Assert.Contains("  bonus West | border black\n", game.screen());
		SceneBuilder.values(T(0), ("is_local_Team", true), ("enable_fow", true));
		// All of West goes to team 1, Jarrow to team 0, every other tile to team 2.
		foreach (SBMFR_Tile x in SBMFR_Tile.all_instances_as_SBMFR) x.my_Team_ID.value = west.my_Tiles.Contains(x) ? 1 : x.tile_name.value == "Jarrow" ? 0 : 2;
		Assert.Contains("  bonus West | border black\n", game.screen()); // team 0 sees only Jarrow and around it
		SceneBuilder.values(T(0), ("enable_fow", false));
		tile("Eastholm").my_Team_ID.value = 0;
		// With fog off and a tile of its own, team 0 sees all of West, whose owner, team 1,
		// colours the border blue.
		Assert.Contains("  bonus West | border blue\n", game.screen());
	}

	/// <summary>
	/// Team 0, the local team, plays a turn once the AI has placed the capitals, on a board set for it: it
	/// deploys on Ashford, airstrikes Glenmoor, attacks team 1's mined Fenwick, captures it, and fortifies
	/// Carrow from Ashford along Brimley. What the screen shows at the capitals and after each step.
	/// </summary>
	static Dictionary<string, string> turn()
	{
		// "capital" starts empty so the predicate can append every screen it polls: += gives a
		// string, never null, so the test passes on only capitals_mode_setup_complete.
		Dictionary<string, string> shown = new Dictionary<string, string>() { ["capital"] = "" };
		using Game game = MatchTests.host();
		SceneBuilder.values(vars, ("n_blizards", 0), ("n_stable_portals", 0), ("n_flags", 0));
		SceneBuilder.values(T(0), ("is_local_Team", true));
		SBMFR_MainGame.instance.startGame();
		Assert.True(game.until(() => (shown["capital"] += game.screen()) != null && vars.capitals_mode_setup_complete.value, 30, 0.5));
		// Every tile is reset to neutral with 1 troop and no capital or warlord, then the few
		// below are set.
		foreach (SBMFR_Tile x in SBMFR_Tile.all_instances_as_SBMFR) SceneBuilder.values(x, ("my_Team_ID", -1), ("n_troops", 1), ("has_capital", false), ("has_warlord", false));
		SceneBuilder.values(tile("Ashford"), ("my_Team_ID", 0), ("n_troops", 10));
		SceneBuilder.values(tile("Brimley"), ("my_Team_ID", 0));
		SceneBuilder.values(tile("Carrow"), ("my_Team_ID", 0));
		SceneBuilder.values(tile("Fenwick"), ("my_Team_ID", 1));
		SceneBuilder.values(tile("Jarrow"), ("my_Team_ID", 1));
		SBMFR_Team t1 = T(1), t0 = T(0);
		t1.startTurn();
		t1.purchased_items.Add(SBMFR.item_type_landmine);
		// Team 1's turn is started before it lays the landmine on Fenwick.
		Assert.True(t1.TRY_useItem(tile("Fenwick"), SBMFR.item_type_landmine));
		// Zeroed before startTurn, so n read afterwards holds only what this turn grants.
		t0.deployable_troops.value = 0;
		t0.startTurn();
		int n = t0.deployable_troops.value;
		Assert.True(t0.TRY_deploy(tile("Ashford"), n));
		// The real count is swapped for "+n" so the stored screen can be checked without knowing
		// n.
		shown["deploy"] = game.screen().Replace("Text +" + n, "Text +n");
		t0.purchased_items.Add(SBMFR.item_type_airstrike);
		Assert.True(t0.TRY_useItem(tile("Glenmoor"), SBMFR.item_type_airstrike));
		shown["airstrike"] = game.screen();
		// Nine of Ashford's troops attack the mined Fenwick.
		t0.TRY_attack(tile("Ashford"), tile("Fenwick"), 9, "TR");
		shown["attack"] = game.screen();
		t0.TRY_capture(2, false);
		shown["capture"] = game.screen();
		t0.TRY_enterFortifyState();
		// Two troops go from Ashford to Carrow; the arrows show the path runs through Brimley.
		t0.TRY_fortify(tile("Ashford"), tile("Carrow"), 2, false);
		shown["fortify"] = game.screen();
		// The screens are strings taken during the turn, so they outlive the game disposed on
		// return.
		return shown;
	}

	[Fact]
	public void deploy_attack_capture_and_fortify_float_their_troops_over_the_tiles_and_a_fortify_draws_arrows_along_its_path()
	{
		Dictionary<string, string> shown = turn();
		// Shadows the static tile and reads from a stored screen rather than the live one.
		string tile(string _step, string _name) => shown[_step].Split('\n').First(x => x.StartsWith("  " + _name + ": "));
		Assert.EndsWith(", Text +n", tile("deploy", "Ashford"));
		Assert.EndsWith(", Text -1", tile("attack", "Fenwick"));
		Assert.EndsWith(", Text -2", tile("capture", "Ashford"));
		Assert.Contains("Text +2", tile("capture", "Fenwick"));
		// The capture's -2 still floats over Ashford when the fortify adds its own.
		Assert.EndsWith(", Text -2, Text -2", tile("fortify", "Ashford"));
		Assert.EndsWith(", Text +2", tile("fortify", "Carrow"));
		// Arrows appear only once there is a fortify.
		Assert.DoesNotContain("  arrow ", shown["capture"]);
		Assert.Contains("  arrow Ashford -> Brimley\n  arrow Brimley -> Carrow\n", shown["fortify"]);
	}

	[Fact]
	public void capitals_the_local_turn_deploy_airstrike_attack_capture_landmine_and_fortify_play_their_sounds()
	{
		Dictionary<string, string> shown = turn();
		// The capital sound is sought in every screen polled while capitals were placed.
		Assert.Contains("  sound capital\n", shown["capital"]);
		foreach (string sound in new[] { "turn_start", "deploy" }) Assert.Contains("  sound " + sound + "\n", shown["deploy"]);
		foreach (string step in new[] { "airstrike", "attack", "capture", "fortify" }) Assert.Contains("  sound " + step + "\n", shown[step]);
		Assert.Contains("  sound landmine\n", shown["capture"]);
		// The landmine sounds at the capture of Fenwick, not at the attack.
		Assert.DoesNotContain("  sound landmine\n", shown["attack"]);
	}

	[Fact]
	public void a_used_nuke_flies_with_its_sound_then_explodes_with_its_own_over_the_tile_it_empties()
	{
		using Game game = match();
		SceneBuilder.values(tile("Glenmoor"), ("my_Team_ID", 1), ("n_troops", 6));
		T(0).purchased_items.Add(SBMFR.item_type_nuke);
		Assert.True(T(0).TRY_useItem(tile("Glenmoor"), SBMFR.item_type_nuke));
		// Right after use only the flight sound plays; the explosion comes in a later frame.
		Assert.Contains("  sound nuke_flying\n", game.screen());
		Assert.DoesNotContain("  sound nuke_explode\n", game.screen());
		Assert.True(game.until(() => game.screen().Contains("  sound nuke_explode\n")));
		Assert.DoesNotContain("  sound nuke_flying\n", game.screen());
		// The emptied tile keeps its owner, team 1, with 0 troops.
		Assert.StartsWith("  Glenmoor: team 1, 0 troops", line(game, "Glenmoor"));
	}

	[Fact]
	public void the_arrow_keys_pan_the_camera_the_wheel_and_its_buttons_change_its_height_and_it_recentres_when_the_game_starts()
	{
		using Game game = MatchTests.host();
		Vector3 start = SBMFR_CameraControls.the_camera.Position;
		Commands.run(game.tree, "key Up");
		Commands.run(game.tree, "key Left");
		Vector3 moved = SBMFR_CameraControls.the_camera.Position;
		// Up lowers Z, Left lowers X, and neither changes the height.
		Assert.True(moved.Z < start.Z && moved.X < start.X && moved.Y == start.Y);
		Commands.run(game.tree, "wheel up");
		Assert.Equal(start.Y - 1, SBMFR_CameraControls.the_camera.Position.Y);
		press(game, "Up");
		// The Up button scales the height by 1.1, compared to four decimal places: a start height
		// of 10 goes to 9 by the wheel, then 9.9.
		Assert.Equal((start.Y - 1) * 1.1f, SBMFR_CameraControls.the_camera.Position.Y, 4);
		press(game, "Down");
		Assert.True(SBMFR_CameraControls.the_camera.Position.Y < start.Y - 1);
		SBMFR_MainGame.instance.startGame();
		// On start the camera is expected at X and Z 0 and the height the wheel left, not the
		// buttons' height.
		Assert.Contains("  camera at (0, " + (start.Y - 1) + ", 0)\n", game.screen());
	}

	// PNGs of 4x2 and 2x2 pixels
	static readonly byte[] main_game_png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAQAAAACCAYAAAB/qH1jAAAAEklEQVR4nGP4z8DwHxkzoAsAAA8hD/EEN8afAAAAAElFTkSuQmCC");
	static readonly byte[] level_editor_png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAYAAABytg0kAAAAEUlEQVR4nGP4z8DwH4QZYAwAR8oH+WdZbrcAAAAASUVORK5CYII=");

	[Fact]
	public void the_maps_pictures_from_user_data_show_in_the_game_and_in_the_editor()
	{
		using UserData files = new UserData(("Preset/MainGame.png", main_game_png), ("Preset/LevelEditor.png", level_editor_png));
		using Game game = MatchTests.host();
		// No picture shows before the game starts.
		Assert.DoesNotContain("  picture ", game.screen());
		SBMFR_MainGame.instance.startGame();
		Assert.Contains("  picture MainGamePicture: 4x2\n", game.screen());
		Assert.DoesNotContain("LevelEditorPicture", game.screen());
		SBMFR_LevelEditor.instance.enable();
		// The editor shows its own picture, at the size the PNG gives.
		Assert.Contains("  picture LevelEditorPicture: 2x2\n", game.screen());
		// a game picture that is no PNG shows as none, and the editor's still loads
		File.WriteAllText(Path.Combine(Game.user_data_dir, "Preset", "MainGame.png"), "not a picture");
		// Reloading the map rereads both pictures from the folder.
		SBMFR_Map.instance.loadMap(true);
		Assert.DoesNotContain("MainGamePicture", game.screen());
		Assert.Contains("  picture LevelEditorPicture: 2x2\n", game.screen());
	}

	[Fact]
	public void a_dedicated_server_loads_its_diseases_and_its_client_gets_the_map_picture_and_tiles_that_show_the_troops_it_sends()
	{
		// A folder of its own for the server, beside the test's user data.
		string server_data = Game.user_data_dir + "-board-server";
		Directory.CreateDirectory(Path.Combine(server_data, "Preset"));
		Directory.CreateDirectory(Path.Combine(server_data, "Diseases"));
		File.WriteAllBytes(Path.Combine(server_data, "Preset", "MainGame.png"), main_game_png);
		File.WriteAllText(Path.Combine(server_data, "Diseases", "Plague.txt"), disease("Plague", 50, 30, 4));
		// the server: it loads its diseases once it hosts on port 12345, which another process's match may hold for a while
		string loaded = "[SBMFR_DiseaseManager] loading the disease at: " + Path.Combine(server_data, "Diseases", "Plague.txt");
		System.Text.StringBuilder output = new System.Text.StringBuilder();
		// Output arrives on another thread, so reads and appends share one lock.
		bool has(string _text) { lock (output) return output.ToString().Contains(_text); }
		System.Diagnostics.Process server = null;
		// At most five tries: each kills the previous server, waits up to 60 s until port 12345
		// can be bound on loopback, starts the server and waits up to 10 s for the loading line.
		for (int attempt = 0; attempt < 5 && !has(loaded); attempt++)
		{
			// Null on the first try; Kill(true) also ends the server's child processes.
			server?.Kill(true);
			System.Threading.SpinWait.SpinUntil(() => { try { System.Net.Sockets.TcpListener port = new(System.Net.IPAddress.Loopback, 12345); port.Start(); port.Stop(); return true; } catch (System.Net.Sockets.SocketException) { return false; } }, 60000);
			server = Game.start("--server", server_data);
			server.OutputDataReceived += (_, _line) => { lock (output) output.AppendLine(_line.Data); };
			server.BeginOutputReadLine();
			System.Threading.SpinWait.SpinUntil(() => has(loaded), 10000);
		}
		Assert.True(has(loaded));
		try
		{
			using Game game = new Game();
			// Each poll calls startClient again and waits up to 1 for the bridge to report
			// enabled.
			Assert.True(game.until(() => { MultiplayerBridge_Godot.startClient("127.0.0.1", 12345); return game.until(() => MultiplayerBridge_Godot.is_enabled.value, 1); }, 20));
			Assert.True(game.until(() => SBMFR_HumanPlayer.local_player != null && game.screen().Contains("[GoToLobby]")));
			press(game, "GoToLobby");
			Assert.True(game.until(() => game.screen().Contains("[startGame]")));
			press(game, "startGame");
			Assert.True(game.until(() => game.screen().Contains("  picture MainGamePicture: 4x2\n"), 20));
			Assert.True(game.until(() => SBMFR_Tile.all_instances_as_SBMFR.Count(x => x.my_Team_ID.value >= 0) == 6));
			// Every tile without a blizzard shows on the client the troops the server sent for it.
			Assert.All(SBMFR_Tile.all_instances_as_SBMFR.Where(x => !x.has_blizard.value), x => Assert.Contains(", Troops " + x.n_troops.value, line(game, x.tile_name.value)));
		}
		finally { server.Kill(true); }
	}

	[Fact]
	public void the_water_shows_while_the_game_runs()
	{
		using Game game = MatchTests.host();
		Assert.DoesNotContain("  Water\n", game.screen());
		SBMFR_MainGame.instance.startGame();
		// The water appears only once the game has started.
		Assert.Contains("  Water\n", game.screen());
	}
}
