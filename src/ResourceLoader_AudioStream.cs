/*
 * Loads one audio stream from an exported path when the node is ready and assigns it to every
 * non-null entry in two exported lists, one of 2D players and one of 3D players. Other code can
 * read the stream and its length in seconds, or call playOneShot to point any player at it and
 * play. Calling playOneShot before _Ready has run, or after a failed load, only logs an error.
 */
using Godot;
using System;

public partial class ResourceLoader_AudioStream : Node
{
	[Export]
	private bool debugging = false;
	
	[Export]
	private string path = "res://path_to_file";
	
	[Export]
	private Godot.Collections.Array<AudioStreamPlayer> MyAudioPlayers = new Godot.Collections.Array<AudioStreamPlayer>();
	
	[Export]
	private Godot.Collections.Array<AudioStreamPlayer3D> my_AudioStreamPlayer3Ds = new Godot.Collections.Array<AudioStreamPlayer3D>();
	
	
	public AudioStream loaded_AudioStream {get; private set;}
	
	/// <summary>
	/// Returns 0 instead of throwing while nothing is loaded, such as with an empty path or a
	/// failed load.
	/// </summary>
	public float length
	{
		get { return loaded_AudioStream != null ? (float)loaded_AudioStream.GetLength() : 0f; }
	}
	
	public override void _Ready()
	{
		loadAudioStream();
	}
	
	private void loadAudioStream()
	{
		// An empty path leaves loaded_AudioStream null, so length stays 0 and playOneShot refuses
		// to play. The message is printed only when debugging is on.
		if (string.IsNullOrEmpty(path))
		{
			if (debugging)
			{
				GlobalFunctions.printError("Audio path is empty.", this);
			}
			return;
		}

		// Try loading the resource
		loaded_AudioStream = GD.Load<AudioStream>(path);

		// A load failure is reported whether or not debugging is on, and no player stream is
		// changed.
		if (loaded_AudioStream == null)
		{
			GlobalFunctions.printError("Failed to load AudioStream at path: " + path, this);
			return;
		}else{
			foreach(AudioStreamPlayer item in MyAudioPlayers)
			{
				if (item != null)
				{
					item.Stream = loaded_AudioStream;
				}
			}
			
			foreach(AudioStreamPlayer3D item in my_AudioStreamPlayer3Ds)
			{
				if (item != null)
				{
					item.Stream = loaded_AudioStream;
				}
			}
			
			if (debugging)
			{
				GlobalFunctions.print("Loaded audio stream from: " + path, this);
			}
		}
	}
	
	public void playOneShot(AudioStreamPlayer player) 
	{
		if (loaded_AudioStream == null) 
		{
			GlobalFunctions.printError("loaded_AudioStream is null!", this);
			return;
		}

		if (player == null) 
		{
			GlobalFunctions.printError("player is null!", this);
			return;
		}

		// The player does not need to be in either exported list, because its stream is replaced
		// here on each call.
		player.Stream = loaded_AudioStream;
		player.Play();
	}

}
