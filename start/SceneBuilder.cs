// The engine's part: what the main scene file (.tscn) would hold, built in code, since scenes are not written.
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

public static partial class SceneBuilder
{
	const BindingFlags FIELDS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	/// <summary>
	/// Gives each null [Export] field of an engine node type or of an Observable / KeyCode / ResourceLoader
	/// type a fresh child named after the field, as the scene file would; controls only for a UI, in its panel.
	/// </summary>
	public static T fill<T>(T _node, Node _panel = null) where T : Node
	{
		for (Type type = _node.GetType(); type != null && type != typeof(Node); type = type.BaseType)
		{
			if (type.Namespace == "Godot") break;
			foreach (FieldInfo field in type.GetFields(FIELDS | BindingFlags.DeclaredOnly))
			{
				if (field.GetCustomAttribute<ExportAttribute>() == null || field.GetValue(_node) != null) continue;
				if (!isFilled(field.FieldType) || (_panel == null && typeof(Control).IsAssignableFrom(field.FieldType))) continue;
				Node child = (Node)Activator.CreateInstance(field.FieldType);
				child.Name = field.Name.Replace("PRIVATE_", "");
				fill(child);
				field.SetValue(_node, child);
				(child is Control && _panel != null ? _panel : _node).AddChild(child);
			}
		}
		return _node;
	}

	static bool isFilled(Type _type)
	{
		if (!typeof(Node).IsAssignableFrom(_type) || _type.IsAbstract) return false;
		if (_type.Namespace == "Godot") return true;
		return _type.Name.StartsWith("Observable") || _type == typeof(PrototypingAssets_KeyCode) || _type.Name.StartsWith("ResourceLoader_");
	}

	/// <summary>
	/// A UI: its panel (a Control whose visibility follows root_state), its exported controls in the panel,
	/// and a Button named &lt;name&gt; for each parameterless EventReceiver_On&lt;name&gt;ButtonPressed.
	/// </summary>
	public static T ui<T>(Node _parent, T _ui, Control _panel = null) where T : Node
	{
		_ui.Name = typeof(T).Name;
		_panel ??= new Control() { Name = typeof(T).Name.Replace("SBMFR_", "") + "Panel" };
		_ui.AddChild(_panel);
		fill(_ui, _panel);
		foreach (MethodInfo method in typeof(T).GetMethods(FIELDS))
		{
			if (!method.Name.StartsWith("EventReceiver_On") || !method.Name.EndsWith("ButtonPressed") || method.GetParameters().Length > 0) continue;
			string name = method.Name.Substring("EventReceiver_On".Length, method.Name.Length - "EventReceiver_On".Length - "ButtonPressed".Length);
			Button button = new Button() { Name = name, Text = name };
			button.Pressed += () => method.Invoke(_ui, null);
			_panel.AddChild(button);
		}
		if (typeof(T).GetField("PRIVATE_root_state", FIELDS)?.GetValue(_ui) is ObservableBool root_state)
		{
			_panel.Visible = root_state.value;
			root_state.OnUpdate += (_state) => _panel.Visible = _state.value;
		}
		_parent.AddChild(_ui);
		return _ui;
	}

	public static void set(object _node, string _field, object _value)
	{
		for (Type type = _node.GetType(); type != null; type = type.BaseType)
		{
			FieldInfo field = type.GetField(_field, FIELDS | BindingFlags.DeclaredOnly);
			if (field != null) { field.SetValue(_node, _value); return; }
		}
		throw new ArgumentException(_node.GetType().Name + " has no field " + _field);
	}

	public static T get<T>(object _node, string _field)
	{
		for (Type type = _node.GetType(); type != null; type = type.BaseType)
		{
			FieldInfo field = type.GetField(_field, FIELDS | BindingFlags.DeclaredOnly);
			if (field != null) return (T)field.GetValue(_node);
		}
		throw new ArgumentException(_node.GetType().Name + " has no field " + _field);
	}

	public static T add<T>(Node _parent, T _node, string _name = null) where T : Node
	{
		_node.Name = _name ?? typeof(T).Name;
		fill(_node);
		_parent.AddChild(_node);
		return _node;
	}

	static void localize(Node _parent, string _key, Control _control)
	{
		PrototypingAssets_LocalizedText text = new PrototypingAssets_LocalizedText() { Name = _key.Replace(" ", "") + "Text" };
		set(text, "translation_key", _key);
		if (_control is Label label) get<Godot.Collections.Array<Label>>(text, "my_Labels").Add(label);
		else get<Godot.Collections.Array<Button>>(text, "my_Buttons").Add((Button)_control);
		_parent.AddChild(text);
	}

	/// <summary>
	/// The main menu and the panels it opens (start/SceneBuilder.Menus.cs).
	/// </summary>
	static partial void buildMenus(Node _main);

	/// <summary>
	/// The match: managers, map and team prefab (start/SceneBuilder.Match.cs).
	/// </summary>
	static partial void buildMatch(Node _main);

	/// <summary>
	/// The level editor: its modes, handles and panels (start/SceneBuilder.LevelEditor.cs).
	/// </summary>
	static partial void buildLevelEditor(Node _main);

	/// <summary>
	/// What the board shows: tile labels, texts, arrows, sounds, the map picture, the water, the diseases panel (start/SceneBuilder.Board.cs).
	/// </summary>
	static partial void buildBoard(Node _main);

	/// <summary>
	/// The main game UI and the panels it opens, the turn number, and each team's UIs for the match
	/// (start/SceneBuilder.MainGameUI.cs). Before the lobby, whose settings keep its observables local.
	/// </summary>
	static partial void buildMainGameUI(Node _main);

	/// <summary>
	/// What a client of a dedicated server meets: game setup, lobby, game over; players, teams and values
	/// over the network (start/SceneBuilder.Lobby.cs). After the rest: its observables' settings are set there.
	/// </summary>
	static partial void buildLobby(Node _main);

	/// <summary>
	/// The panels of a person's player in the match, in the player prefab (start/SceneBuilder.Player.cs).
	/// After the lobby's player prefab.
	/// </summary>
	static partial void buildPlayer(Node _main);

	/// <summary>
	/// The main scene. Every node whose instance the code reads is in the tree before its readers.
	/// </summary>
	public static Node build(SceneTree _tree, bool _dedicated_server)
	{
		PrototypingAssets.is_dedicated_server = _dedicated_server;
		Node main = new Node() { Name = "Main" };
		_tree.Root.AddChild(main);

		PrototypingAssets prototyping_assets = new PrototypingAssets();
		prototyping_assets.Name = "PrototypingAssets";
		fill(prototyping_assets);
		set(get<ObservableInt>(prototyping_assets, "PRIVATE_current_language_index"), "player_prefs_string", "current_language_index");
		set(get<ObservableInt>(prototyping_assets, "PRIVATE_current_language_index"), "write_player_prefs", true);
		main.AddChild(prototyping_assets);

		SBMFR sbmfr = add(main, new SBMFR());
		foreach (var (field, key) in new[] { ("confirm_action", Key.Enter), ("show_player_list", Key.Tab), ("escape", Key.Escape), ("space", Key.Space), ("left_arrow", Key.Left), ("right_arrow", Key.Right), ("up_arrow", Key.Up), ("down_arrow", Key.Down), ("g", Key.G), ("c", Key.C), ("left_shift", Key.Shift), ("tab", Key.Tab) })
			get<PrototypingAssets_KeyCode>(sbmfr, "PRIVATE_" + field + "_KeyCode").KeyToWatch = key;

		MultiplayerBridge_Godot bridge = new MultiplayerBridge_Godot();
		MultiplayerSpawner player_spawner = new MultiplayerSpawner() { Name = "player_MultiplayerSpawner" };
		bridge.AddChild(player_spawner);
		set(bridge, "player_MultiplayerSpawner", player_spawner);
		add(main, bridge);
		buildMatch(main);
		buildLevelEditor(main);
		buildBoard(main);
		// after the match's nodes: a dedicated server starts hosting in its _Ready, which Godot runs once every node of the scene is in
		add(main, new SBMFR_DedicatedServer());

		// what every screen shows: the frame rate, the quit button with its sound, the volume setting
		Control hud = new Control() { Name = "HUD" };
		main.AddChild(hud);
		PrototypingAssets_FrameRateText frame_rate = new PrototypingAssets_FrameRateText() { Name = "FrameRateText" };
		set(frame_rate, "my_Label", new Label() { Name = "FrameRate" });
		hud.AddChild(get<Label>(frame_rate, "my_Label"));
		add(hud, frame_rate);
		PrototypingAssets_QuitApplicationButton quit_button = new PrototypingAssets_QuitApplicationButton() { Name = "Quit", Text = "Quit" };
		hud.AddChild(quit_button);
		localize(hud, "Quit", quit_button);
		// kept across starts, as the language is
		ObservableFloat volume = new ObservableFloat();
		set(volume, "min_value", 0f);
		set(volume, "max_value", 1f);
		set(volume, "PRIVATE_value", 1f);
		set(volume, "player_prefs_string", "master_volume");
		set(volume, "write_player_prefs", true);
		add(main, volume, "master_volume");
		ObservableFloat_AudioStreamPlayerVolume player_volume = new ObservableFloat_AudioStreamPlayerVolume();
		set(player_volume, "my_ObservableFloat", volume);

		// the settings menu's texts follow the language; under Language a choice of the four languages, under Audio the volume
		SBMFR_MainGameUI_SettingsMenu settings_menu = ui(main, new SBMFR_MainGameUI_SettingsMenu());
		OptionButton language = new OptionButton() { Name = "Language" };
		foreach (string name in new[] { "English", "Español", "Français", "Deutsch" }) language.AddItem(name);
		language.Select(PrototypingAssets.current_language_index.value);
		language.ItemSelected += (_index) => PrototypingAssets.current_language_index.value = (int)_index;
		LineEdit volume_edit = new LineEdit() { Name = "Volume", Text = volume.ToString() };
		volume_edit.TextSubmitted += (_text) => volume.value = float.Parse(_text, System.Globalization.CultureInfo.InvariantCulture);
		foreach (string key in new[] { "Language", "Graphics", "Audio", "Input", "Other", "Quit", "Credits" })
		{
			Label label = new Label() { Name = key + "Label" };
			settings_menu.GetChild(0).AddChild(label);
			localize(settings_menu, key, label);
			if (key == "Language") settings_menu.GetChild(0).AddChild(language);
			if (key == "Audio") settings_menu.GetChild(0).AddChild(volume_edit);
		}

		// the HUD's Settings button opens the menu, its Close button closes it; these and Quit play the button sound, its player under the volume
		ObservableBool settings_state = get<ObservableBool>(settings_menu, "PRIVATE_root_state");
		Button settings_button = button("Settings", () => settings_state.value = true);
		hud.AddChild(settings_button);
		localize(hud, "Settings", settings_button);
		Button close_button = button("Close", () => settings_state.value = false);
		settings_menu.GetChild(0).AddChild(close_button);
		localize(settings_menu, "Close", close_button);
		foreach (var (menu_button, parent) in new (Button, Node)[] { (quit_button, hud), (settings_button, hud), (close_button, settings_menu) })
		{
			PrototypingAssets_ButtonSFX menu_button_sfx = new PrototypingAssets_ButtonSFX();
			set(menu_button_sfx, "my_Button", menu_button);
			set(menu_button_sfx, "sound_effect_path", "res://Audio/button_click.wav");
			add(parent, menu_button_sfx, menu_button.Name + "ButtonSFX");
			get<Godot.Collections.Array<AudioStreamPlayer>>(player_volume, "my_AudioStreamPlayers").Add(get<AudioStreamPlayer>(menu_button_sfx, "my_AudioStreamPlayer"));
		}
		add(volume, player_volume);

		ui(main, new SBMFR_KickedUI());
		buildMenus(main);
		buildMainGameUI(main);
		buildLobby(main);
		buildPlayer(main);
		return main;
	}
}
