using Godot;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One game per process: each test builds the main scene through start/'s builder and frees it.
/// </summary>
public sealed class Game : IDisposable
{
	public static readonly string user_data_dir = Path.Combine(Path.GetTempPath(), "sbmfr-tests-" + Environment.ProcessId);

	[ModuleInitializer]
	internal static void useOwnUserDataDir()
	{
		Environment.SetEnvironmentVariable("GODOT_USER_DATA_DIR", user_data_dir);
	}

	public readonly SceneTree tree;
	public readonly Node main;

	public Game(bool _dedicated_server = false)
	{
		PrototypingAssets.translations.Clear();
		tree = new SceneTree();
		main = SceneBuilder.build(tree, _dedicated_server);
		frames(1);
	}

	public void frames(int _n)
	{
		for (int i = 0; i < _n; i++) tree.Iterate(1.0 / 60.0);
	}

	/// <summary>
	/// Runs frames until the condition holds, at most the given seconds of real time.
	/// </summary>
	public bool until(Func<bool> _condition, double _seconds = 10, double _delta = 1.0 / 60.0)
	{
		Stopwatch clock = Stopwatch.StartNew();
		while (!_condition())
		{
			if (clock.Elapsed.TotalSeconds > _seconds) return false;
			tree.Iterate(_delta);
			if (_delta < 0.1) System.Threading.Thread.Sleep(5);
		}
		return true;
	}

	public string screen() => Commands.screen(tree);

	public void Dispose() => tree.Dispose();

	/// <summary>
	/// The other side of a network job: the built game as a second process, fed typed commands.
	/// </summary>
	public static Process start(string _args = "", string _user_data_dir = null)
	{
		string dll = typeof(Program).Assembly.Location;
		ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + dll + "\" " + _args) { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
		info.Environment["GODOT_USER_DATA_DIR"] = _user_data_dir ?? user_data_dir + "-" + Guid.NewGuid().ToString("N");
		return Process.Start(info);
	}
}
