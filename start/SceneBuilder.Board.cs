// The engine's part: what the board shows, as the scene file would hold it (the tile's labels and floating
// texts, the bonus legend and borders, the fortify arrows, the nukes, the sounds, the camera's keys, the map picture,
// the water, the diseases panel and the disease prefabs), built in code.
using Godot;
using System;
using System.Linq;

public static partial class SceneBuilder
{
	static partial void buildBoard(Node _main)
	{
		SBMFR.instance.fow_Material.ResourceName = "fog of war";

		SBMFR_Resources resources = SBMFR_Resources.instance;
		set(resources, "PRIVATE_arrow_prefab", new PackedScene("res://SBMFR/Arrow/Arrow.tscn", () => { SBMFR_Arrow arrow = fill(new SBMFR_Arrow() { Name = "Arrow" }); set(arrow, "PRIVATE_life_time", 1f); return arrow; }));
		set(resources, "PRIVATE_nuke_prefab", new PackedScene("res://SBMFR/Nuke/Nuke.tscn", () => { SBMFR_NukePrefab nuke = new SBMFR_NukePrefab() { Name = "Nuke" }; set(nuke, "PRIVATE_height", 5f); set(nuke, "PRIVATE_life_time", 1f); return nuke; }));
		set(resources, "PRIVATE_text_emitter_text", new PackedScene("res://SBMFR/Tile/TextEmitter/TileTextEmitterText.tscn", buildTileText));
		set(resources, "PRIVATE_disease_prefab", new PackedScene("res://SBMFR/Disease/Disease.tscn", buildDisease));
		set(resources, "PRIVATE_disease_case_prefab", new PackedScene("res://SBMFR/Disease/DiseaseCase.tscn", buildDiseaseCase));

		// the preset map's bonuses: their colour while the bonuses show
		foreach (var (bonus, (r, g, b)) in SBMFR_Bonus.all_instances.Zip(new[] { (0, 255, 255), (255, 0, 255) }))
			values(bonus, ("show_bonuses_color_r", r), ("show_bonuses_color_g", g), ("show_bonuses_color_b", b));

		// the camera: the arrow keys pan it, the wheel changes its height
		SBMFR_CameraControls camera_controls = SBMFR_CameraControls.instance;
		foreach (var (field, key) in new[] { ("camera_forward_KeyCode", Key.Up), ("camera_back_KeyCode", Key.Down), ("camera_left_KeyCode", Key.Left), ("camera_right_KeyCode", Key.Right) })
			get<PrototypingAssets_KeyCode>(camera_controls, field).KeyToWatch = key;
		values(camera_controls, ("movement_speed", 5f), ("scroll_speed", 1f), ("camera_height", 6f));

		SBMFR_AudioClipPlayer audio = fill(new SBMFR_AudioClipPlayer() { Name = "SBMFR_AudioClipPlayer" });
		foreach (var (field, file) in new[] { ("deploy", "deploy"), ("attack", "attack"), ("fortify", "fortify"), ("capture", "capture"), ("placeCapital", "capital"), ("landmine", "landmine"),
			("nuke_explode", "nuke_explode"), ("airstrike", "airstrike"), ("select_territory_card", "select_card"), ("start_local_Teams_turn", "turn_start") })
			set(get<ResourceLoader_AudioStream>(audio, field + "_AudioClip"), "path", "res://Audio/" + file + ".wav");
		get<AudioStreamPlayer>(audio, "PRIVATE_nuke_flying_AudioSource").Stream = GD.Load<AudioStream>("res://Audio/nuke_flying.wav");
		_main.AddChild(audio);
		add(_main, new SBMFR_ArrowEmitter());
		add(_main, new SBMFR_NukeEmitter());

		SBMFR_BackgroundImage background = new SBMFR_BackgroundImage();
		foreach (var (field, name) in new[] { ("main_game_Sprite3D", "MainGamePicture"), ("level_editor_Sprite3D", "LevelEditorPicture") })
		{
			set(background, field, new Sprite3D() { Name = name });
			background.AddChild(get<Sprite3D>(background, field));
		}
		add(_main, background);
		SBMFR_WaterMesh water = fill(new SBMFR_WaterMesh());
		get<Node3D>(water, "water_meshes_root").AddChild(new MeshInstance3D() { Name = "Water", MaterialOverride = new StandardMaterial3D() { ResourceName = "water", AlbedoColor = new Color(0, 0.3f, 0.8f) } });
		add(_main, water);

		// while a game runs: the toggle that shows the bonuses
		Control board_panel = new Control() { Name = "BoardPanel" };
		follow(board_panel, SBMFR_MainGameVariables.instance.game_started);
		CheckBox show_bonuses = new CheckBox() { Name = "ShowBonuses", Text = "Show Bonuses" };
		show_bonuses.Pressed += () => SBMFR_MainGameVariables.instance.show_bonuses.toggle();
		board_panel.AddChild(show_bonuses);
		_main.AddChild(board_panel);

		ui(_main, new SBMFR_DiseaseManagerUI());
	}

	/// <summary>
	/// The tile prefab as the board shows it: the level editor's tile (its mesh and material manager), its
	/// labels over it (troops, ID, the team discs), and the emitter of its floating texts.
	/// </summary>
	static Node buildBoardTile()
	{
		SBMFR_Tile tile = (SBMFR_Tile)buildTile();
		values(tile, ("my_Team_ID", -1));
		Node3D labels_root = new Node3D() { Name = "Labels" };
		Label3D troops = new Label3D() { Name = "Troops", Text = "0" };
		Label3D id = new Label3D() { Name = "ID" };
		Node3D discs = new Node3D() { Name = "Discs" };
		for (int i = 0; i < SBMFR.instance.team_materials.Count; i++)
			discs.AddChild(new MeshInstance3D() { Name = "Disc" + i, MaterialOverride = SBMFR.instance.team_materials[i] });
		foreach (Node3D node in new[] { troops, id, discs }) labels_root.AddChild(node);
		tile.AddChild(labels_root);
		tile.n_troops.OnUpdate += (_n_troops) => troops.Text = _n_troops.value.ToString();
		tile.ID.OnUpdate += (_ID) => id.Text = _ID.value.ToString();
		tile.ui_position.OnUpdate += (_position) => labels_root.Position = _position.value;
		tile.ui_scale_factor.OnUpdate += (_scale) => labels_root.Scale = Vector3.One * _scale.value;

		SBMFR_Tile_WorldSpaceCanvasManager labels = new SBMFR_Tile_WorldSpaceCanvasManager();
		foreach (var (field, value) in new (string, object)[] { ("my_Tile", tile), ("n_troops_Text", troops), ("id_Text", id), ("disc_root", discs) }) set(labels, field, value);
		add(tile, labels);
		ObservableBool shown = get<ObservableBool>(labels, "PRIVATE_root_state");
		shown.OnUpdate += (_) => labels_root.Visible = shown.value;

		SBMFR_Tile_TextEmitter texts = new SBMFR_Tile_TextEmitter();
		set(texts, "my_Tile", tile);
		add(tile, texts);
		return tile;
	}

	/// <summary>
	/// A floating text (+n / -n) that drifts up from its tile for a second and a half.
	/// </summary>
	static Node buildTileText()
	{
		SBMFR_TileTextEmitterText text = fill(new SBMFR_TileTextEmitterText() { Name = "Text" });
		get<ObservableFloat>(text, "movement_speed").value = 0.5f;
		get<ObservableFloat>(text, "life_time").value = 1.5f;
		get<Label3D>(text, "my_Label3D").Name = "Text";
		return text;
	}

	/// <summary>
	/// The bonus prefab as the board shows it: the level editor's bonus (its borders), and its legend (name,
	/// generation, colour) while the bonuses show.
	/// </summary>
	static Node buildBoardBonus()
	{
		SBMFR_Bonus bonus = (SBMFR_Bonus)buildBonus();
		CanvasGroup legend = new CanvasGroup() { Name = "Legend" };
		Control legend_panel = new Control() { Name = "BonusLegend" };
		ColorRect colour = new ColorRect() { Name = "Colour" };
		Label name = new Label() { Name = "Bonus" };
		Action show = () => name.Text = bonus.bonus_name.value + " +" + bonus.generation.value;
		bonus.bonus_name.OnUpdate += (_) => show();
		bonus.generation.OnUpdate += (_) => show();
		legend_panel.AddChild(colour);
		legend_panel.AddChild(name);
		legend.AddChild(legend_panel);
		bonus.AddChild(legend);
		SBMFR_Bonus_ShowBonusesUI show_bonuses = new SBMFR_Bonus_ShowBonusesUI();
		set(show_bonuses, "my_Bonus", bonus);
		set(show_bonuses, "background_Image", colour);
		get<Godot.Collections.Array<CanvasItem>>(show_bonuses, "ui_elements").Add(legend);
		add(bonus, show_bonuses);
		follow(legend, get<ObservableBool>(show_bonuses, "PRIVATE_root_state"));
		return bonus;
	}

	/// <summary>
	/// A disease (made from a file by the disease manager) with its page in the diseases panel: its name and
	/// numbers, and a case under them for each infected tile.
	/// </summary>
	static Node buildDisease()
	{
		SBMFR_Disease disease = fill(new SBMFR_Disease() { Name = "SBMFR_Disease" });
		Control panel = new Control() { Name = "DiseasePanel" };
		Label name = new Label() { Name = "Disease" };
		panel.AddChild(name);
		SBMFR_DiseaseUI disease_ui = new SBMFR_DiseaseUI();
		CanvasGroup cases = new CanvasGroup() { Name = "Cases" };
		set(disease_ui, "my_Disease", disease);
		set(disease_ui, "root", cases);
		set(disease_ui, "disease_case_start_position", new Vector2(20, 400));
		ui(disease, disease_ui, panel);
		panel.AddChild(cases);
		ObservableString_UIManager name_text = new ObservableString_UIManager() { Name = "DiseaseNameText" };
		set(name_text, "my_ObservableString", disease.disease_name);
		get<Godot.Collections.Array<Label>>(name_text, "my_Labels").Add(name);
		disease_ui.AddChild(name_text);
		local(disease_ui);
		return disease;
	}

	/// <summary>
	/// A case in a disease's page: the tile, the rounds it stays infected, its owner's colour.
	/// </summary>
	static Node buildDiseaseCase()
	{
		Control root = new Control() { Name = "Case" };
		SBMFR_DiseaseCaseUI case_ui = new SBMFR_DiseaseCaseUI() { Name = "SBMFR_DiseaseCaseUI" };
		foreach (var (field, control) in new (string, Control)[] { ("territory_name_Text", new Label() { Name = "Tile" }), ("duration_Text", new Label() { Name = "RoundsLeft" }), ("background_Image", new ColorRect() { Name = "Colour" }) })
		{
			set(case_ui, field, control);
			root.AddChild(control);
		}
		root.AddChild(case_ui);
		return root;
	}
}
