// Stand-in for the game's web service (accounts, avatars, server list, battle-log upload): a small HTTP server on 127.0.0.1, not the real service (see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Answers the game's requests (SBMFR_Website's addresses) from its own state, kept in memory: text
/// bodies, a user's secret key in the Authorization header.
/// Options: --port N (or SBMFR_GAME_SERVICE_PORT; default 8765), --official ADDRESS,... (the addresses
/// whose servers are official; default 127.0.0.1, "" for none).
/// </summary>
static class GameService
{
	class User { public string username, secret_key, validation_key = ""; public int avatar_index; }
	class Server { public int n_players; public bool started; public DateTime last_ping; }

	const double SERVER_TIMEOUT_SECONDS = 10;
	static readonly string[] adjectives = { "Brave", "Quiet", "Swift", "Golden", "Iron", "Lucky", "Clever", "Bold", "Silent", "Crimson", "Frozen", "Wild" };
	static readonly string[] nouns = { "Otter", "Falcon", "Badger", "Knight", "Fox", "Raven", "Wolf", "Bishop", "Lynx", "Heron", "Bear", "Comet" };

	static readonly List<User> users = new List<User>();
	static readonly Dictionary<string, Server> servers = new Dictionary<string, Server>();
	static readonly Dictionary<string, string> battle_logs = new Dictionary<string, string>();
	static string[] official_addresses = { "127.0.0.1" };

	static int Main(string[] _args)
	{
		int port = int.Parse(option(_args, "--port") ?? Environment.GetEnvironmentVariable("SBMFR_GAME_SERVICE_PORT") ?? "8765");
		official_addresses = (option(_args, "--official") ?? string.Join(",", official_addresses)).Split(',', StringSplitOptions.RemoveEmptyEntries);
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Console.WriteLine("game service listening on http://127.0.0.1:" + port + "/ (official servers: " + string.Join(",", official_addresses) + ")");
		while (true)
		{
			HttpListenerContext context = listener.GetContext();
			try
			{
				HttpListenerRequest request = context.Request;
				string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
				(int status, string text) = answer(request.HttpMethod, request.Url.AbsolutePath, request.Headers["Authorization"] ?? "", body, request.RemoteEndPoint.Address.ToString());
				Console.WriteLine(request.HttpMethod + " " + request.Url.AbsolutePath + " -> " + status);
				byte[] bytes = Encoding.UTF8.GetBytes(text);
				context.Response.StatusCode = status;
				context.Response.ContentType = request.Url.AbsolutePath.StartsWith("/GET_User/") ? "text/html; charset=utf-8" : "text/plain; charset=utf-8";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
			catch (Exception e) { Console.WriteLine("request failed: " + e.Message); context.Response.Abort(); }
		}
	}

	static string option(string[] _args, string _name)
	{
		int i = Array.IndexOf(_args, _name);
		return i >= 0 && i + 1 < _args.Length ? _args[i + 1] : null;
	}

	/// <summary>
	/// One request: the status and the text body. Paths ending in "/" take an identifier after it.
	/// </summary>
	static (int, string) answer(string _method, string _path, string _key, string _body, string _address)
	{
		string[] parts = _path.TrimStart('/').Split('/', 2);
		string argument = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";
		User user = _key == "" ? null : users.Find(x => x.secret_key == _key);
		User named = users.Find(x => string.Equals(x.username, argument, StringComparison.OrdinalIgnoreCase));
		switch (_method + " " + parts[0])
		{
			case "GET getNewUsername":
				return (200, newUsername());
			case "POST createUser":
				string username = _body.Trim();
				if (username.Length == 0 || username.Length > 32 || !username.All(char.IsLetterOrDigit)) return (400, "a username is 1 to 32 letters or digits");
				if (users.Any(x => string.Equals(x.username, username, StringComparison.OrdinalIgnoreCase))) return (409, "the username is taken");
				users.Add(new User() { username = username, secret_key = newKey(32) });
				return (200, users[users.Count - 1].secret_key);
			case "GET getUsernameFromSecretKey":
				return user == null ? (404, "") : (200, user.username);
			case "GET validateUser":
				User validated = _key == "" ? null : users.Find(x => x.validation_key == _key);
				return validated == null ? (404, "") : (200, validated.username);
			case "POST createValidationKey":
				User owner = users.Find(x => x.secret_key == _body.Trim() && _body.Trim() != "");
				if (owner == null) return (401, "unknown secret key");
				owner.validation_key = newKey(16);
				return (200, owner.validation_key);
			case "POST deleteUser":
				if (user == null) return (401, "unknown secret key");
				users.Remove(user);
				return (200, "");
			case "GET GET_User":
				return named == null ? (404, "<html><body><h1>No such player</h1></body></html>") : (200, "<html><body><h1>" + named.username + "</h1><p>Avatar " + named.avatar_index + "</p></body></html>");
			case "GET GET_avatar_index":
				return named == null ? (404, "") : (200, named.avatar_index.ToString());
			case "POST SET_avatar_index":
				if (user == null) return (401, "unknown secret key");
				if (!int.TryParse(_body.Trim(), out int avatar_index) || avatar_index < 0) return (400, "an avatar index is a whole number from 0");
				user.avatar_index = avatar_index;
				return (200, "");
			case "POST ServerPing":
				// "n_players,started" from the server at this address
				string[] fields = _body.Trim().Split(',');
				if (fields.Length != 2 || !int.TryParse(fields[0], out int n_players) || !bool.TryParse(fields[1], out bool started)) return (400, "a ping is n_players,started");
				servers[_address] = new Server() { n_players = n_players, started = started, last_ping = DateTime.UtcNow };
				return (200, "");
			case "GET GET_AllServers":
				return (200, serverLines(false));
			case "GET GET_OfficialServers":
				return (200, serverLines(true));
			case "POST uploadBattleLogRaw":
				// the first line names the match ("GameID:<id>"); a log without one gets an id
				string first_line = _body.Split('\n')[0].Trim();
				string game_ID = first_line.StartsWith("GameID:") && first_line.Length > "GameID:".Length ? first_line.Substring("GameID:".Length) : newKey(8);
				battle_logs[game_ID] = _body;
				return (200, game_ID);
			case "GET GET_BattleLogRaw":
				return battle_logs.TryGetValue(argument, out string log) ? (200, log) : (404, "");
			default:
				return (404, "no endpoint " + _method + " " + _path);
		}
	}

	/// <summary>
	/// One line a server that pinged in the last seconds: "ip:n_players,started,official".
	/// </summary>
	static string serverLines(bool _official_only)
	{
		foreach (string address in servers.Where(x => (DateTime.UtcNow - x.Value.last_ping).TotalSeconds > SERVER_TIMEOUT_SECONDS).Select(x => x.Key).ToList()) servers.Remove(address);
		StringBuilder lines = new StringBuilder();
		foreach (KeyValuePair<string, Server> server in servers)
		{
			bool official = official_addresses.Contains(server.Key);
			if (_official_only && !official) continue;
			lines.Append(server.Key + ":" + server.Value.n_players + "," + (server.Value.started ? "true" : "false") + "," + (official ? "true" : "false") + "\n");
		}
		return lines.ToString();
	}

	static string newUsername()
	{
		string username;
		do username = adjectives[RandomNumberGenerator.GetInt32(adjectives.Length)] + nouns[RandomNumberGenerator.GetInt32(nouns.Length)] + RandomNumberGenerator.GetInt32(1000);
		while (users.Any(x => string.Equals(x.username, username, StringComparison.OrdinalIgnoreCase)));
		return username;
	}

	static string newKey(int _n_bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(_n_bytes)).ToLowerInvariant();
}
