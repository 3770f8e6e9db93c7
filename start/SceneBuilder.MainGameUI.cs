// The engine's part: the main game UI and the panels it opens (battle log, chat, dice calculator; the
// diseases panel is the board's, the shop, research and victory conditions each team's), the turn number,
// and each team's UIs (its scoreboard row with the turn timer, colours and chat messages, the local team's
// territory cards and trade texts, diplomacy, shop, research, victory conditions), built in code.
using Godot;
using System;
using System.Linq;

public static partial class SceneBuilder
{
	static readonly string[] chat_messages = { "Hello!", "Good luck!", "Well played!", "Thanks!", "Oops!", "Good game!" };
	const int N_EMOTES = 16, N_CARD_SLOTS = 10;

	static partial void buildMainGameUI(Node _main)
	{
		// while a match runs: its buttons open the other panels; the turn number
		SBMFR_MainGameUI main_game_ui = ui(_main, new SBMFR_MainGameUI());
		Control panel = main_game_ui.GetNode<Control>("MainGameUIPanel");
		panel.GetNode("CloseBattleLog").Free(); // a receiver of the battle log's close button, not a button of this panel
		SBMFR_MainGameUI_TurnNumberText turn_number = new SBMFR_MainGameUI_TurnNumberText();
		controls(turn_number, panel, ("turn_number_Text", new Label() { Name = "TurnNumber" }));
		add(main_game_ui, turn_number);

		// the battle log: the match's three logs, one at a time, twelve lines a page
		SBMFR_BattleLog log = SBMFR_BattleLog.instance;
		set(SBMFR_Resources.instance, "PRIVATE_battle_log_text_prefab", new PackedScene("res://SBMFR/BattleLog/BattleLogText.tscn", () => new Label() { Name = "Line" }));
		SBMFR_BattleLogUI battle_log_ui = new SBMFR_BattleLogUI();
		foreach (var (field, list) in new[] { ("server_log", log.server_log), ("human_log", log.human_log), ("debug_log", log.debug_log) }) set(battle_log_ui, field, list);
		Control battle_log_panel = new Control() { Name = "BattleLogUIPanel" };
		controls(battle_log_ui, battle_log_panel, ("root", new CanvasGroup() { Name = "Lines" }));
		ui(_main, battle_log_ui, battle_log_panel);
		ObservableBool[] modes = new[] { "server_mode", "human_mode", "debug_mode" }.Select(x => get<ObservableBool>(battle_log_ui, x)).ToArray();
		foreach (var (mode, name) in modes.Zip(new[] { "ServerLog", "HumanLog", "DebugLog" }))
			battle_log_panel.AddChild(button(name, () => { foreach (ObservableBool m in modes) m.value = m == mode; }));
		modes[1].value = true;
		ObservableInt log_shift = get<ObservableInt>(battle_log_ui, "PRIVATE_log_shift");
		Func<int> n_lines = () => (modes[0].value ? log.server_log : modes[1].value ? log.human_log : log.debug_log).Count;
		battle_log_panel.AddChild(button("ScrollUp", () => log_shift.value = Math.Min(0, log_shift.value + 1)));
		battle_log_panel.AddChild(button("ScrollDown", () => log_shift.value = Math.Max(Math.Min(0, 12 - n_lines()), log_shift.value - 1)));

		// the chat: a page of text messages and one of emotes, sent to everyone or a player
		SBMFR_ChatSystem chat = new SBMFR_ChatSystem();
		foreach (string message in chat_messages) chat.text_messages.Add(message);
		for (int i = 0; i < N_EMOTES; i++) chat.emote_messages.Add(GD.Load<Texture2D>("res://Emotes/emote_" + i + ".png"));
		set(chat, "text_message_button_prefab", new PackedScene("res://SBMFR/Chat/TextMessageButton.tscn", () => new Button() { Name = "Message1" }));
		set(chat, "emote_message_button_prefab", new PackedScene("res://SBMFR/Chat/EmoteMessageButton.tscn", () => new TextureButton() { Name = "Emote1" }));
		set(chat, "text_message_start_point", new Vector2(300, 100));
		set(chat, "emote_message_start_point", new Vector2(50, 100));
		Control chat_panel = new Control() { Name = "ChatSystemPanel" };
		OptionButton target = new OptionButton() { Name = "ChatTarget" };
		controls(chat, chat_panel, ("root", new CanvasGroup() { Name = "Messages" }), ("chat_target_Dropdown", target));
		ui(_main, chat, chat_panel);
		// the targets: everyone, then each player (an index in SBMFR_HumanPlayer.all_instances), as the chat opens
		get<ObservableBool>(chat, "PRIVATE_root_state").OnUpdate_true += (_) =>
		{
			target.Clear();
			target.AddItem("Everyone");
			foreach (SBMFR_HumanPlayer player in SBMFR_HumanPlayer.all_instances) target.AddItem(player.username.value);
		};

		// the dice calculator: two troop counts and whether the tile has a capital
		SBMFR_DiceCalculatorUI dice_calculator = new SBMFR_DiceCalculatorUI();
		Control dice_panel = new Control() { Name = "DiceCalculatorUIPanel" };
		controls(dice_calculator, dice_panel, ("n_attackers_LineEdit", new LineEdit() { Name = "Attackers" }), ("n_defenders_LineEdit", new LineEdit() { Name = "Defenders" }),
			("has_capital_CheckBox", new CheckBox() { Name = "Capital", Text = "Capital" }), ("win_chance_Text", new Label() { Name = "WinChance" }));
		ui(_main, dice_calculator, dice_panel);

		add(_main, new CardPicking());
	}

	/// <summary>
	/// Sets each named exported field of the node to its control and puts the control in the panel.
	/// </summary>
	static void controls(Node _node, Node _panel, params (string field, Node control)[] _controls)
	{
		foreach (var (field, control) in _controls)
		{
			set(_node, field, control);
			_panel.AddChild(control);
		}
	}

	/// <summary>
	/// A team's UIs for the match: its scoreboard row (name, tiles, troops, cards, colour, avatar, turn timer,
	/// chat messages, the button that opens its diplomacy), the local team's cards and trade rewards, its
	/// diplomacy, shop, research and victory conditions panels.
	/// </summary>
	static void buildTeamMainGameUIs(Node _root)
	{
		SBMFR_Team team = _root.GetNode<SBMFR_Team>("SBMFR_Team");
		SBMFR_Team_TurnTimer turn_timer = _root.GetNode<SBMFR_Team_TurnTimer>("SBMFR_Team_TurnTimer");

		SBMFR_Team_MainGameUI scoreboard = new SBMFR_Team_MainGameUI();
		Control scoreboard_panel = new Control() { Name = "Team_MainGameUIPanel" };
		Node2D row = new Node2D() { Name = "Row" };
		scoreboard_panel.AddChild(row);
		Label name = new Label() { Name = "TeamName" };
		row.AddChild(name);
		set(scoreboard, "my_Team", team);
		controls(scoreboard, row, ("n_Tiles_Text", new Label() { Name = "Tiles" }), ("n_troops_Text", new Label() { Name = "Troops" }), ("n_cards_Text", new Label() { Name = "Cards" }),
			("background_ColorRect", new ColorRect() { Name = "Colour" }), ("avatar_TextureRect", new TextureRect() { Name = "Avatar" }),
			("assassin_target_indicator", new Label() { Name = "AssassinTarget", Text = "assassin target", Visible = false }),
			("text_message_Text", new Label() { Name = "Message", Visible = false }), ("emote_message_TextureRect", new TextureRect() { Name = "Emote", Visible = false }));
		get<Godot.Collections.Array<CanvasItem>>(scoreboard, "elements").Add(row);
		foreach (Texture2D avatar in SBMFR.instance.player_avatars) get<Godot.Collections.Array<Texture2D>>(scoreboard, "avatar_Texture2Ds").Add(avatar);
		// the turn timer shows in the row: its seconds and its bar
		Label timer = get<Label>(turn_timer, "remaining_turn_length_Text");
		turn_timer.RemoveChild(timer);
		timer.Name = "TurnTimer";
		row.AddChild(timer);
		TextureProgressBar timer_bar = new TextureProgressBar() { Name = "TurnTimerBar", MaxValue = 1 };
		timer.AddChild(timer_bar);
		get<Godot.Collections.Array<TextureProgressBar>>(turn_timer, "remaining_turn_length_TextureProgressBars").Add(timer_bar);
		ui(_root, scoreboard, scoreboard_panel);
		scoreboard.AddChild(teamName(team, name));

		SBMFR_Team_UIColors colours = new SBMFR_Team_UIColors() { Name = "SBMFR_Team_UIColors" };
		set(colours, "my_Team", team);
		get<Godot.Collections.Array<TextureProgressBar>>(colours, "my_ProgressBars").Add(timer_bar);

		// diplomacy: opened from the team's row
		SBMFR_Team_DiplomacyUI diplomacy = new SBMFR_Team_DiplomacyUI();
		set(diplomacy, "my_Team", team);
		Control diplomacy_panel = new Control() { Name = "Team_DiplomacyUIPanel" };
		Label diplomacy_name = new Label() { Name = "TeamName" };
		ColorRect diplomacy_colour = new ColorRect() { Name = "Colour" };
		diplomacy_panel.AddChild(diplomacy_name);
		diplomacy_panel.AddChild(diplomacy_colour);
		get<Godot.Collections.Array<ColorRect>>(colours, "my_ColorRects").Add(diplomacy_colour);
		ui(_root, diplomacy, diplomacy_panel);
		diplomacy.AddChild(teamName(team, diplomacy_name));
		foreach (var (field, receiver) in new[] { ("PRIVATE_make_alliance_Button", "makeAlliance"), ("PRIVATE_break_alliance_Button", "breakAlliance") })
		{
			get<Button>(diplomacy, field).Free(); // the button is the one its receiver has
			set(diplomacy, field, diplomacy_panel.GetNode<Button>(receiver));
		}
		Button open_diplomacy = button("Diplomacy" + team.team_ID.value, diplomacy.enableUI);
		open_diplomacy.Text = "Diplomacy";
		team.team_ID.OnUpdate += (_team_ID) => open_diplomacy.Name = "Diplomacy" + _team_ID.value;
		row.AddChild(open_diplomacy);
		_root.AddChild(colours);

		// the local team's hand of territory cards (a slot for each, picked by the mouse), and the rewards of its next trades
		Control cards_panel = new Control() { Name = "TerritoryCards" };
		follow(cards_panel, team.is_local_Team);
		scoreboard_panel.AddChild(cards_panel);
		SBMFR_TerritoryCard[] cards = new SBMFR_TerritoryCard[N_CARD_SLOTS];
		for (int i = 0; i < N_CARD_SLOTS; i++)
		{
			cards[i] = new SBMFR_TerritoryCard() { Name = "Card" + (i + 1), Visible = false, Position = SBMFR_TerritoryCard.start_position + new Vector2(70 * i, 0), Size = new Vector2(60, 90) };
			controls(cards[i], cards[i], ("boxcast_Image", new TextureRect() { Name = "Shape" }), ("tile_name_Text", new Label() { Name = "Tile" }));
			foreach (string type in new[] { "wildcard", "infantry", "cavalry", "artillary" }) set(cards[i], type + "_Texture", GD.Load<Texture2D>("res://Cards/" + type + ".png"));
			cards_panel.AddChild(fill(cards[i]));
		}
		team.territory_card_IDs.OnUpdate += (_card_IDs) =>
		{
			for (int i = 0; i < N_CARD_SLOTS; i++)
			{
				get<ObservableBool>(cards[i], "is_selected").value = false;
				cards[i].Visible = i < _card_IDs.Count;
				if (i < _card_IDs.Count) cards[i].my_Tile_ID = _card_IDs[i];
			}
		};
		SBMFR_Team_ProgressiveTexts progressive = new SBMFR_Team_ProgressiveTexts() { Name = "SBMFR_Team_ProgressiveTexts" };
		SBMFR_Team_GeometricTexts geometric = new SBMFR_Team_GeometricTexts() { Name = "SBMFR_Team_GeometricTexts" };
		foreach (var (texts, field, trade) in new (Node, string, string)[] { (progressive, "progressive_texts", "ProgressiveTrade"), (geometric, "geometric_texts", "GeometricTrade") })
		{
			set(texts, "my_Team", team);
			for (int i = 0; i < 3; i++)
			{
				Label reward = new Label() { Name = trade + (i + 1) };
				cards_panel.AddChild(reward);
				get<Godot.Collections.Array<Label>>(texts, field).Add(reward);
			}
			_root.AddChild(texts);
		}

		// the shop: an item for each item data, made in that order (each row's names are its item's)
		SBMFR_Team_ShopUI shop = new SBMFR_Team_ShopUI();
		set(shop, "my_Team", team);
		int n_items = 0;
		set(shop, "item_prefab", new PackedScene("res://SBMFR/Team/ShopItem.tscn", () => buildShopItem(n_items++ % SBMFR.instance.all_ItemData.Count)));
		Control shop_panel = new Control() { Name = "Team_ShopUIPanel" };
		controls(shop, shop_panel, ("shop_credits_Text", new Label() { Name = "ShopCredits" }), ("root", new CanvasGroup() { Name = "Items" }));
		ui(_root, shop, shop_panel);

		// research: an item for each technology, made in that order at each refresh, and the team's credits
		SBMFR_Team_TechnologyUI research = new SBMFR_Team_TechnologyUI();
		set(research, "my_Team", team);
		int n_technologies = 0;
		set(research, "technology_item_prefab", new PackedScene("res://SBMFR/Team/TechnologyItem.tscn", () => buildTechnologyItem(n_technologies++ % SBMFR.instance.all_TechnologyData.Count)));
		Control research_panel = new Control() { Name = "Team_TechnologyUIPanel" };
		Label technology_credits = new Label() { Name = "TechnologyCredits", Text = team.technology_credits.value.ToString() };
		team.technology_credits.OnUpdate += (_credits) => technology_credits.Text = _credits.value.ToString();
		research_panel.AddChild(technology_credits);
		controls(research, research_panel, ("root", new CanvasGroup() { Name = "Technologies" }));
		ui(_root, research, research_panel);

		SBMFR_Team_VictoryConditionsUI victory_conditions = new SBMFR_Team_VictoryConditionsUI();
		set(victory_conditions, "my_Team", team);
		Control victory_panel = new Control() { Name = "Team_VictoryConditionsUIPanel" };
		controls(victory_conditions, victory_panel, ("world_dom_Text", new Label() { Name = "WorldDomination" }), ("capital_conquest_Text", new Label() { Name = "CapitalConquest" }), ("flag_conquest_Text", new Label() { Name = "FlagConquest" }));
		ui(_root, victory_conditions, victory_panel);

		foreach (Node node in new Node[] { scoreboard, colours, diplomacy, progressive, geometric, shop, research, victory_conditions }) local(node);
	}

	/// <summary>
	/// A shop item: its name, icon, quantity and price, and Equip / Purchase buttons named after it.
	/// </summary>
	static Node buildShopItem(int _index)
	{
		string item = SBMFR.instance.all_ItemData[_index].item_name, key = item.Replace(" ", "");
		SBMFR_Team_ShopUI_ItemUI item_ui = new SBMFR_Team_ShopUI_ItemUI() { Name = key };
		controls(item_ui, item_ui, ("item_name_Label", new Label() { Name = "Item", Text = item }), ("my_TextureButton", new TextureButton() { Name = "Icon" + key }),
			("current_quantity_Label", new Label() { Name = "Quantity" }), ("current_price_Label", new Label() { Name = "Price" }));
		item_ui.AddChild(button("Equip" + key, item_ui.EventReceiver_OnEquipButtonPressed));
		item_ui.AddChild(button("Purchase" + key, item_ui.EventReceiver_OnPurchaseButtonPressed));
		return item_ui;
	}

	/// <summary>
	/// A technology: its name, icon and price, and a Purchase button named after it.
	/// </summary>
	static Node buildTechnologyItem(int _index)
	{
		string technology = SBMFR.instance.all_TechnologyData[_index].tech_name, key = technology.Replace(" ", "");
		SBMFR_TechnologyUI_TechnologyItem item = new SBMFR_TechnologyUI_TechnologyItem() { Name = key };
		item.AddChild(new Label() { Name = "Technology", Text = technology });
		controls(item, item, ("my_TextureRect", new TextureRect() { Name = "Icon" }), ("current_price_Label", new Label() { Name = "Price" }));
		item.AddChild(button("Purchase" + key, () => item.GetType().GetMethod("EventReceiver_OnPurchaseButtonPressed", FIELDS).Invoke(item, null)));
		return item;
	}

	/// <summary>
	/// The engine's mouse over the territory cards: at the physics step, before the frame's processing, the
	/// visible card under the mouse gets mouse_entered, the one left behind mouse_exited.
	/// </summary>
	public partial class CardPicking : Node
	{
		SBMFR_TerritoryCard hovered;

		public override void _PhysicsProcess(double _delta)
		{
			Vector2 mouse = GetViewport().GetMousePosition();
			SBMFR_TerritoryCard card = SBMFR_TerritoryCard.all_instances.LastOrDefault(x => x.IsVisibleInTree() && x.GetGlobalRect().HasPoint(mouse));
			if (card == hovered) return;
			if (IsInstanceValid(hovered)) hovered.EmitSignalMouseExited();
			hovered = card;
			card?.EmitSignalMouseEntered();
		}
	}
}
