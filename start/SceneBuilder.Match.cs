// The engine's part: the match's half of the main scene (the managers, a small preset map, the team prefab
// and the rule settings a scene file would hold), built in code.
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

public static partial class SceneBuilder
{
	/// <summary>
	/// Sets the value of each named Observable field of the node, e.g. ("turn_length", 60f).
	/// </summary>
	public static void values(Node _node, params (string field, object value)[] _values)
	{
		// Each name gets "PRIVATE_" put before it, and that field's value property is set by
		// reflection. So ("turn_length", 60f) sets PRIVATE_turn_length to 60f. The boxed value
		// must be exactly the property's type, since reflection does no numeric conversion: a
		// float setting needs 60f, not 60.
		foreach (var (field, value) in _values)
		{
			object observable = get<object>(_node, "PRIVATE_" + field);
			observable.GetType().GetProperty("value").SetValue(observable, value);
		}
	}

	// the rule settings every team reads
	static readonly (string, object)[] team_settings =
	{
		("start_of_game_troop_distribution", "3,3"), ("start_of_game_n_capitals", 1), ("sog_n_warlords", 1),
		("turn_length", 60f), ("chess_clock_length_seconds", 0), ("max_n_cards", 5), ("max_n_fortifies_per_turn", 1), ("max_n_captures_per_turn", 100),
		("default_generation_k", 3), ("default_generation_dividor", 3), ("min_generation", 1), ("max_generation", 100), ("bonus_generation_multiplier", 1f),
		("capital_troop_generation", 1), ("warlord_generation", 1), ("momentum_generation_multiplier", 0f), ("catchup_generation_dividor", 3),
		("propaganda_strength", 1), ("capture_increment", 1f), ("useItem_increment", 1f), ("trade_increment", 1f), ("spoils_of_war_probability", 0f),
		("allow_fixed_trade_in", true), ("fixed_trade_reward_3_infanty", 4), ("fixed_trade_reward_3_cavalry", 6), ("fixed_trade_reward_3_artillary", 8), ("fixed_trade_reward_all_3", 10),
		("allow_progressive_trade_in", true), ("progressive_start_string", "4,6,8,10,12,15"), ("progressive_increment", 5),
		("allow_geometric_trade_in", true), ("geometric_trade_a0", 4f), ("geometric_trade_r", 1.5f),
		("world_domination_victory_percentage", 100f), ("capital_conquest_victory_percentage", 100f), ("flag_conquest_victory_percentage", 100f),
		("fixed_attrition_threshold", 20), ("fixed_attrition", 1),
		("shop_prices_string", "10,5,5,5,5,10,3"), ("start_of_turn_shop_credit_generation", 1), ("shop_credit_reward_for_killing_other", 5),
		("airstrike_damage", 3), ("landmine_damage", 3), ("mercenary_troop_value", 3), ("nuke_kill_percentage_non_capital", 100f), ("nuke_kill_percentage_on_capital", 50f),
		("credit_to_troop_exchange_rate", 1), ("troop_to_credit_exchange_rate", 1), ("troop_to_technology_exchange_rate", 1), ("technology_costs_string", "10,10,10,10"),
		("allow_attack_ally_Tiles", false), ("allow_attack_self", false), ("allow_deploy_to_ally_Tiles", false), ("allow_move_through_ally_Tiles", false),
		("assign_secret_mission_at_SOG", false), ("secret_mission_ID", -1), ("defeated_index", -1), ("killer_ID", -1), ("capture_start_ID", -1), ("capture_end_ID", -1), ("assassin_target_id", -1),
	};

	// the preset map: name, outline corner (a unit square), bonus
	static readonly (string name, int x, int z, int bonus)[] preset_tiles =
	{
		("Ashford", 0, 0, 0), ("Brimley", 1, 0, 0), ("Carrow", 2, 0, 0), ("Dunmere", 3, 0, 1), ("Eastholm", 4, 0, 1),
		("Fenwick", 0, 1, 0), ("Glenmoor", 1, 1, 0), ("Harrowgate", 2, 1, 1), ("Ironvale", 3, 1, 1), ("Jarrow", 4, 1, 1),
	};

	/// <summary>
	/// Fills the SBMFR instance's materials and item and technology data, adds the match's managers
	/// and the resources that hold the team, tile and bonus prefabs, and builds a ten-tile preset
	/// map with two bonuses and a top-down camera.
	/// </summary>
	static partial void buildMatch(Node _main)
	{
		SBMFR sbmfr = SBMFR.instance;
		// The list is cleared first so that the six colours below are the only team materials, in
		// this order.
		sbmfr.team_materials.Clear();
		foreach (Color color in new[] { new Color(1, 0, 0), new Color(0, 0, 1), new Color(0, 1, 0), new Color(1, 1, 0), new Color(0.5f, 0, 0.5f), new Color(1, 0.5f, 0) })
			sbmfr.team_materials.Add(new StandardMaterial3D() { AlbedoColor = color });
		set(sbmfr, "PRIVATE_neutral_Team_Material", new StandardMaterial3D() { AlbedoColor = new Color(0.5f, 0.5f, 0.5f) });
		set(sbmfr, "PRIVATE_blizard_Material", new StandardMaterial3D() { AlbedoColor = new Color(1, 1, 1) });
		set(sbmfr, "PRIVATE_fow_Material", new ShaderMaterial());
		// These are seven items, the same number as the entries in shop_prices_string.
		// buildShopItem picks each item by its index here, modulo the item count.
		foreach (string item in new[] { "Nuke", "LandMine", "AirStrike", "Stable Portal Gun", "Blizard Bomb", "Capital", "Mercenary" })
			sbmfr.all_ItemData.Add(new SBMFR_ItemData() { item_name = item, icon = new Texture2D() });
		// These are four technologies, the same number as the entries in technology_costs_string.
		// buildTechnologyItem picks each one by its index here, modulo the technology count.
		foreach (string technology in new[] { "Spy Satellite", "Hydrogen Bomb", "National Unity", "Elite Troops" })
			sbmfr.all_TechnologyData.Add(new SBMFR_TechnologyData() { tech_name = technology, icon = new Texture2D(), cost = 10 });

		add(_main, new SBMFR_ReplaySystem());
		add(_main, new SBMFR_LevelEditor());
		SBMFR_MainGameVariables variables = add(_main, new SBMFR_MainGameVariables());
		values(variables, ("n_Teams", 0), ("sog_neutral_tile_troop_distribution", "1,2"), ("n_wildcards", 2), ("speed_blitz_round_number", 0),
			("enable_in_game_allying", true), ("enable_diseases", true), ("n_blizards", 1), ("delta_n_blizards", 0), ("delta_n_blizards_round_number", 0),
			("n_stable_portals", 2), ("delta_n_stable_portals", 0), ("delta_n_stable_portals_round_number", 0), ("n_unstable_portals", 0), ("n_flags", 1));

		// Each prefab builds its node in code through the given function. For example, the team
		// prefab calls buildTeam.
		SBMFR_Resources resources = new SBMFR_Resources();
		set(resources, "PRIVATE_team_prefab", new PackedScene("res://SBMFR/Team/Team.tscn", buildTeam));
		set(resources, "PRIVATE_tile_prefab", new PackedScene("res://SBMFR/Tile/Tile.tscn", buildBoardTile));
		set(resources, "PRIVATE_bonus_prefab", new PackedScene("res://SBMFR/Bonus/Bonus.tscn", buildBoardBonus));
		set(resources, "PRIVATE_permanent_line_prefab", new PackedScene("res://SBMFR/PermanentLine/PermanentLine.tscn", () => fill(new SBMFR_PermanentLine() { Name = "PermanentLine" })));
		add(_main, resources);
		add(_main, new SBMFR_BattleLog());
		add(_main, new SBMFR_TurnManager());
		add(_main, new SBMFR_MainGame());
		add(_main, new SBMFR_CapitalsMode());
		add(_main, new SBMFR_AssassinMode());
		add(_main, new SBMFR_SecretMissionManager());
		add(_main, new SBMFR_BlizardsManager());
		add(_main, new SBMFR_StablePortalsManager());
		add(_main, new SBMFR_UnstablePortalsManager());
		add(_main, new SBMFR_FlagManager());
		add(_main, new SBMFR_DiseaseManager());
		add(_main, new SBMFR_RebellionManager());
		add(_main, new SBMFR_ServerToClientMessages_Godot());

		SBMFR_Map map = add(_main, new SBMFR_Map());
		values(map, ("map_ID", "Preset"));
		List<SBMFR_Tile> tiles = new List<SBMFR_Tile>();
		foreach (var (name, x, z, bonus) in preset_tiles)
		{
			// Tiles are created in the order of preset_tiles, so the index of each entry in tiles
			// matches its entry there. The connection and bonus queries below depend on this.
			SBMFR_Tile tile = map.createTile();
			tile.Name = name;
			tile.tile_name.value = name;
			tile.my_Team_ID.value = -1;
			// The outline is the unit square in the x-z plane. For example, Dunmere at (3,0) gets
			// (3,0,0), (4,0,0), (4,0,1) and (3,0,1), and its UI position is the centre
			// (3.5,0,0.5).
			tile.mesh_points_2D.SET_items(new[] { new Vector3(x, 0, z), new Vector3(x + 1, 0, z), new Vector3(x + 1, 0, z + 1), new Vector3(x, 0, z + 1) });
			tile.ui_position.value = new Vector3(x + 0.5f, 0, z + 0.5f);
			tile.ui_scale_factor.value = 1f;
			tiles.Add(tile);
		}
		// Two tiles connect when their corners differ by exactly one step in x or z (Manhattan
		// distance 1). So Glenmoor (1,1) links Brimley, Fenwick and Harrowgate, and the corner
		// tile Ashford links only Brimley and Fenwick. Diagonal tiles never connect.
		foreach (var (tile, i) in tiles.Select((t, i) => (t, i)))
			tile.non_portal_connection_IDs.SET_items(tiles.Where((t, j) => Math.Abs(preset_tiles[j].x - preset_tiles[i].x) + Math.Abs(preset_tiles[j].z - preset_tiles[i].z) == 1).Select(t => t.ID.value));
		// each bonus's border round its tiles, as the level editor's bonus mode writes it (x,y,z of each point)
		foreach (var (bonus_name, generation, index, border) in new[] { ("West", 2, 0, "0,0,0,3,0,0,3,0,1,2,0,1,2,0,2,0,0,2,0,0,0"), ("East", 3, 1, "3,0,0,5,0,0,5,0,2,2,0,2,2,0,1,3,0,1,3,0,0") })
		{
			// West takes every tile whose bonus is 0: Ashford, Brimley, Carrow, Fenwick and
			// Glenmoor, with generation 2. East takes the other five tiles, with generation 3.
			SBMFR_Bonus bonus = map.createBonus();
			values(bonus, ("bonus_name", bonus_name), ("generation", generation), ("borders_string", border));
			bonus.my_Tile_IDs.SET_items(tiles.Where((t, j) => preset_tiles[j].bonus == index).Select(t => t.ID.value));
		}

		add(_main, new SBMFR_Lobby_TeamSpawner());

		// The map spans x from 0 to 5 and z from 0 to 2, so x 2.5 and z 1 place the camera over
		// its centre. A pitch of -90 degrees makes it look straight down from a height of 6.
		Camera3D camera = new Camera3D() { Name = "Camera", Position = new Vector3(2.5f, 6, 1), RotationDegrees = new Vector3(-90, 0, 0), Current = true };
		SBMFR_CameraControls camera_controls = new SBMFR_CameraControls();
		set(camera_controls, "my_Camera", camera);
		camera_controls.AddChild(camera);
		ui(_main, camera_controls);
	}

	/// <summary>
	/// The team prefab: the team with its settings, its AI player, attrition and turn timer.
	/// </summary>
	static Node buildTeam()
	{
		// The root is a plain Node. buildTeamMainGameUIs finds its children by the names
		// "SBMFR_Team" and "SBMFR_Team_TurnTimer", so those names must stay.
		Node root = new Node() { Name = "Team" };
		SBMFR_Team team = fill(new SBMFR_Team() { Name = "SBMFR_Team" });
		// Every team instance gets the same rule settings from team_settings.
		values(team, team_settings);
		root.AddChild(team);
		SBMFR_AIPlayer ai_player = new SBMFR_AIPlayer();
		set(ai_player, "my_Team", team);
		SBMFR_Team_AttritionManager attrition = new SBMFR_Team_AttritionManager();
		set(attrition, "my_Team", team);
		SBMFR_Team_TurnTimer turn_timer = new SBMFR_Team_TurnTimer();
		set(turn_timer, "my_Team", team);
		set(turn_timer, "remaining_turn_length_Text", new Label() { Name = "remaining_turn_length_Text" });
		turn_timer.AddChild(get<Label>(turn_timer, "remaining_turn_length_Text"));
		foreach (Node node in new Node[] { ai_player, attrition, turn_timer })
		{
			// Each node is named after its type, so the turn timer becomes "SBMFR_Team_TurnTimer",
			// which is the name the team UI looks it up by.
			node.Name = node.GetType().Name;
			root.AddChild(fill(node));
		}
		// These are set after the node is filled and added. ai_type goes through values, which
		// adds the PRIVATE_ prefix, while max_attacks_per_turn is read by its own name without the
		// prefix.
		values(ai_player, ("ai_type", SBMFR_AIPlayer.ai_type_default));
		get<ObservableInt>(ai_player, "max_attacks_per_turn").value = 3;
		return root;
	}
}
