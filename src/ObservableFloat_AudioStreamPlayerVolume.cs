/*
 * Keeps the volume of each listed audio player, whether non-positional, 2D or 3D, in step with an
 * ObservableFloat, and looks the float up among the parents when none is assigned. Entering the
 * tree subscribes to the float's update event and applies the current value at once. Each later
 * update converts the linear value to decibels and writes it to every player. Leaving the tree
 * unsubscribes.
 */
using Godot;
using System;
using Godot.Collections;

public partial class ObservableFloat_AudioStreamPlayerVolume : Node
{
	[Export] private ObservableFloat my_ObservableFloat;
	[Export] private Array<AudioStreamPlayer> my_AudioStreamPlayers = new Array<AudioStreamPlayer>();
	[Export] private Array<AudioStreamPlayer3D> my_AudioStreamPlayer3Ds = new Array<AudioStreamPlayer3D>();
	[Export] private Array<AudioStreamPlayer2D> my_AudioStreamPlayer2Ds = new Array<AudioStreamPlayer2D>();

	public override void _EnterTree()
	{
		if (my_ObservableFloat == null)
		{
			my_ObservableFloat = GlobalFunctions.GetComponentInParent<ObservableFloat>(this);
			if (my_ObservableFloat == null)
			{
				GlobalFunctions.printError("unable to find my_ObservableFloat... returning", this);
				return;
			}
		}

		// These checks only warn and carry on, because the float is read as a linear gain where 0
		// means silence and 1 means full volume.
		if (my_ObservableFloat.min_value != 0f)
		{
			GlobalFunctions.printWarning("my_ObservableFloat.min_value != 0??? is this intentional???", this);
		}

		if (my_ObservableFloat.max_value != 1f)
		{
			GlobalFunctions.printWarning("my_ObservableFloat.max_value != 1??? is this intentional???", this);
		}
		my_ObservableFloat.OnUpdate += this.EventReceiver_OnUpdate;
		updateAudioPlayers();
	}

	public override void _ExitTree()
	{
		if (my_ObservableFloat != null)
		{
			my_ObservableFloat.OnUpdate -= this.EventReceiver_OnUpdate;
		}
	}

	private void EventReceiver_OnUpdate(ObservableFloat _my_ObservableFloat)
	{
		updateAudioPlayers();
	}

	private void updateAudioPlayers()
	{
		// A value of 1 gives 0 dB and 0.5 gives about -6 dB, while 0 gives negative infinity
		// through the logarithm.
		float dBvalue = Mathf.LinearToDb(my_ObservableFloat.value);
		foreach (AudioStreamPlayer p in my_AudioStreamPlayers)
		{
			p.VolumeDb = dBvalue;
		}

		foreach (AudioStreamPlayer3D p in my_AudioStreamPlayer3Ds)
		{
			p.VolumeDb = dBvalue;
		}

		foreach (AudioStreamPlayer2D p in my_AudioStreamPlayer2Ds)
		{
			p.VolumeDb = dBvalue;
		}
	}
}
