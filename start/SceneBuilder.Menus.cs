// The engine's part: the main menu and the panels it opens (account, avatar grid, server browser, community), as the scene file would hold them.
using Godot;
using System;

public static partial class SceneBuilder
{
	const int N_AVATARS = 100;

	static partial void buildMenus(Node _main)
	{
		// the avatars' art is missing: each loads as a blank placeholder
		for (int i = 0; i < N_AVATARS; i++) SBMFR.instance.player_avatars.Add(GD.Load<Texture2D>("res://Avatars/avatar_" + i + ".png"));
		// a grid slot (named by its place on the page, as sibling names count on) and a server browser row
		PackedScene avatar_button = new PackedScene("res://Prefabs/avatar_button.tscn", () => new TextureButton() { Name = "Avatar0" });
		PackedScene server_ui = new PackedScene("res://Prefabs/server_ui.tscn", buildServerUI);

		// the main menu shows at a client's start; a dedicated server has no screen
		SBMFR_MainMenu main_menu = fill(new SBMFR_MainMenu());
		set(main_menu.root_state, "PRIVATE_value", !PrototypingAssets.is_dedicated_server);
		ui(_main, main_menu);
		foreach (var (name, key) in new[] { ("Account", "Account System"), ("ServerBrowser", "Server Browser"), ("Community", "Community"), ("LevelEditor", "Level Editor") })
			localize(main_menu, key, main_menu.GetNode<Button>("MainMenuPanel/" + name));

		ui(_main, new SBMFR_AccountSystem());

		SBMFR_AccountSystem_AvatarSelectionUI avatar_selection = fill(new SBMFR_AccountSystem_AvatarSelectionUI());
		CanvasGroup avatars = new CanvasGroup() { Name = "Avatars" };
		set(avatar_selection, "root", avatars);
		set(avatar_selection, "button_scene", avatar_button);
		ObservableInt menu_index = get<ObservableInt>(avatar_selection, "PRIVATE_menu_index");
		menu_index.min_value = 0;
		menu_index.max_value = (N_AVATARS - 1) / 84;
		Control avatar_panel = new Control() { Name = "AvatarSelectionPanel" };
		ui(_main, avatar_selection, avatar_panel);
		Label page = new Label() { Name = "Page", Text = "1 / " + (menu_index.max_value + 1) };
		menu_index.OnUpdate += (_index) => page.Text = (_index.value + 1) + " / " + (menu_index.max_value + 1);
		avatar_panel.AddChild(page);
		avatar_panel.AddChild(button("PreviousPage", () => menu_index.value -= 1));
		avatar_panel.AddChild(button("NextPage", () => menu_index.value += 1));
		avatar_panel.AddChild(avatars);

		SBMFR_ServerBrowser server_browser = new SBMFR_ServerBrowser();
		CanvasGroup servers = new CanvasGroup() { Name = "Servers" };
		set(server_browser, "root", servers);
		set(server_browser, "server_ui_prefab", server_ui);
		Control server_browser_panel = ui(_main, server_browser).GetNode<Control>("ServerBrowserPanel");
		ObservableBool show_community_servers = get<ObservableBool>(server_browser, "show_community_servers");
		CheckBox community_CheckBox = new CheckBox() { Name = "ShowCommunityServers", Text = "Show Community Servers" };
		community_CheckBox.Pressed += () => { show_community_servers.toggle(); server_browser.TRY_refresh(); };
		server_browser_panel.AddChild(community_CheckBox);
		server_browser_panel.AddChild(button("Refresh", server_browser.TRY_refresh));
		server_browser_panel.AddChild(servers);

		ui(_main, new SBMFR_CommunityUI());
	}

	static Button button(string _name, Action _pressed)
	{
		Button button = new Button() { Name = _name, Text = _name };
		button.Pressed += _pressed;
		return button;
	}

	/// <summary>
	/// A server browser row: what its server is, and Join.
	/// </summary>
	static Node buildServerUI()
	{
		SBMFR_ServerBrowser_ServerUI row = fill(new SBMFR_ServerBrowser_ServerUI() { Name = "ServerUI" });
		Label label = new Label() { Name = "Server" };
		Action show = () => label.Text = row.ip_address.value + "  players: " + row.n_players.value + "  " + (row.game_started.value ? "started" : "in lobby") + "  " + (row.is_official_server.value ? "official" : "community");
		row.ip_address.OnUpdate += (_) => show();
		row.n_players.OnUpdate += (_) => show();
		row.game_started.OnUpdate += (_) => show();
		row.is_official_server.OnUpdate += (_) => show();
		show();
		row.AddChild(label);
		row.AddChild(button("Join", row.EventReceiver_OnJoinButtonPressed));
		return row;
	}
}
