/*
 * Drives the main game UI and its panels the way a player would: it presses and types into named
 * controls through console commands, then reads back the text the screen renders. Each test uses
 * one of two setups. `match` hosts a local three-team AI scene and starts the game. `Client`
 * starts the web service and a `--server` process, walks the local game through the lobby, and can
 * join a team before it starts. Values that come over the network are awaited with `game.until`,
 * and the expected text is built from the same team, log or simulator values that feed the panel.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The main game UI and its panels (issue 6), read through the screen where a person would: on a client of
/// a `--server` process where what a panel shows comes over the network, else on a hosting scene
/// (MatchTests.host: 3 AI teams).
/// </summary>
public class MainGameUITests
{
	/// <summary>
	/// Looks up a team by its ID through `GET_Team`, so each test can reach team state directly.
	/// </summary>
	static SBMFR_Team T(int _ID) => SBMFR_Team.GET_Team(_ID);
	/// <summary>
	/// Clicks a control by name: the text becomes a `press` console command run on the scene tree.
	/// </summary>
	static void press(Game _game, string _name) => Commands.run(_game.tree, "press " + _name);
	static void type(Game _game, string _name, string _text) => Commands.run(_game.tree, "type " + _name + " " + _text);
	/// <summary>
	/// Returns the first screen line of the form "  name: value", or "" when there is none, so a
	/// test can compare the whole line, two-space indent included, against its expected text.
	/// </summary>
	static string line(Game _game, string _name) => _game.screen().Split('\n').FirstOrDefault(x => x.StartsWith("  " + _name + ": ")) ?? "";
	/// <summary>
	/// Wrapping the name in newlines makes it match only a line that is exactly the panel name;
	/// "Team_MainGameUIPanel" contains the name but has no newline directly before it, so it does
	/// not match.
	/// </summary>
	const string MAIN = "\nMainGameUIPanel\n";

	/// <summary>A hosting scene whose match has started: the main game UI shows.</summary>
	static Game match()
	{
		Game game = MatchTests.host();
		SBMFR_MainGame.instance.startGame();
		// One frame lets the UI switch to the main game panel after `startGame` before the screen
		// is read.
		game.frames(1);
		Assert.Contains(MAIN, game.screen());
		return game;
	}

	/// <summary>
	/// A client (this process) of a `--server` process and the web service, in a match it has started from
	/// the lobby, holding the team with that ID (-1: none, all teams AI). Disposing kills the processes.
	/// </summary>
	sealed class Client : IDisposable
	{
		/// <summary>
		/// The two helper processes this client talks to; `game` is the client scene in this
		/// process.
		/// </summary>
		public LobbyTests.Other service, server;
		public Game game;

		/// <summary>
		/// The order matters: the service and the server must be running before the client sets a
		/// username and joins. The lobby must show both the start button and the JoinTeam2 button
		/// before any team is chosen or the match is started.
		/// </summary>
		public Client(int _team = -1)
		{
			try
			{
				service = LobbyTests.Other.service();
				server = new LobbyTests.Other("--server");
				game = new Game();
				LobbyTests.username(game);
				LobbyTests.join(game);
				press(game, "GoToLobby");
				Assert.True(game.until(() => game.screen().Contains("[startGame]") && game.screen().Contains("[JoinTeam2]")));
				if (_team >= 0)
				{
					press(game, "JoinTeam" + _team);
					// Waits until the server has handed this client the team; `?.` keeps the check
					// false, rather than throwing, while no local team exists yet.
					Assert.True(game.until(() => SBMFR_Team.local_Team?.team_ID.value == _team));
				}
				press(game, "startGame");
				// Not part of the original line: see 61 below.
				Assert.True(game.until(() => game.screen().Contains(MAIN)));
			}
			catch { Dispose(); throw; }
		}

		public void Dispose()
		{
			// The null checks cover a constructor that failed partway; `finally` disposes the
			// client scene even when a process dispose throws.
			try { server?.Dispose(); service?.Dispose(); }
			finally { game?.Dispose(); }
		}
	}

	[Fact]
	public void the_dice_calculator_shows_the_chance_that_an_attack_wins()
	{
		using Game game = match();
		press(game, "OpenDiceCalculator");
		Assert.Contains(MAIN, game.screen()); // it leaves the main game UI open
		type(game, "Attackers", "1");
		type(game, "Defenders", "1");
		Assert.Equal("  WinChance: 41.7%", line(game, "WinChance")); // one die against one: 15/36
		type(game, "Attackers", "2");
		Assert.Equal("  WinChance: 75.4%", line(game, "WinChance")); // 1 - 91/216 * 21/36
		type(game, "Attackers", "10");
		type(game, "Defenders", "5");
		// Larger counts are checked against the battle simulator itself. The fourth argument is
		// false here and true for the capital case below, and `ToString("0.0", InvariantCulture)`
		// matches the panel's one-decimal text whatever the machine's locale.
		float open = SBMFR_BattleSimulator.GET_percentageChance(10, 5, SBMFR_Team.attack_method_true_random, false, false, false);
		Assert.Equal("  WinChance: " + open.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + "%", line(game, "WinChance"));
		press(game, "Capital"); // a capital defends with three dice
		float capital = SBMFR_BattleSimulator.GET_percentageChance(10, 5, SBMFR_Team.attack_method_true_random, true, false, false);
		// Before comparing the text, the capital case is checked to be strictly less likely to win
		// than the open one.
		Assert.True(capital < open);
		Assert.Equal("  WinChance: " + capital.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + "%", line(game, "WinChance"));
		press(game, "close");
		Assert.DoesNotContain("DiceCalculatorUIPanel", game.screen());
	}

	[Fact]
	public void the_battle_log_shows_the_servers_log_twelve_lines_a_page_and_scrolls()
	{
		using Client client = new Client();
		Game game = client.game;
		SBMFR_BattleLog log = SBMFR_BattleLog.instance;
		// More than 13 server lines ensures a page scrolled down by one still holds a full 12
		// lines. The wait allows for the log arriving from the server.
		Assert.True(game.until(() => log.server_log.Count > 13 && log.human_log.Count > 0, 20));
		Assert.Contains("LoadMap:Preset", log.server_log); // the server's: a client runs no rules
		// Cuts the screen at the battle log panel's header and collects the text after each "
		// Line: " or "  LineN: " entry, in screen order.
		List<string> shown()
		{
			game.frames(1); // the old lines go at the end of the frame
			string screen = game.screen();
			screen = screen.Substring(screen.IndexOf("\nBattleLogUIPanel\n"));
			return Regex.Matches(screen, "^  Line\\d*: (.*)$", RegexOptions.Multiline).Select(x => x.Groups[1].Value).ToList();
		}

		press(game, "BattleLog");
		// The battle log replaces the main UI rather than overlaying it.
		Assert.DoesNotContain(MAIN, game.screen());
		// The panel opens on the human-readable log; ServerLog switches it to the server's
		// entries.
		Assert.Equal(log.human_log.Take(12), shown());
		press(game, "ServerLog");
		Assert.Equal(log.server_log.Take(12), shown());
		press(game, "ScrollDown");
		Assert.Equal(log.server_log.Skip(1).Take(12), shown());
		press(game, "ScrollUp");
		// After one scroll down, two scroll-ups must leave the view at the top, not before it.
		press(game, "ScrollUp"); // no further than the first line
		Assert.Equal(log.server_log.Take(12), shown());
		press(game, "CloseBattleLog");
		Assert.DoesNotContain("BattleLogUIPanel", game.screen());
		Assert.Contains(MAIN, game.screen());
	}

	[Fact]
	public void the_victory_conditions_show_the_local_teams_tiles_capitals_and_flags_against_the_goals()
	{
		using Client client = new Client(1);
		Game game = client.game;
		press(game, "OpenVictoryConditionsUI");
		Assert.DoesNotContain(MAIN, game.screen());
		SBMFR_Team team = T(1);
		// Builds the whole expected panel from team 1's own counts against its goals. Tiles with a
		// capital and tiles with a flag are counted from `my_Tiles`, so the text follows whatever
		// the synced board holds.
		string shows() => "Team_VictoryConditionsUIPanel\n  WorldDomination: World Domination: " + team.my_Tiles.Count + "/" + team.world_domination_n_Tiles + "\n  CapitalConquest: Capitals: "
			+ team.my_Tiles.Count(x => x.has_capital.value) + "/" + team.capital_conquest_n_capitals + "\n  FlagConquest: Flags: " + team.my_Tiles.Count(x => x.has_flag.value) + "/" + team.flag_conquest_n_flags + "\n  [Close]\n";
		// Both the team's tiles and the panel text arrive over the network, so the check waits for
		// them. On a timeout, the screen becomes the failure message.
		Assert.True(game.until(() => team.my_Tiles.Count > 0 && game.screen().Contains(shows())), game.screen());
		Assert.Equal(9, team.world_domination_n_Tiles); // the tiles but the blizzard's
		press(game, "Close");
		Assert.Contains(MAIN, game.screen());
	}

	[Fact]
	public void the_scoreboard_row_of_the_team_to_play_counts_down_its_turn()
	{
		using Client client = new Client(0);
		Game game = client.game;
		string name = SBMFR_HumanPlayer.local_player.username.value;
		int seconds()
		{
			// Finds the scoreboard block whose TeamName is the local player's name, lazily
			// skipping its other indented lines up to TurnTimer. It returns -1 when that row is
			// not on screen.
			Match row = Regex.Match(game.screen(), "Team_MainGameUIPanel\n  TeamName: " + name + "\n(?:  .*\n)*?  TurnTimer: (\\d+)\n");
			return row.Success ? int.Parse(row.Groups[1].Value) : -1;
		}
		// the player's team places its capital first, and has the turn's 60 seconds for it
		int first = 0;
		// The assignment inside the condition records the first positive timer value seen while
		// team 0 holds the turn.
		Assert.True(game.until(() => T(0).is_my_turn.value && (first = seconds()) > 0), game.screen());
		Assert.InRange(first, 1, 60);
		Assert.True(game.until(() => seconds() < first, 5));
		// Team 0's row must also show its tile count, the sum of troops over its tiles, no cards
		// and the colour red.
		Assert.Contains("TeamName: " + name + "\n  Tiles: " + T(0).my_Tiles.Count + "\n  Troops: " + T(0).my_Tiles.Sum(x => x.n_troops.value) + "\n  Cards: 0\n  Colour: red\n", game.screen());
	}

	[Fact]
	public void the_turn_number_shows_the_servers_turn()
	{
		using Client client = new Client();
		Game game = client.game;
		// each turn as the server has it, the next one too
		string turn = "";
		// Reads the turn number from the server's board text (a line starting "  turn N:") and
		// compares it with the client's TurnNumber line. `turn` keeps the last value read so a
		// timeout reports it.
		bool same() => (turn = Regex.Match(client.server.board(game), "^  turn (\\d+):").Groups[1].Value) != "" && line(game, "TurnNumber") == "  TurnNumber: Turn: " + turn;
		Assert.True(game.until(same, 10), turn);
		string first = turn;
		// A second, later turn matching as well shows that the display updates rather than only
		// being correct once.
		Assert.True(game.until(() => same() && turn != first, 30), turn);
	}

	[Fact]
	public void the_diseases_panel_opens_from_the_main_game_UI_and_pages_through_the_diseases()
	{
		// Two disease definitions are written into the user data folder before the match so the
		// game loads them. Flu gets lethality 10 and Plague 30.
		string[] files = new[] { "Flu", "Plague" }.Select(x => Path.Combine(Game.user_data_dir, "Diseases", x + ".txt")).ToArray();
		Directory.CreateDirectory(Path.GetDirectoryName(files[0]));
		foreach (var (file, lethality) in files.Zip(new[] { 10, 30 }))
			File.WriteAllText(file, $"disease_name:{Path.GetFileNameWithoutExtension(file)}\ninfectivity:20\nduration:3\nlethality:{lethality}\nstart_chance:0\nstart_n_Tiles:1\n");
		// `finally` deletes the files even when an assertion throws, so later runs do not load
		// them.
		try
		{
			using Game game = match();
			// The load order of the diseases is not assumed. The first and second are taken from
			// `all_instances`, and the expected lethality is chosen by name.
			string first = SBMFR_Disease.all_instances[0].disease_name.value, second = SBMFR_Disease.all_instances[1].disease_name.value;
			press(game, "OpenDiseaseUI");
			Assert.DoesNotContain(MAIN, game.screen());
			Assert.Contains("DiseasePanel\n  Disease: " + first + "\n  lethality_Text: Lethality: " + (first == "Flu" ? 10 : 30) + "\n", game.screen());
			press(game, "nextDisease");
			Assert.Contains("DiseasePanel\n  Disease: " + second + "\n", game.screen());
			Assert.DoesNotContain("Disease: " + first, game.screen());
			press(game, "previousDisease");
			Assert.Contains("DiseasePanel\n  Disease: " + first + "\n", game.screen());
			press(game, "Close");
			Assert.DoesNotContain("DiseasePanel", game.screen());
			Assert.Contains(MAIN, game.screen());
		}
		finally { foreach (string file in files) File.Delete(file); }
	}

	[Fact]
	public void at_game_over_the_main_game_UI_gives_way_to_each_teams_placement()
	{
		using Game game = match();
		Assert.DoesNotContain("GameOverUIPanel", game.screen());
		// An all-AI match is left to run until the game-over flag is set.
		Assert.True(game.until(() => SBMFR_MainGameVariables.instance.game_over_flag.value, 60, 0.5));
		string screen = game.screen();
		Assert.DoesNotContain(MAIN, screen);
		// Every team's placement index (0 to 2 with three teams) is mapped to its ordinal text and
		// checked in that team's row.
		foreach (SBMFR_Team team in SBMFR_Team.all_instances)
			Assert.Contains("Team_GameOverUIPanel\n  TeamName: Team" + team.team_ID.value + "\n  Placement: " + new[] { "1st", "2nd", "3rd" }[team.game_over_placement] + "\n", screen);
		Assert.Contains("GameOverUIPanel\n  [returnToMainMenu]", screen);
		// The one team flagged as winner must be the one whose row reads "1st".
		Assert.Equal("1st", Regex.Match(screen, "Team_GameOverUIPanel\n  TeamName: Team" + Assert.Single(SBMFR_Team.all_instances, x => x.is_winner.value).team_ID.value + "\n  Placement: (\\w+)").Groups[1].Value);
	}
}
