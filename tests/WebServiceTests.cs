/*
 * Runs the game against a separate game-service process and checks its account, avatar, link,
 * server-browser and battle-log jobs from end to end. A module initializer points every game at
 * the service's loopback port through an environment variable. Service starts that process on the
 * port and keeps each line it prints as its request log. ask sends GETs the way the game does, and
 * Printed captures the game's console output, such as the ShellOpen lines. In-game waits use
 * game.until; plain waits on the test thread use wait.
 */
using Godot;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// The jobs of the game's web service, against its stand-in (stubs/GameService) started by each test.
/// </summary>
public class WebServiceTests
{
	/// <summary>
	/// Picked once, when the type is initialized, and shared by every test of this class.
	/// </summary>
	static readonly int port = freePort();
	static readonly string root_url = "http://127.0.0.1:" + port + "/";

	/// <summary>
	/// Every game of the test process, and each second process it starts, is pointed at the stand-in's
	/// port through the setting, never at the coded address.
	/// </summary>
	[ModuleInitializer]
	internal static void useTheStandIn() => Environment.SetEnvironmentVariable("SBMFR_WEBSITE_ROOT_URL", root_url);

	[Fact]
	public void the_first_start_creates_one_account_the_next_keeps_it_refresh_shows_it_and_after_delete_shows_no_name_and_nothing_throws()
	{
		using Service service = new Service();
		using Printed printed_all = new Printed();
		string key_path = Path.Combine(Game.user_data_dir, "client_secret_key.txt");
		// Removing the key makes the next start a first start.
		if (File.Exists(key_path)) File.Delete(key_path);
		string key;
		using (Game game = new Game())
		{
			Assert.True(game.until(() => File.Exists(key_path) && File.ReadAllText(key_path) != ""));
			key = File.ReadAllText(key_path);
			// one account on a first start: no second one overwrites its key a moment later
			game.until(() => service.log.Count(x => x.StartsWith("POST /createUser")) > 1, 1);
			Assert.Single(service.log, x => x.StartsWith("POST /createUser"));
			Assert.Equal(key, File.ReadAllText(key_path));
		}
		string username = ask("getUsernameFromSecretKey", key);
		// The name is two capitalized words followed by digits.
		Assert.Matches("^[A-Z][a-z]+[A-Z][a-z]+[0-9]+$", username);

		using (Game game = new Game())
		{
			press(game, "Account");
			press(game, "refreshUI");
			Assert.True(game.until(() => game.screen().Contains("current_username_Label: " + username)));
			// A second start keeps the same key instead of creating another account.
			Assert.Equal(key, File.ReadAllText(key_path));

			using (Printed printed = new Printed())
			{
				press(game, "createValidationKey");
				Assert.True(game.until(() => printed.ToString().Contains("createValidationKey success: ")));
				// Takes the word characters printed after the success text.
				string validation_key = Regex.Match(printed.ToString(), "createValidationKey success: (\\w+)").Groups[1].Value;
				Assert.Equal(username, ask("validateUser", validation_key));
			}

			press(game, "deleteUser");
			// Deleting empties the key file rather than removing it; afterwards the service
			// returns an empty name for the old key.
			Assert.True(game.until(() => File.ReadAllText(key_path) == ""));
			Assert.Equal("", ask("getUsernameFromSecretKey", key));
			press(game, "refreshUI");
			Assert.True(game.until(() => game.screen().Contains("current_username_Label: \n")));
		}
		// printed_all spans the whole test, so an exception printed by either game fails it.
		Assert.DoesNotContain("Exception", printed_all.ToString());
	}

	[Fact]
	public void the_avatar_grid_opens_from_the_account_panel_in_pages_and_the_choice_is_stored()
	{
		using Service service = new Service();
		using Game game = new Game();
		string username = account(game);
		press(game, "Account");
		press(game, "SelectAvatar");
		game.frames(1);
		Assert.DoesNotContain("AccountSystemPanel", game.screen());
		// The first page shows 84 avatars and the next page the remaining 16.
		Assert.Equal(84, Regex.Matches(game.screen(), "\\[Avatar\\d+\\]").Count);
		press(game, "NextPage");
		game.frames(1);
		Assert.Equal(16, Regex.Matches(game.screen(), "\\[Avatar\\d+\\]").Count);

		press(game, "Avatar90");
		Assert.DoesNotContain("AvatarSelectionPanel", game.screen());
		Assert.Contains("AccountSystemPanel", game.screen());
		// The service stores index 90, and the game's own getter then reads back the same 90.
		Assert.True(game.until(() => ask("GET_avatar_index/" + username) == "90"));
		Task<int> avatar_index = SBMFR_AccountSystem.instance.GET_avatar_index();
		Assert.True(game.until(() => avatar_index.IsCompleted));
		Assert.Equal(90, avatar_index.Result);
	}

	[Fact]
	public void my_page_and_the_community_buttons_open_their_addresses()
	{
		using Service service = new Service();
		using Game game = new Game();
		string username = account(game);
		using Printed printed = new Printed();
		press(game, "Account");
		press(game, "OpenMyWebPage");
		// The printed ShellOpen line is how the test sees which address was opened.
		Assert.True(game.until(() => printed.ToString().Contains("ShellOpen: " + root_url + "GET_User/" + username + "\n")));
		Assert.Contains("<h1>" + username + "</h1>", ask("GET_User/" + username));

		press(game, "returnToMainMenu");
		press(game, "Community");
		press(game, "discord");
		press(game, "reddit");
		press(game, "website");
		Assert.Contains("ShellOpen: https://chat.community.example/invite\n", printed.ToString());
		Assert.Contains("ShellOpen: https://forum.community.example/board/\n", printed.ToString());
		// The website button opens the configured root address.
		Assert.Contains("ShellOpen: " + root_url + "\n", printed.ToString());
	}

	[Fact]
	public void the_server_browser_lists_official_or_all_servers_refreshes_and_joins_one()
	{
		// no address is official: the dedicated server on this machine is a community server
		using Service service = new Service("");
		Process server = Game.start("--server");
		try
		{
			server.BeginOutputReadLine();
			// Waits up to 20 seconds until the service lists the server with 0 players.
			Assert.True(wait(() => ask("GET_AllServers") == "127.0.0.1:0,false,false\n", 20));
			using Game game = new Game();
			press(game, "ServerBrowser");
			Assert.True(game.until(() => service.log.Any(x => x.StartsWith("GET /GET_OfficialServers"))));
			game.frames(5);
			// With only official servers shown and no address official, no Join row appears.
			Assert.DoesNotContain("[Join]", game.screen());

			press(game, "ShowCommunityServers");
			Assert.True(game.until(() => game.screen().Contains("Server: 127.0.0.1  players: 0  in lobby  community")));
			Node row = game.main.GetNode("SBMFR_ServerBrowser/ServerBrowserPanel/Servers").GetChild(0);
			// The row that existed before the refresh must leave the tree and a new Join must
			// appear within 3 seconds, which shows the list is rebuilt.
			Assert.True(game.until(() => !row.IsInsideTree() && game.screen().Contains("[Join]"), 3));

			press(game, "Join");
			// Peer 1 is the server in Godot's multiplayer, so this waits for the connection.
			Assert.True(game.until(() => game.main.Multiplayer.GetPeers().Contains(1)));
			Assert.DoesNotContain("ServerBrowserPanel", game.screen());
			// After the join, the service lists the server with 1 player.
			Assert.True(game.until(() => ask("GET_AllServers") == "127.0.0.1:1,false,false\n"));
			MultiplayerBridge_Godot.shutdown();
		}
		finally
		{
			// Runs even after a failed assert, so the server process never outlives the test.
			if (!server.HasExited) server.Kill();
			server.WaitForExit();
		}
	}

	/// <summary>
	/// Runs the command in this process's own scene tree, with no second process involved.
	/// </summary>
	static void press(Game _game, string _button) => Commands.run(_game.tree, "press " + _button);

	/// <summary>
	/// The client's account, made at its start (or kept from an earlier one), once the service knows it.
	/// </summary>
	static string account(Game _game)
	{
		string username = "";
		// Polls until the service returns a non-empty name for the key the game currently holds.
		Assert.True(_game.until(() => (username = ask("getUsernameFromSecretKey", SBMFR_AccountSystem.instance.client_secret_key)) != ""));
		return username;
	}

	/// <summary>
	/// A GET of the service, as the game sends it: the key in the Authorization header; the body.
	/// </summary>
	[Fact]
	public void at_game_over_the_battle_log_is_uploaded_and_the_service_holds_it()
	{
		using Service service = new Service();
		using Game game = MatchTests.host();
		SBMFR_MainGame.instance.startGame();
		// Waits up to 60 seconds for the hosted match to reach game over.
		Assert.True(game.until(() => SBMFR_MainGameVariables.instance.game_over_flag.value, 60, 0.5));
		string game_ID = SBMFR_MainGameVariables.instance.game_ID.value;
		// The upload can finish after the flag is set, so this polls for up to 10 seconds.
		Assert.True(wait(() => ask("GET_BattleLogRaw/" + game_ID).Contains("LoadMap:Preset"), 10));
		Assert.Contains("InitialTeams:", ask("GET_BattleLogRaw/" + game_ID));
	}

	/// <summary>
	/// Uses a new client for each call with a 10-second timeout and sends the key only when one is
	/// given; the body is returned whatever the status code.
	/// </summary>
	static string ask(string _path, string _key = "")
	{
		using HttpClient client = new HttpClient() { Timeout = TimeSpan.FromSeconds(10) };
		if (_key != "") client.DefaultRequestHeaders.Add("Authorization", _key);
		return client.GetAsync(root_url + _path).Result.Content.ReadAsStringAsync().Result;
	}

	/// <summary>
	/// Polls every 20 ms on the test thread without running game frames; it returns true at once if
	/// the condition already holds, and false after the time runs out.
	/// </summary>
	static bool wait(Func<bool> _condition, double _seconds)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!_condition())
		{
			if (clock.Elapsed.TotalSeconds > _seconds) return false;
			System.Threading.Thread.Sleep(20);
		}
		return true;
	}

	static int freePort()
	{
		// Binding port 0 makes the OS pick a free loopback port, which is read and then released.
		TcpListener listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
		listener.Start();
		int free_port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return free_port;
	}

	/// <summary>
	/// The stand-in service as a second process on the tests' port, with its log of requests.
	/// </summary>
	sealed class Service : IDisposable
	{
		readonly Process process;
		public readonly ConcurrentQueue<string> log = new ConcurrentQueue<string>();

		/// <summary>
		/// _official is passed as --official: the default makes the local address official, and an
		/// empty string makes no address official.
		/// </summary>
		public Service(string _official = "127.0.0.1")
		{
			ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
			foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "GameService.dll"), "--port", port.ToString(), "--official", _official }) info.ArgumentList.Add(arg);
			process = Process.Start(info);
			// The handler is attached before reading begins, so no line is missed; a null Data
			// marks the end of the stream.
			process.OutputDataReceived += (_, _line) => { if (_line.Data != null) log.Enqueue(_line.Data); };
			process.BeginOutputReadLine();
			// If the constructor throws, using never disposes the object, so the process is killed
			// here before the test fails.
			if (!wait(() => log.Any(x => x.StartsWith("game service listening")), 10))
			{
				Dispose();
				Assert.Fail("the game service did not start");
			}
		}

		public void Dispose()
		{
			// Waiting for the exit means the next test's service does not start while this one
			// still runs.
			if (!process.HasExited) process.Kill();
			process.WaitForExit();
		}
	}

	/// <summary>
	/// What the game prints (the browser's stand-in prints the addresses it opens; the exceptions) while it lives.
	/// </summary>
	internal sealed class Printed : IDisposable
	{
		/// <summary>
		/// Saves the writers that are current at construction so Dispose can put them back.
		/// </summary>
		readonly TextWriter stdout = Console.Out, stderr = Console.Error;
		readonly StringWriter text = new StringWriter();

		/// <summary>
		/// Both streams go into one buffer, so an exception written to either one shows up.
		/// </summary>
		public Printed() { Console.SetOut(text); Console.SetError(text); }

		public override string ToString() => text.ToString();

		/// <summary>
		/// Restores the writers saved at construction, so nested instances must be disposed
		/// innermost first, which using blocks do.
		/// </summary>
		public void Dispose() { Console.SetOut(stdout); Console.SetError(stderr); }
	}
}
