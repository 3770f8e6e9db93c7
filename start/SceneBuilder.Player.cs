// The engine's part: the panels of a person's player in the match (the turn state with its buttons, the deploy,
// capture and fortify amounts, the equipped item, the card trades), which show for the local player only, as
// the player scene would hold them.
using Godot;
using System;

public static partial class SceneBuilder
{
	static partial void buildPlayer(Node _main)
	{
		MultiplayerBridge_Godot bridge = MultiplayerBridge_Godot.instance;
		PackedScene lobby_player = get<PackedScene>(bridge, "player_scene");
		set(bridge, "player_scene", new PackedScene("res://Prefabs/player.tscn", () => buildPlayerPanels((SBMFR_HumanPlayer)lobby_player.Instantiate())));
	}

	/// <summary>
	/// The player with its panels; their values are the peer's own, never sent by the server.
	/// </summary>
	static Node buildPlayerPanels(SBMFR_HumanPlayer _player)
	{
		SBMFR_HumanPlayer_CurrentTurnStateUI turn_state = new SBMFR_HumanPlayer_CurrentTurnStateUI();
		set(turn_state, "go_to_fortify_state_Button", new Button());
		set(turn_state, "end_turn_Button", new Button());
		SBMFR_HumanPlayer_CaptureUI capture = new SBMFR_HumanPlayer_CaptureUI();
		set(capture, "PRIVATE_capture_value", _player.capture_value);
		Node[] uis = { turn_state, new SBMFR_HumanPlayer_DeployUI(), capture, new SBMFR_HumanPlayer_FortifyUI(), new SBMFR_HumanPlayer_EquippedItemUI() };
		foreach (Node node in uis) set(node, "my_Player", _player);
		ui(_player, turn_state);
		Control turn_panel = turn_state.GetChild<Control>(0);
		set(turn_state, "go_to_fortify_state_Button", turn_panel.GetNode<Button>("GoToFortifyState"));
		set(turn_state, "end_turn_Button", turn_panel.GetNode<Button>("endTurn"));
		localize(turn_panel, "Go To Fortify State", turn_panel.GetNode<Button>("GoToFortifyState"));
		localize(turn_panel, "End Turn", turn_panel.GetNode<Button>("endTurn"));
		amount(ui(_player, (SBMFR_HumanPlayer_DeployUI)uis[1]), "DeployAmount", _player.deploy_value);
		amount(ui(_player, capture), "CaptureAmount", _player.capture_value);
		amount(ui(_player, (SBMFR_HumanPlayer_FortifyUI)uis[3]), "FortifyAmount", _player.fortify_value);

		// the equipped item: its name and how many the team holds; using it once a target is clicked
		SBMFR_HumanPlayer_EquippedItemUI equipped = ui(_player, (SBMFR_HumanPlayer_EquippedItemUI)uis[4]);
		Control equipped_panel = equipped.GetChild<Control>(0);
		get<Godot.Collections.Array<CanvasItem>>(equipped, "stage_2_elements").Add(equipped_panel.GetNode<Button>("confirm"));
		Label item = new Label() { Name = "EquippedItem" };
		equipped_panel.AddChild(item);
		ObservableString_UIManager item_text = new ObservableString_UIManager() { Name = "EquippedItemText" };
		set(item_text, "my_ObservableString", _player.equipped_item);
		get<Godot.Collections.Array<Label>>(item_text, "my_Labels").Add(item);
		equipped.AddChild(item_text);

		// trading the selected territory cards, while the local team may trade
		TradePanel trade = new TradePanel() { Name = "TradeCardsPanel", Visible = false, player = _player };
		foreach (var (name, key, pressed) in new (string, string, Action)[] { ("tradeFixed", "Trade (Fixed)", _player.EventReceiver_OntradeFixedButtonPressed),
			("tradeProgressive", "Trade (Progressive)", _player.EventReceiver_OntradeProgressiveButtonPressed), ("tradeGeometric", "Trade (Geometric)", _player.EventReceiver_OntradeGeometricButtonPressed) })
		{
			trade.AddChild(button(name, pressed));
			localize(trade, key, trade.GetNode<Button>(name));
		}
		_player.AddChild(trade);

		foreach (Node node in new Node[] { _player.deploy_value, _player.fortify_value, _player.capture_value, _player.equipped_item }) local(node);
		foreach (Node node in uis) local(node);
		return _player;
	}

	/// <summary>
	/// A text field in the UI's panel that shows the amount and sets it when submitted.
	/// </summary>
	static void amount(Node _ui, string _name, ObservableInt _value)
	{
		LineEdit field = new LineEdit() { Name = _name, Text = _value.value.ToString() };
		_value.OnUpdate += (_) => field.Text = _value.value.ToString();
		field.TextSubmitted += (_text) =>
		{
			if (int.TryParse(_text, out int n)) _value.value = n;
			field.Text = _value.value.ToString();
		};
		_ui.GetChild(0).AddChild(field);
	}

	/// <summary>
	/// The trade buttons, shown while the local player's team is in its deploy or forced trade-in state.
	/// </summary>
	public partial class TradePanel : Control
	{
		public SBMFR_HumanPlayer player;

		public override void _EnterTree() => SBMFR_Team.OnVariableUpdate_current_turn_state_STATIC += show;
		public override void _ExitTree() => SBMFR_Team.OnVariableUpdate_current_turn_state_STATIC -= show;

		void show(SBMFR_Team _Team)
		{
			if (player.is_local_player && _Team == player.my_Team)
				Visible = _Team.current_turn_state.value == SBMFR_Team.turn_state_deploy || _Team.current_turn_state.value == SBMFR_Team.turn_state_force_trade_in;
		}
	}
}
