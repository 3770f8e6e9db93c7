using Godot;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The jobs of a client on a dedicated server: one side in this process, the other (the server or a
/// client) a second process of the built game, and the game's web service's stand-in beside them.
/// </summary>
public class LobbyTests
{
	[Fact]
	public void a_client_joins_from_the_server_browser_and_goes_to_the_lobby_with_a_row_per_team()
	{
		using Other service = Other.service();
		using Other server = new Other("--server");
		using Game game = new Game();
		username(game);
		press(game, "ServerBrowser");
		// The server browser's list gets twenty seconds here instead of the default ten.
		Assert.True(game.until(() => game.screen().Contains("[Join]"), 20));
		press(game, "Join");
		Assert.True(game.until(() => game.screen().Contains("GameSetupMenuPanel")));
		Assert.Contains("[GoToLobby]", game.screen());
		// The setup panel can be on screen before the local player exists, and the lobby steps
		// need that player, so it is awaited on its own.
		Assert.True(game.until(() => SBMFR_HumanPlayer.local_player != null));

		press(game, "GoToLobby");
		Assert.True(game.until(() => game.screen().Contains("LobbyMenuPanel")));
		// Each match is a panel header followed by a newline, so a count of exactly three means
		// three team rows.
		Assert.True(game.until(() => Regex.Matches(game.screen(), "Team_LobbyUIPanel\n").Count == 3));
		// For i = 1 this expects "Team_LobbyUIPanel\n  TeamName: Team1\n  [JoinTeam1] Join
		// Team\n", which is the default name with an enabled button.
		for (int i = 0; i < 3; i++) Assert.Contains("Team_LobbyUIPanel\n  TeamName: Team" + i + "\n  [JoinTeam" + i + "] Join Team\n", game.screen());
		Assert.DoesNotContain("GameSetupMenuPanel", game.screen());
	}

	[Fact]
	public void a_team_that_a_player_holds_is_disabled_for_everyone_and_shows_the_players_name()
	{
		using Other service = Other.service();
		using Other server = new Other("--server");
		using Game game = new Game();
		string my_name = username(game);
		join(game);
		press(game, "GoToLobby");
		Assert.True(game.until(() => game.screen().Contains("[JoinTeam1] Join Team\n")));

		using Other other = new Other();
		other.send("press ServerBrowser");
		// Other.until steps this process's frames while it polls the other process's screen, so
		// both ends of the connection keep running.
		Assert.True(other.until(game, "[Join]", 20));
		other.send("press Join");
		Assert.True(other.until(game, "LobbyMenuPanel"));

		press(game, "JoinTeam1");
		// A held team shows its holder's account name in place of the default name, and its button
		// is marked disabled.
		Assert.True(game.until(() => game.screen().Contains("TeamName: " + my_name + "\n  [JoinTeam1] Join Team (disabled)")));
		Assert.Equal(1, SBMFR_HumanPlayer.local_player.my_Team_ID.value);
		Assert.True(SBMFR_Team.GET_Team(1).is_local_Team.value);
		Assert.True(other.until(game, "TeamName: " + my_name + "\n  [JoinTeam1] Join Team (disabled)"));

		// the other player can only take another team, which then is disabled here
		other.send("press JoinTeam2");
		// The lookahead (?!Team2) needs the row's name to differ from the default Team2, which
		// means the other player holds it, while the local player stays on team 1.
		Assert.True(game.until(() => Regex.IsMatch(game.screen(), "TeamName: (?!Team2)\\w+\n  \\[JoinTeam2\\] Join Team \\(disabled\\)")));
		Assert.Equal(1, SBMFR_HumanPlayer.local_player.my_Team_ID.value);
		// Two human players are known here: the local one and the other client's.
		Assert.Equal(2, SBMFR_HumanPlayer.all_instances.Count);
	}

	[Fact]
	public void the_server_starts_the_match_from_the_lobby_and_the_clients_follow_it_as_the_AI_plays()
	{
		using Other service = Other.service();
		using Other server = new Other("--server");
		using Game game = new Game();
		username(game);
		// The counters catch turn starts and deploys raised in this process while it follows the
		// match.
		int n_events = 0;
		Action<SBMFR_Team> count_turn = (_) => n_events++;
		Action<SBMFR_Team.EventInfo_Ondeploy> count_deploy = (_) => n_events++;
		SBMFR_Team.OnstartTurn += count_turn;
		SBMFR_Team.Ondeploy += count_deploy;
		try
		{
			join(game);
			press(game, "GoToLobby");
			Assert.True(game.until(() => game.screen().Contains("[startGame]")));
			press(game, "startGame");
			// A match counts as under way only once game_started is set and the turn number has
			// passed zero.
			Assert.True(game.until(() => SBMFR_MainGameVariables.instance.game_started.value && SBMFR_MainGameVariables.instance.turn_number.value > 0));
			Assert.DoesNotContain("LobbyMenuPanel", game.screen());

			// the board, the turn and whose turn it is, as the server has them, a few moves apart
			string last = "";
			for (int i = 0; i < 3; i++)
			{
				string board = "";
				// The assignment inside the condition keeps the last board read, so after the
				// wait, board holds one that differs from last and names whose turn it is.
				Assert.True(game.until(() => (board = server.board(game)) != last && board.Contains(" to play"), 20));
				// The client then has five seconds to show the same board. Three differing boards
				// in a row show that it follows successive moves, not just one.
				Assert.True(game.until(() => Other.board(game.screen()) == board, 5), "the client's board\n" + Other.board(game.screen()) + "\nis not the server's\n" + board);
				last = board;
			}
			Assert.Equal(3, SBMFR_Team.all_instances.Count);
			// At least one tile owned by a team (ID 0 or more) with troops on it must have reached
			// this client.
			Assert.Contains(SBMFR_Tile.all_instances_as_SBMFR, x => x.my_Team_ID.value >= 0 && x.n_troops.value > 0);
			Assert.True(n_events > 0);
		}
		finally
		{
			// The events are static, so the handlers are removed in the finally block; otherwise
			// they would outlive this test and keep counting in later ones.
			SBMFR_Team.OnstartTurn -= count_turn;
			SBMFR_Team.Ondeploy -= count_deploy;
		}
	}

	[Fact]
	public void game_over_reaches_the_clients_with_the_placements_and_the_server_is_ready_again_when_they_have_gone()
	{
		using Other service = Other.service();
		using Game game = new Game(true);
		using Other client = new Other();
		client.send("press ServerBrowser");
		Assert.True(client.until(game, "[Join]", 20));
		client.send("press Join");
		Assert.True(client.until(game, "[GoToLobby]"));
		client.send("press GoToLobby");
		Assert.True(client.until(game, "[startGame]"));
		client.send("press startGame");
		Assert.True(game.until(() => SBMFR_MainGameVariables.instance.game_started.value));

		// the server plays the AI's moves at once, many frames a second
		Assert.True(game.until(() => SBMFR_MainGameVariables.instance.game_over_flag.value, 120, 0.25));
		foreach (SBMFR_Team team in SBMFR_Team.all_instances)
		{
			// Placements count from 0, so placement 0 reads "1st" and placement 2 reads "3rd".
			string placement = new[] { "1st", "2nd", "3rd" }[team.game_over_placement];
			Assert.True(client.until(game, "Team_GameOverUIPanel\n  TeamName: Team" + team.team_ID.value + "\n  Placement: " + placement + "\n", 20));
		}
		Assert.True(client.until(game, "GameOverUIPanel\n  [returnToMainMenu]"));

		client.send("press returnToMainMenu");
		Assert.True(client.until(game, "MainMenuPanel"));
		// Once its only client has gone, the server must have no players and no running game.
		Assert.True(game.until(() => MultiplayerBridge_Godot.n_players == 0 && !SBMFR_MainGameVariables.instance.game_started.value));
		Assert.False(SBMFR_DedicatedServer.instance.in_lobby.value);
		// The emptiness check on teams comes after two more frames.
		game.frames(2);
		Assert.Empty(SBMFR_Team.all_instances);
	}

	[Fact]
	public void a_client_that_leaves_frees_its_team_and_a_kicked_client_sees_the_reason()
	{
		using Other service = Other.service();
		using Game game = new Game(true);
		using Other leaving = new Other();
		using Other staying = new Other();
		// Both clients reach game setup before either one acts in the lobby.
		foreach (Other client in new[] { leaving, staying })
		{
			client.send("press ServerBrowser");
			Assert.True(client.until(game, "[Join]", 20));
			client.send("press Join");
			Assert.True(client.until(game, "[GoToLobby]"));
		}
		leaving.send("press GoToLobby");
		// The staying client's screen serves as the witness of each change the leaving one makes.
		Assert.True(staying.until(game, "[JoinTeam1] Join Team\n"));
		leaving.send("press JoinTeam1");
		Assert.True(staying.until(game, "[JoinTeam1] Join Team (disabled)"));

		leaving.send("press back");
		Assert.True(leaving.until(game, "MainMenuPanel"));
		// When its holder leaves, team 1 goes back to its default name and an enabled button.
		Assert.True(staying.until(game, "TeamName: Team1\n  [JoinTeam1] Join Team\n"));
		Assert.True(game.until(() => MultiplayerBridge_Godot.n_players == 1));
		Assert.Null(SBMFR_HumanPlayer.GET_HumanPlayer(SBMFR_Team.GET_Team(1)));

		// Only the staying client is connected now, so it is the first peer.
		MultiplayerBridge_Godot.kickClient(MultiplayerBridge_Godot.instance.Multiplayer.GetPeers()[0], "the server is closing");
		Assert.True(staying.until(game, "reason_Label: the server is closing"));
		Assert.True(game.until(() => MultiplayerBridge_Godot.n_players == 0));
	}

	[Fact]
	public void a_client_that_leaves_the_lobby_holding_a_team_and_joins_again_sees_the_lobby_and_joins_that_team()
	{
		using Other service = Other.service();
		using Other server = new Other("--server");
		using Game game = new Game();
		join(game);
		press(game, "GoToLobby");
		Assert.True(game.until(() => game.screen().Contains("LobbyMenuPanel") && SBMFR_HumanPlayer.local_player != null));
		press(game, "JoinTeam1");
		Assert.True(game.until(() => SBMFR_HumanPlayer.local_player.my_Team_ID.value == 1));
		press(game, "back");
		Assert.True(game.until(() => game.screen().Contains("MainMenuPanel")));

		press(game, "ServerBrowser");
		Assert.True(game.until(() => game.screen().Contains("[Join]"), 20));
		press(game, "Join");
		// On rejoining, the client lands in the lobby without pressing GoToLobby, and team 1 is
		// free again.
		Assert.True(game.until(() => game.screen().Contains("LobbyMenuPanel\n  [startGame]") && game.screen().Contains("[JoinTeam1] Join Team\n") && SBMFR_HumanPlayer.local_player != null));
		press(game, "JoinTeam1");
		Assert.True(game.until(() => SBMFR_HumanPlayer.local_player.my_Team_ID.value == 1));
	}

	static void press(Game _game, string _button) => Commands.run(_game.tree, "press " + _button);

	/// <summary>
	/// Joins the server on this machine, as the server browser's Join does, and waits for the game setup.
	/// </summary>
	internal static void join(Game _game)
	{
		// The outer wait calls startClient again each time the inner one-second wait for the
		// connection fails, for up to twenty seconds, because the server process may not be
		// listening yet.
		Assert.True(_game.until(() =>
		{
			MultiplayerBridge_Godot.startClient("127.0.0.1", 12345);
			return _game.until(() => MultiplayerBridge_Godot.is_enabled.value, 1);
		}, 20));
		Assert.True(_game.until(() => SBMFR_HumanPlayer.local_player != null && _game.screen().Contains("GameSetupMenuPanel")));
	}

	/// <summary>
	/// The account of this process's game, once the service knows it (a new service knows no earlier key).
	/// </summary>
	internal static string username(Game _game)
	{
		string name = "";
		// ask returns an empty string until the service knows the key, and the assignment keeps
		// the last answer.
		Assert.True(_game.until(() => (name = Other.ask("getUsernameFromSecretKey", SBMFR_AccountSystem.instance.client_secret_key)) != "", 20));
		return name;
	}

	/// <summary>
	/// A second process: the built game fed typed commands (or the web service's stand-in), with its
	/// output gathered as it comes; killed when done.
	/// </summary>
	internal sealed class Other : IDisposable
	{
		readonly Process process;
		readonly StringBuilder output = new StringBuilder();

		public Other(string _args = "") : this(Game.start(_args)) { }

		Other(Process _process)
		{
			process = _process;
			// Output lines arrive on another thread, so the builder is locked. A null Data marks
			// the end of the stream and is skipped.
			process.OutputDataReceived += (_, _line) => { if (_line.Data != null) lock (output) output.Append(_line.Data).Append('\n'); };
			process.BeginOutputReadLine();
		}

		static string root_url
		{
			get
			{
				// The default URL is written to the environment once, so later calls and child
				// processes started afterwards see the same root.
				if (Environment.GetEnvironmentVariable("SBMFR_WEBSITE_ROOT_URL") == null) Environment.SetEnvironmentVariable("SBMFR_WEBSITE_ROOT_URL", "http://127.0.0.1:8765/");
				return Environment.GetEnvironmentVariable("SBMFR_WEBSITE_ROOT_URL");
			}
		}

		public static Other service()
		{
			ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
			// The service's port is taken from root_url so that both sides agree. With the default
			// URL it is 8765.
			foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "GameService.dll"), "--port", new Uri(root_url).Port.ToString() }) info.ArgumentList.Add(arg);
			Other service = new Other(Process.Start(info));
			Stopwatch clock = Stopwatch.StartNew();
			while (!service.text.Contains("game service listening") && clock.Elapsed.TotalSeconds < 10) System.Threading.Thread.Sleep(20);
			Assert.Contains("game service listening", service.text);
			return service;
		}

		public static string ask(string _path, string _key)
		{
			using HttpClient client = new HttpClient() { Timeout = TimeSpan.FromSeconds(10) };
			// An empty key sends no Authorization header.
			if (_key != "") client.DefaultRequestHeaders.Add("Authorization", _key);
			// The call blocks on Result, and the status code is not checked, so whatever body
			// comes back is the answer.
			return client.GetAsync(root_url + _path).Result.Content.ReadAsStringAsync().Result;
		}

		public string text { get { lock (output) return output.ToString(); } }

		public void send(string _command) => process.StandardInput.WriteLine(_command);

		/// <summary>
		/// Asks for its screen every half second until a new one holds the text, at most the given
		/// seconds, while this process's game runs its frames.
		/// </summary>
		public bool until(Game _game, string _text, double _seconds = 10)
		{
			// Only output after this length counts, so a screen printed before the call cannot
			// satisfy the wait.
			int from = text.Length;
			double next = 0;
			Stopwatch clock = Stopwatch.StartNew();
			return _game.until(() =>
			{
				// A fresh screen is requested at most every half second.
				if (clock.Elapsed.TotalSeconds >= next) { send("screen"); next = clock.Elapsed.TotalSeconds + 0.5; }
				return text.Substring(from).Contains(_text);
			}, _seconds);
		}

		/// <summary>
		/// The board of its next screen: the turn and each tile. The echo of the command after it tells
		/// that the screen has come whole.
		/// </summary>
		public string board(Game _game)
		{
			int from = text.Length;
			send("screen");
			send("wait 0");
			// On timeout this returns an empty string, which never contains " to play", so a
			// caller waiting for a board keeps waiting.
			if (!_game.until(() => text.Substring(from).Contains("> wait 0\n"), 5)) return "";
			string screen = text.Substring(from);
			// Only the text before the "wait 0" echo is kept, which is this request's screen.
			return Other.board(screen.Substring(0, screen.IndexOf("> wait 0\n")));
		}

		/// <summary>
		/// The board of a whole screen: the turn, and each tile's owner, troops and marks, without what
		/// the peer's own screen draws of it.
		/// </summary>
		public static string board(string _screen)
		{
			// LastIndexOf picks the newest Board section when the text holds several screens.
			int start = _screen.LastIndexOf("\nBoard\n");
			if (start < 0) return "";
			// The section ends at the first line without two leading spaces. Only lines containing
			// ": " are kept, each cut at " | ", so "  A: x | y" becomes "  A: x".
			return string.Join("\n", _screen.Substring(start + "\nBoard\n".Length).Split('\n').TakeWhile(x => x.StartsWith("  "))
				.Where(x => x.Contains(": ")).Select(x => x.Split(" | ")[0]));
		}

		public void Dispose()
		{
			// Kill can throw InvalidOperationException if the process exits between the check and
			// the call; that is ignored, and the wait afterwards is capped at five seconds.
			try { if (!process.HasExited) process.Kill(); } catch (InvalidOperationException) { }
			process.WaitForExit(5000);
		}
	}
}
