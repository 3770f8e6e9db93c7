// The engine's part: what a client of a dedicated server meets (the game setup menu, the lobby with a
// row per team, the game over panel), the player prefab, the replication of players and teams, and the
// bridge that carries the observables' values, as the scene file would hold them.
using Godot;
using System;
using System.Linq;

public static partial class SceneBuilder
{
	// The nodes whose observables are the match's state, which the server sends to its clients; every
	// other observable of the scene (menus, settings, the engine's flags) is the peer's own.
	static readonly Type[] synchronised = { typeof(SBMFR_DedicatedServer), typeof(SBMFR_MainGameVariables), typeof(SBMFR_Map), typeof(SBMFR_BattleLog), typeof(SBMFR_CapitalsMode), typeof(SBMFR_Lobby_TeamSpawner), typeof(SBMFR_BackgroundImage), typeof(SBMFR_DiseaseManager) };

	static partial void buildLobby(Node _main)
	{
		ui(_main, new SBMFR_GameSetupMenu());
		ui(_main, new SBMFR_LobbyMenu());
		ui(_main, new SBMFR_GameOverUI());
		foreach (Node node in _main.GetChildren().Where(x => !synchronised.Contains(x.GetType()))) local(node);
		add(_main, new ObservableClassesBridge());

		// the player of each peer, made by the server and replicated by the bridge's spawner
		MultiplayerBridge_Godot bridge = MultiplayerBridge_Godot.instance;
		set(bridge, "player_scene", new PackedScene("res://Prefabs/player.tscn", buildPlayer));

		// the teams, replicated by a spawner over the team spawner; each with its lobby row and game over panel
		SBMFR_Lobby_TeamSpawner.instance.AddChild(new MultiplayerSpawner() { Name = "team_MultiplayerSpawner" });
		set(SBMFR_Resources.instance, "PRIVATE_team_prefab", new PackedScene("res://SBMFR/Team/Team.tscn", () => buildTeamUIs(buildTeam())));

		// the diseases that the server loads, replicated by a spawner over the disease manager
		SBMFR_DiseaseManager.instance.AddChild(new MultiplayerSpawner() { Name = "disease_MultiplayerSpawner" });
	}

	/// <summary>
	/// Settings that neither send the value at once nor resend it, for each observable under the node.
	/// </summary>
	static void local(Node _node)
	{
		if (_node is ObservableClasses_VariableSettings) set(_node, "PRIVATE_synchronise_immediately", false);
		foreach (Node child in _node.GetChildren()) local(child);
	}

	/// <summary>
	/// The player prefab: named by the server after the peer's id, which gives that peer authority.
	/// </summary>
	static Node buildPlayer()
	{
		SBMFR_HumanPlayer player = fill(new SBMFR_HumanPlayer() { Name = "HumanPlayer" });
		values(player, ("my_Team_ID", -1));
		MultiplayerBridge_Godot_AssignMultiplayerAuthorityByName authority = new MultiplayerBridge_Godot_AssignMultiplayerAuthorityByName() { Name = "AssignMultiplayerAuthorityByName" };
		set(authority, "root", player);
		player.AddChild(fill(authority));
		return player;
	}

	/// <summary>
	/// A team's lobby row (its name, and a join button named after its ID) and its game over panel (its
	/// name and placement).
	/// </summary>
	static Node buildTeamUIs(Node _root)
	{
		SBMFR_Team team = _root.GetNode<SBMFR_Team>("SBMFR_Team");
		local(team.is_local_Team);

		SBMFR_Team_LobbyUI lobby_ui = new SBMFR_Team_LobbyUI();
		Node2D row = new Node2D() { Name = "Row" };
		Label name = new Label() { Name = "TeamName" };
		Button join = new Button() { Name = "JoinTeam" + team.team_ID.value, Text = "Join Team" };
		team.team_ID.OnUpdate += (_team_ID) => join.Name = "JoinTeam" + _team_ID.value;
		row.AddChild(name);
		row.AddChild(join);
		set(lobby_ui, "join_Team_Button", join);
		get<Godot.Collections.Array<CanvasItem>>(lobby_ui, "ui_elements").Add(row);
		set(lobby_ui, "PRIVATE_team_ID", team.team_ID);
		Control lobby_panel = new Control() { Name = "Team_LobbyUIPanel" };
		lobby_panel.AddChild(row);
		ui(_root, lobby_ui, lobby_panel);
		SBMFR_Team_LobbyUI_JoinTeamButton join_button = new SBMFR_Team_LobbyUI_JoinTeamButton() { Name = "JoinTeamButton" };
		set(join_button, "my_Team", team);
		set(join_button, "my_Button", join);
		lobby_ui.AddChild(join_button);
		lobby_ui.AddChild(teamName(team, name));

		SBMFR_Team_GameOverUI game_over_ui = new SBMFR_Team_GameOverUI();
		Control game_over_panel = new Control() { Name = "Team_GameOverUIPanel" };
		Label game_over_name = new Label() { Name = "TeamName" };
		Label placement = new Label() { Name = "Placement" };
		game_over_panel.AddChild(game_over_name);
		game_over_panel.AddChild(placement);
		set(game_over_ui, "my_Team", team);
		set(game_over_ui, "placement_Text", placement);
		set(game_over_ui, "element_root", game_over_panel);
		ui(_root, game_over_ui, game_over_panel);
		game_over_ui.AddChild(teamName(team, game_over_name));

		local(lobby_ui);
		local(game_over_ui);
		buildTeamMainGameUIs(_root);
		return _root;
	}

	static SBMFR_Team_LobbyUI_TeamNameText teamName(SBMFR_Team _team, Label _label)
	{
		SBMFR_Team_LobbyUI_TeamNameText text = new SBMFR_Team_LobbyUI_TeamNameText() { Name = "TeamNameText" };
		set(text, "my_Team", _team);
		get<Godot.Collections.Array<Label>>(text, "my_Texts").Add(_label);
		return text;
	}
}
