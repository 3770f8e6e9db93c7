// The engine's part: starts the main scene, runs the frame loop, and reads typed commands in place of the
// mouse, keyboard and screen (one command a line on standard input).
using Godot;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

public static class Program
{
	const double FRAME = 1.0 / 60.0;

	public static int Main(string[] _args)
	{
		SceneTree tree = new SceneTree();
		SceneBuilder.build(tree, _args.Contains("--server"));
		ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
		new Thread(() => { string line; while ((line = Console.ReadLine()) != null) lines.Enqueue(line); }) { IsBackground = true }.Start();

		Stopwatch clock = Stopwatch.StartNew();
		double last = 0, resume_at = 0;
		while (!tree.QuitRequested)
		{
			double now = clock.Elapsed.TotalSeconds;
			tree.Iterate(Math.Max(now - last, 1e-6));
			last = now;
			while (now >= resume_at && !tree.QuitRequested && lines.TryDequeue(out string line))
			{
				double wait = Commands.run(tree, line);
				resume_at = now + wait;
				if (wait > 0) break;
			}
			Thread.Sleep(Math.Max(0, (int)((last + FRAME - clock.Elapsed.TotalSeconds) * 1000)));
		}
		tree.Dispose();
		return tree.ExitCode;
	}
}
