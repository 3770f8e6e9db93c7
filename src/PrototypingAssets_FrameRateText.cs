/*
 * Shows a moving average of frames per second in a label, recomputed each frame from recent frame
 * times.
 */
using System.Collections.Generic;
using Godot;

public partial class PrototypingAssets_FrameRateText : Node
{
	[Export] private ObservableBool display_fps;
	[Export] private int sampleCount = 30;

	[Export] private Label my_Label;
	
	Queue<float> fpsSamples = new Queue<float>();
	float fpsSum = 0;

	public override void _EnterTree()
	{
		base._EnterTree();
	}

	public override void _Process(double delta)
	{
		float fps = 1.0f / (float)delta;

		fpsSamples.Enqueue(fps);
		fpsSum = fpsSum + fps;

		// With sampleCount 30, the 31st sample evicts the oldest from both queue and sum.
		if (fpsSamples.Count > sampleCount)
		{
			fpsSum = fpsSum - fpsSamples.Dequeue();
		}

		float avgFps = fpsSum / fpsSamples.Count;
		my_Label.Text = $"FPS: {avgFps:0}";
	}
}
