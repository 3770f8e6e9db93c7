/*
 * Exercises the game's shared framework through the Game helper: settings saved to PlayerPrefs.cfg
 * and read back by later starts, translated texts, culture-independent saving of vectors, meshes
 * built from an outline, HUD sounds and quitting, typed commands, and hosting or joining over the
 * network. Tests run one at a time and share one user data directory per process, so tests that
 * change a saved setting set it back before their game is disposed.
 */
using Godot;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

public class FrameworkTests
{
	[Fact]
	public void a_setting_is_kept_across_starts_and_texts_follow_the_language()
	{
		using (Game game = new Game())
		{
			Assert.Equal("Quit", game.main.GetNode<Button>("HUD/Quit").Text);
			// Setting the observable index re-translates texts already on screen, with no frame
			// run in between.
			PrototypingAssets.current_language_index.value = 1;
			Assert.Equal("renunciar", game.main.GetNode<Button>("HUD/Quit").Text);
			Assert.Equal("Idioma", game.main.GetNode<Label>("SBMFR_MainGameUI_SettingsMenu/MainGameUI_SettingsMenuPanel/LanguageLabel").Text);
		}
		// Once the first game is gone, the setting's key is found in PlayerPrefs.cfg in the
		// directory every Game in this process shares.
		Assert.Contains("current_language_index", File.ReadAllText(Path.Combine(Game.user_data_dir, "PlayerPrefs.cfg")));

		// The second process gets the same directory instead of a fresh one, so it must load the
		// saved language; "quit" ends it, which lets ReadToEnd return.
		Process next_start = Game.start("", Game.user_data_dir);
		next_start.StandardInput.WriteLine("screen");
		next_start.StandardInput.WriteLine("quit");
		string output = next_start.StandardOutput.ReadToEnd();
		next_start.WaitForExit();
		Assert.Contains("[Quit] renunciar", output);
		using (Game game = new Game())
		{
			// Puts the language back to index 0 so the tests that follow start from it.
			PrototypingAssets.current_language_index.value = 0;
		}
	}

	[Fact]
	public void a_saved_list_of_points_is_restored_on_a_comma_decimal_locale()
	{
		using Game game = new Game();
		CultureInfo culture = CultureInfo.CurrentCulture;
		// Under de-DE the decimal separator is a comma, so 0.5 and -2.25 show whether the saved
		// text is written and read independently of culture; the finally block restores the old
		// culture.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			ObservableVector3List points()
			{
				// Each call builds a new list bound to the "points" key, so the second call can
				// only get its items by reading what the first one wrote.
				ObservableVector3List list = SceneBuilder.fill(new ObservableVector3List());
				SceneBuilder.set(list, "player_prefs_string", "points");
				SceneBuilder.set(list, "write_player_prefs", true);
				game.main.AddChild(list);
				return list;
			}
			points().SET_items(new[] { new Vector3(0.5f, 1, -2.25f) });
			Assert.Equal(new[] { new Vector3(0.5f, 1, -2.25f) }, points());
		}
		finally { CultureInfo.CurrentCulture = culture; }
	}

	[Fact]
	public void a_tile_outline_becomes_a_mesh()
	{
		Vector3[] outline = { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 0, 1), new Vector3(0, 0, 1) };
		Godot.Collections.Array flat = ShapeCreator.createMesh(outline).SurfaceGetArrays(0);
		Assert.Equal(4, ((Vector3[])flat[(int)Mesh.ArrayType.Vertex]).Length);
		int[] triangles = (int[])flat[(int)Mesh.ArrayType.Index];
		Assert.Equal(6, triangles.Length);
		// A square gives two triangles, six indices, that use all four corners.
		Assert.Equal(4, triangles.Distinct().Count());

		Godot.Collections.Array solid = ShapeCreator.createMesh(outline, _3d: true).SurfaceGetArrays(0);
		Assert.Equal(8, ((Vector3[])solid[(int)Mesh.ArrayType.Vertex]).Length);
		int[] faces = (int[])solid[(int)Mesh.ArrayType.Index];
		// the top, a wall of two triangles for each of the four edges, the reversed top on the copy
		Assert.Equal(6 + 4 * 6 + 6, faces.Length);
		// The copy's vertices are indices 4 to 7, so its face is the top's triangles shifted by
		// four in reverse order, which flips their winding.
		Assert.Equal(triangles.Select(x => x + 4).Reverse(), faces.Skip(faces.Length - 6));
		Assert.Equal(8, ((Vector3[])solid[(int)Mesh.ArrayType.Normal]).Length);
	}

	[Fact]
	public void the_frame_rate_shows_and_the_quit_button_plays_its_sound_and_quits()
	{
		using Game game = new Game();
		// Forty frames of 1/60 s give the counter time to report; it reads 60 because Game always
		// steps by 1/60 s.
		game.frames(40);
		Assert.Equal("FPS: 60", game.main.GetNode<Label>("HUD/FrameRate").Text);

		AudioStreamPlayer player = game.main.GetNode<AudioStreamPlayer>("HUD/QuitButtonSFX/my_AudioStreamPlayer");
		Assert.False(player.Playing);
		game.main.GetNode<Button>("HUD/Quit").EmitSignalPressed();
		Assert.True(player.Playing);
		Assert.True(game.tree.QuitRequested);

		// a sound's 3D players get it too
		ResourceLoader_AudioStream sound = new ResourceLoader_AudioStream();
		AudioStreamPlayer3D player_3d = new AudioStreamPlayer3D();
		// The path is set before the node enters the tree; once it does, the 3D player in its list
		// is given the loaded stream.
		SceneBuilder.set(sound, "path", "res://Audio/deploy.wav");
		SceneBuilder.get<Godot.Collections.Array<AudioStreamPlayer3D>>(sound, "my_AudioStreamPlayer3Ds").Add(player_3d);
		game.main.AddChild(sound);
		Assert.Same(sound.loaded_AudioStream, player_3d.Stream);
	}

	[Fact]
	public void the_settings_menu_opens_from_the_hud_sets_the_language_and_the_volume_kept_across_starts_and_its_buttons_play_the_sound()
	{
		using (Game game = new Game())
		{
			AudioStreamPlayer player = game.main.GetNode<AudioStreamPlayer>("HUD/SettingsButtonSFX/my_AudioStreamPlayer");
			Assert.Equal(0f, player.VolumeDb, 3);
			Commands.run(game.tree, "press Settings");
			Assert.True(player.Playing);
			Commands.run(game.tree, "select Language 1");
			Assert.Contains("LanguageLabel: Idioma", game.screen());
			Assert.Contains("[Settings] Ajustes", game.screen());
			Commands.run(game.tree, "type Volume 0.5");
			// A linear volume of 0.5 is 20·log10(0.5) ≈ -6.021 dB.
			Assert.Equal(-6.021f, player.VolumeDb, 2);
			Commands.run(game.tree, "press Close");
			Assert.DoesNotContain("MainGameUI_SettingsMenuPanel", game.screen());
			Assert.True(game.main.GetNode<AudioStreamPlayer>("SBMFR_MainGameUI_SettingsMenu/CloseButtonSFX/my_AudioStreamPlayer").Playing);
		}
		using (Game game = new Game())
		{
			Assert.Equal(-6.021f, game.main.GetNode<AudioStreamPlayer>("HUD/SettingsButtonSFX/my_AudioStreamPlayer").VolumeDb, 2);
			Assert.Equal(1, PrototypingAssets.current_language_index.value);
			// Both settings are set back to their defaults before this game is disposed.
			PrototypingAssets.current_language_index.value = 0;
			game.main.GetNode<ObservableFloat>("master_volume").value = 1f;
		}
	}

	[Fact]
	public void a_typed_command_without_its_word_or_with_one_it_cannot_read_prints_the_commands_and_the_client_goes_on()
	{
		using Game game = new Game();
		using WebServiceTests.Printed printed = new WebServiceTests.Printed();
		foreach (string line in new[] { "press", "key Foo", "wait x" }) Assert.Equal(0, Commands.run(game.tree, line));
		// Splitting on the usage text gives one piece more than the number of prints, so three
		// unreadable lines must give three prints.
		Assert.Equal(3, printed.ToString().Split("commands: press NAME").Length - 1);
	}

	[Fact]
	public void a_client_joins_a_dedicated_server_and_leaves_and_the_port_can_be_hosted_again()
	{
		Process server = Game.start("--server");
		try
		{
			using Game game = new Game();
			// The server process may not be listening yet, so each retry starts the client again
			// and waits up to a second for it to connect, within the outer ten seconds.
			Assert.True(game.until(() =>
			{
				MultiplayerBridge_Godot.startClient("127.0.0.1", 12345);
				return game.until(() => MultiplayerBridge_Godot.is_enabled.value, 1);
			}));
			Assert.True(PrototypingAssets.run_client_code.value);
			Assert.False(PrototypingAssets.run_server_code.value);
			// Peer 1 is the server in Godot's multiplayer API.
			Assert.Contains(1, game.main.Multiplayer.GetPeers());

			MultiplayerBridge_Godot.shutdown();
			Assert.False(MultiplayerBridge_Godot.is_enabled.value);
			Assert.False(PrototypingAssets.run_client_code.value);

			// Waiting for the killed server to exit frees port 12345 before this process hosts on
			// it.
			server.Kill();
			server.WaitForExit();
			MultiplayerBridge_Godot.startServer(12345, 4);
			Assert.True(MultiplayerBridge_Godot.is_enabled.value);
			Assert.True(PrototypingAssets.run_server_code.value);
			MultiplayerBridge_Godot.shutdown();
			// Hosting again right after shutdown shows the port was released.
			MultiplayerBridge_Godot.startServer(12345, 4);
			Assert.True(MultiplayerBridge_Godot.is_enabled.value);
			MultiplayerBridge_Godot.shutdown();
		}
		finally
		{
			// Kills the server if an assertion failed before it was stopped.
			if (!server.HasExited) server.Kill();
		}
	}
}
