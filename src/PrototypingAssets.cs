using Godot;
using System;
using System.Collections.Generic;

/*
	The node that every scene holds once: which side of a match runs here, the language of the
	texts and their translations, and the Onframe event that scripts use in place of _Process.
*/

public partial class PrototypingAssets : Node
{
	public static PrototypingAssets instance { get; private set; }

	[Export] private bool debugging = false;
	[Export] private ObservableBool PRIVATE_run_server_code;
	[Export] private ObservableBool PRIVATE_run_client_code;
	[Export] private ObservableInt PRIVATE_current_language_index;

	/// <summary>
	/// Whether this side hosts matches and runs the game's server code (set at start).
	/// </summary>
	public static ObservableBool run_server_code { get { return instance?.PRIVATE_run_server_code; } }

	/// <summary>
	/// Whether this side is connected to a server as a client.
	/// </summary>
	public static ObservableBool run_client_code { get { return instance?.PRIVATE_run_client_code; } }

	/// <summary>
	/// Whether this process is a dedicated server, with no player of its own. Set once at start,
	/// before the scene is built.
	/// </summary>
	public static bool is_dedicated_server { get; set; }

	/// <summary>
	/// Which entry of each translation the texts show: 0 English, 1 Spanish, 2 French, 3 German.
	/// Null until a PrototypingAssets has entered the tree.
	/// </summary>
	public static ObservableInt current_language_index { get { return instance?.PRIVATE_current_language_index; } }

	/// <summary>
	/// Key to its texts, one per language in the order of current_language_index, e.g.
	/// "Quit" → {"Quit", "renunciar", "démissionner", "verlassen"}.
	/// </summary>
	public static Dictionary<string, string[]> translations = new Dictionary<string, string[]>();

	/// <summary>
	/// The key's text in the current language; the key itself when it has no translation in that
	/// language.
	/// </summary>
	public static string GET_translation(string _key)
	{
		if (_key == null)
		{
			return "";
		}
		int language_index = current_language_index != null ? current_language_index.value : 0;
		string[] texts;
		if (translations.TryGetValue(_key, out texts) && language_index >= 0 && language_index < texts.Length && texts[language_index] != null)
		{
			return texts[language_index];
		}
		return _key;
	}

	public class EventInfo_Onframe
	{
		/// <summary>
		/// Seconds since the previous frame.
		/// </summary>
		public float delta_time;
	}

	/// <summary>
	/// Raised once every frame.
	/// </summary>
	public static event Action<EventInfo_Onframe> Onframe;

	public override void _EnterTree()
	{
		instance = this;
		if (debugging)
		{
			GlobalFunctions.print("is_dedicated_server = " + is_dedicated_server, this);
		}
	}

	public override void _Process(double delta)
	{
		EventInfo_Onframe e = new EventInfo_Onframe();
		e.delta_time = (float)delta;
		Onframe?.Invoke(e);
	}
}
