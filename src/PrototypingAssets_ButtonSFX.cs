/*
 * Plays one sound when either of two optional buttons is pressed. On tree entry it connects the
 * same handler to each assigned button and loads the stream from the exported path into the
 * player. Tree exit disconnects the handler, so re-entering the tree leaves one handler per
 * button.
 */
using Godot;

public partial class PrototypingAssets_ButtonSFX : Node
{
	[Export]
	private bool debugging = false;

	[Export]
	private string sound_effect_path = "res://path_to_file";

	[Export]
	private AudioStreamPlayer my_AudioStreamPlayer;

	[Export]
	private Godot.Button my_Button;
	
	[Export]
	private TextureButton my_TextureButton;

	//	signal methods
	public override void _EnterTree()
	{
		if (my_Button != null)
		{
			my_Button.Pressed += EventReceiver_OnButtonPressed;
		}

		if (my_TextureButton != null)
		{
			my_TextureButton.Pressed += EventReceiver_OnButtonPressed;
		}
		
		
		// The player is required here, and the stream is reloaded on every tree entry.
		my_AudioStreamPlayer.Stream = GD.Load<AudioStream>(sound_effect_path);
	}

	public override void _ExitTree()
	{
		if (my_Button != null)
		{
			my_Button.Pressed -= EventReceiver_OnButtonPressed;
		}

		if (my_TextureButton != null)
		{
			my_TextureButton.Pressed -= EventReceiver_OnButtonPressed;
		}
	}

	//	event method receivers
	private void EventReceiver_OnButtonPressed()
	{
		if (debugging)
		{
			GlobalFunctions.print("button was pressed playing the sound!", this);
		}
		
		// Presses from both buttons share this single player and its stream.
		my_AudioStreamPlayer.Play();
	}
}
