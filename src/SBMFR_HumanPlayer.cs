using Godot;
using System;
using System.Linq;
using System.Net.Http;

/// <summary>
/// A person in the match, one per connected peer: the server makes it when the peer joins, named by
/// the peer's id, and the peer has authority over it. A team that no person holds is played by its
/// SBMFR_AIPlayer. What the person asks for (a team, the lobby, the start; in the match the moves of
/// the tiles it clicks and the requests of the panels) goes to the server by RPC, and the server
/// carries it out for the player's team; the values it sets reach every peer through the
/// ObservableClassesBridge.
/// </summary>
public partial class SBMFR_HumanPlayer : Node
{
	public static ObservableList<SBMFR_HumanPlayer> all_instances = new();

	/// <summary>
	/// This peer's own player; null on the server, and until the server's player arrives.
	/// </summary>
	public static SBMFR_HumanPlayer local_player { get => all_instances.FirstOrDefault(x => x.is_local_player); }

	/// <summary>
	/// Raised when any player's my_Team_ID changes.
	/// </summary>
	public static event Action<SBMFR_HumanPlayer> OnVariableUpdate_my_Team_ID_STATIC;
	public static event Action<SBMFR_HumanPlayer> OnVariableUpdate_player_name_STATIC;
	/// <summary>
	/// Raised when a player's selected tile changes; the selection is the local player's own and
	/// never goes over the network.
	/// </summary>
	public static event Action<SBMFR_HumanPlayer> OnVariableUpdate_deploy_target_STATIC;
	public static event Action<SBMFR_HumanPlayer> OnVariableUpdate_attack_start_STATIC;
	public static event Action<SBMFR_HumanPlayer> OnVariableUpdate_attack_target_STATIC;
	public static event Action<SBMFR_HumanPlayer> OnVariableUpdate_fortify_start_STATIC;
	public static event Action<SBMFR_HumanPlayer> OnVariableUpdate_fortify_target_STATIC;
	public static event Action<SBMFR_HumanPlayer> OnVariableUpdate_item_target_STATIC;

	[Export] private bool debugging;
	[Export] private ObservableInt PRIVATE_my_Team_ID;
	[Export] private ObservableString PRIVATE_player_name;
	[Export] private ObservableInt PRIVATE_avatar_index;
	[Export] private ObservableInt PRIVATE_deploy_value;
	[Export] private ObservableInt PRIVATE_fortify_value;
	[Export] private ObservableInt PRIVATE_capture_value;
	[Export] private ObservableString PRIVATE_equipped_item;

	public bool is_local_player { get => GetMultiplayerAuthority() == Multiplayer.GetUniqueId(); }

	/// <summary>
	/// -1 while the player holds no team.
	/// </summary>
	public ObservableInt my_Team_ID { get => PRIVATE_my_Team_ID; }
	public SBMFR_Team my_Team { get => SBMFR_Team.GET_Team(my_Team_ID.value); }
	/// <summary>
	/// The account's username, which the server learns from the game's web service; username and
	/// player_name are one value.
	/// </summary>
	public ObservableString player_name { get => PRIVATE_player_name; }
	public ObservableString username { get => PRIVATE_player_name; }
	public ObservableInt avatar_index { get => PRIVATE_avatar_index; }

	/// <summary>
	/// The amounts that the deploy, fortify and capture panels ask for, and the item that the shop
	/// equipped ("" for none): the local player's own values.
	/// </summary>
	public ObservableInt deploy_value { get => PRIVATE_deploy_value; }
	public ObservableInt fortify_value { get => PRIVATE_fortify_value; }
	public ObservableInt capture_value { get => PRIVATE_capture_value; }
	public ObservableString equipped_item { get => PRIVATE_equipped_item; }

	/// <summary>
	/// The tiles that the local player selected by clicking them, as the team's turn state allows.
	/// </summary>
	private SBMFR_Tile PRIVATE_deploy_target, PRIVATE_attack_start, PRIVATE_attack_target, PRIVATE_fortify_start, PRIVATE_fortify_target, PRIVATE_item_target;
	public SBMFR_Tile deploy_target { get => PRIVATE_deploy_target; private set { if (select(ref PRIVATE_deploy_target, value)) { OnVariableUpdate_deploy_target_STATIC?.Invoke(this); } } }
	public SBMFR_Tile attack_start { get => PRIVATE_attack_start; private set { if (select(ref PRIVATE_attack_start, value)) { OnVariableUpdate_attack_start_STATIC?.Invoke(this); } } }
	public SBMFR_Tile attack_target { get => PRIVATE_attack_target; private set { if (select(ref PRIVATE_attack_target, value)) { OnVariableUpdate_attack_target_STATIC?.Invoke(this); } } }
	public SBMFR_Tile fortify_start { get => PRIVATE_fortify_start; private set { if (select(ref PRIVATE_fortify_start, value)) { OnVariableUpdate_fortify_start_STATIC?.Invoke(this); } } }
	public SBMFR_Tile fortify_target { get => PRIVATE_fortify_target; private set { if (select(ref PRIVATE_fortify_target, value)) { OnVariableUpdate_fortify_target_STATIC?.Invoke(this); } } }
	public SBMFR_Tile item_target { get => PRIVATE_item_target; private set { if (select(ref PRIVATE_item_target, value)) { OnVariableUpdate_item_target_STATIC?.Invoke(this); } } }
	private static bool select(ref SBMFR_Tile _field, SBMFR_Tile _value)
	{
		if (_field == _value) { return false; }
		_field = _value;
		return true;
	}

	/// <summary>
	/// The player holding _Team, or null when no person holds it.
	/// </summary>
	public static SBMFR_HumanPlayer GET_HumanPlayer(SBMFR_Team _Team)
	{
		if (_Team == null) { return null; }
		foreach (SBMFR_HumanPlayer player in all_instances)
		{
			if (player.my_Team_ID.value == _Team.team_ID.value)
			{
				return player;
			}
		}
		return null;
	}

	public override void _EnterTree()
	{
		all_instances.Add(this);
		my_Team_ID.OnUpdate += EventReceiver_OnVariableUpdate_my_Team_ID;
		player_name.OnUpdate += EventReceiver_OnVariableUpdate_player_name;
		SBMFR_Team_LobbyUI_JoinTeamButton.OnJoinTeamButtonPressed += EventReceiver_OnJoinTeamButtonPressed;
		// The handlers below act for the local player only: the authority is not known yet here.
		PrototypingAssets.Onframe += EventReceiver_Onframe;
		SBMFR_Team.OnVariableUpdate_current_turn_state_STATIC += EventReceiver_OnVariableUpdate_current_turn_state_STATIC;
		SBMFR_Team.OnVariableUpdate_purchased_items_STATIC += EventReceiver_OnVariableUpdate_purchased_items_STATIC;
		SBMFR_ChatSystem.OnTextMessageButtonPressed += EventReceiver_OnTextMessageButtonPressed;
		SBMFR_ChatSystem.OnEmoteMessageButtonPressed += EventReceiver_OnEmoteMessageButtonPressed;
		SBMFR_Team_DiplomacyUI.OnmakeAllianceButtonPressed_STATIC += EventReceiver_OnmakeAllianceButtonPressed_STATIC;
		SBMFR_Team_DiplomacyUI.OnbreakAllianceButtonPressed_STATIC += EventReceiver_OnbreakAllianceButtonPressed_STATIC;
		SBMFR_Team_TechnologyUI.OnpurchaseTechnologyButtonPressed += EventReceiver_OnpurchaseTechnologyButtonPressed;
		SBMFR_Team_TechnologyUI.OnExchangeTroopsForTechnologyCreditsButtonPressed += EventReceiver_OnExchangeTroopsForTechnologyCreditsButtonPressed;
		SBMFR_Team_ShopUI.OnExchangeTroopsForShopCreditsButtonPressed += EventReceiver_OnExchangeTroopsForShopCreditsButtonPressed;
		SBMFR_Team_ShopUI.OnExchangeCreditsForTroopsButtonPressed += EventReceiver_OnExchangeCreditsForTroopsButtonPressed;
	}
	public override void _ExitTree()
	{
		all_instances.Remove(this);
		my_Team_ID.OnUpdate -= EventReceiver_OnVariableUpdate_my_Team_ID;
		player_name.OnUpdate -= EventReceiver_OnVariableUpdate_player_name;
		SBMFR_Team_LobbyUI_JoinTeamButton.OnJoinTeamButtonPressed -= EventReceiver_OnJoinTeamButtonPressed;
		PrototypingAssets.Onframe -= EventReceiver_Onframe;
		SBMFR_Team.OnVariableUpdate_current_turn_state_STATIC -= EventReceiver_OnVariableUpdate_current_turn_state_STATIC;
		SBMFR_Team.OnVariableUpdate_purchased_items_STATIC -= EventReceiver_OnVariableUpdate_purchased_items_STATIC;
		SBMFR_ChatSystem.OnTextMessageButtonPressed -= EventReceiver_OnTextMessageButtonPressed;
		SBMFR_ChatSystem.OnEmoteMessageButtonPressed -= EventReceiver_OnEmoteMessageButtonPressed;
		SBMFR_Team_DiplomacyUI.OnmakeAllianceButtonPressed_STATIC -= EventReceiver_OnmakeAllianceButtonPressed_STATIC;
		SBMFR_Team_DiplomacyUI.OnbreakAllianceButtonPressed_STATIC -= EventReceiver_OnbreakAllianceButtonPressed_STATIC;
		SBMFR_Team_TechnologyUI.OnpurchaseTechnologyButtonPressed -= EventReceiver_OnpurchaseTechnologyButtonPressed;
		SBMFR_Team_TechnologyUI.OnExchangeTroopsForTechnologyCreditsButtonPressed -= EventReceiver_OnExchangeTroopsForTechnologyCreditsButtonPressed;
		SBMFR_Team_ShopUI.OnExchangeTroopsForShopCreditsButtonPressed -= EventReceiver_OnExchangeTroopsForShopCreditsButtonPressed;
		SBMFR_Team_ShopUI.OnExchangeCreditsForTroopsButtonPressed -= EventReceiver_OnExchangeCreditsForTroopsButtonPressed;
	}
	public override void _Ready()
	{
		// The authority is the peer named by the node, set by the time the children are ready.
		if (is_local_player) { identify(); }
	}

	private void EventReceiver_OnVariableUpdate_my_Team_ID(ObservableInt _my_Team_ID)
	{
		if (is_local_player)
		{
			foreach (SBMFR_Team team in SBMFR_Team.all_instances)
			{
				team.is_local_Team.value = team.team_ID.value == _my_Team_ID.value;
			}
		}
		OnVariableUpdate_my_Team_ID_STATIC?.Invoke(this);
	}

	private void EventReceiver_OnVariableUpdate_player_name(ObservableString _player_name)
	{
		OnVariableUpdate_player_name_STATIC?.Invoke(this);
	}

	#region requests of the local player

	/// <summary>
	/// Proves who this player is: a validation key from the game's web service, which the server
	/// turns into the account's username. The secret key never leaves this peer.
	/// </summary>
	private async void identify()
	{
		string validation_key = SBMFR_AccountSystem.instance == null ? "" : await SBMFR_AccountSystem.instance.createValidationKey();
		if (validation_key == "" || !IsInsideTree()) { return; }
		RpcId(1, nameof(RPC_identify), validation_key);
	}

	private void EventReceiver_OnJoinTeamButtonPressed(SBMFR_Team _Team)
	{
		if (!is_local_player || _Team == null) { return; }
		RpcId(1, nameof(RPC_joinTeam), _Team.team_ID.value);
	}

	public void EventReceiver_OnGoToLobbyButtonPressed()
	{
		RpcId(1, nameof(RPC_goToLobby));
	}

	public void EventReceiver_OnstartGameButtonPressed()
	{
		RpcId(1, nameof(RPC_startGame));
	}

	#endregion

	#region the local player's match

	/// <summary>
	/// A left click selects the hovered tile as the team's turn state allows (with an item
	/// equipped, its target); a right click clears the selection.
	/// </summary>
	private void EventReceiver_Onframe(PrototypingAssets.EventInfo_Onframe _EventInfo)
	{
		if (!is_local_player || my_Team == null || !my_Team.is_my_turn.value || !SBMFR_MainGameVariables.instance.game_started.value) { return; }
		if (Input.IsActionJustPressed("mouse_right")) { clientSideCancel(); }
		if (!Input.IsActionJustPressed("mouse_left")) { return; }
		SBMFR_Tile tile = SBMFR_Tile.all_instances_as_SBMFR.FirstOrDefault(x => x.is_hovering);
		if (tile != null) { selectTile(tile); }
	}

	private void selectTile(SBMFR_Tile _Tile)
	{
		SBMFR_Team team = my_Team;
		string state = team.current_turn_state.value;
		if (debugging) { GlobalFunctions.print("clicked " + _Tile.tile_name.value + " in the state " + state, this); }
		if (equipped_item.value != "")
		{
			item_target = team.canUseItem(_Tile, equipped_item.value) ? _Tile : null;
		}
		else if (state == SBMFR_Team.turn_state_capital_placement)
		{
			if (team.canPlaceCapital(_Tile, false)) { RpcId(1, nameof(RPC_placeCapital), _Tile.ID.value); }
		}
		else if (state == SBMFR_Team.turn_state_deploy)
		{
			deploy_target = team.canDeploy(_Tile, false) ? _Tile : null;
		}
		else if (state == SBMFR_Team.turn_state_attack)
		{
			// the second click attacks with every troop but one
			if (attack_start != null && team.canAttack(attack_start, _Tile, attack_start.n_troops.value - 1, false, false))
			{
				attack_target = _Tile;
				RpcId(1, nameof(RPC_attack), attack_start.ID.value, _Tile.ID.value);
				clearSelection();
			}
			else { attack_start = team.GET_attackCandidates(_Tile, false).Count > 0 ? _Tile : null; }
		}
		else if (state == SBMFR_Team.turn_state_fortify)
		{
			if (fortify_start != null && team.canFortify(fortify_start, _Tile, 1, false)) { fortify_target = _Tile; }
			else
			{
				fortify_target = null;
				fortify_start = _Tile.my_Team == team && _Tile.n_troops.value > 1 ? _Tile : null;
			}
		}
	}

	private void clearSelection()
	{
		deploy_target = null;
		attack_start = null;
		attack_target = null;
		fortify_start = null;
		fortify_target = null;
		item_target = null;
	}

	private void EventReceiver_OnVariableUpdate_current_turn_state_STATIC(SBMFR_Team _Team)
	{
		if (is_local_player && _Team == my_Team) { clearSelection(); }
	}

	/// <summary>
	/// An item that the team no longer holds is no longer equipped.
	/// </summary>
	private void EventReceiver_OnVariableUpdate_purchased_items_STATIC(SBMFR_Team _Team)
	{
		if (is_local_player && _Team == my_Team && !_Team.purchased_items.Contains(equipped_item.value)) { equipped_item.value = ""; }
	}

	public void clientSideDeploy()
	{
		if (deploy_target != null) { RpcId(1, nameof(RPC_deploy), deploy_target.ID.value, deploy_value.value); }
		clearSelection();
	}

	public void clientSideCapture()
	{
		RpcId(1, nameof(RPC_capture), capture_value.value);
		clearSelection();
	}

	public void clientSideFortify()
	{
		if (fortify_start != null && fortify_target != null) { RpcId(1, nameof(RPC_fortify), fortify_start.ID.value, fortify_target.ID.value, fortify_value.value); }
		clearSelection();
	}

	/// <summary>
	/// The item stays equipped while the team holds another of it.
	/// </summary>
	public void clientSideUseItem()
	{
		if (item_target != null && equipped_item.value != "") { RpcId(1, nameof(RPC_useItem), item_target.ID.value, equipped_item.value); }
		item_target = null;
	}

	/// <summary>
	/// Clears the selected tiles and the equipped item.
	/// </summary>
	public void clientSideCancel()
	{
		clearSelection();
		equipped_item.value = "";
	}

	public void clientSideTryEnterFortifyState()
	{
		RpcId(1, nameof(RPC_enterFortifyState));
		clearSelection();
	}

	public void clientSideTryEndTurn()
	{
		RpcId(1, nameof(RPC_endTurn));
		clearSelection();
	}

	public void clientSidePurchaseItem(string _item_type)
	{
		RpcId(1, nameof(RPC_purchaseItem), _item_type);
	}

	/// <summary>
	/// The trade buttons: the selected territory cards, traded in the mode of the button.
	/// </summary>
	public void EventReceiver_OntradeFixedButtonPressed() { RpcId(1, nameof(RPC_trade), SBMFR_Team.trade_mode_fixed, SBMFR_TerritoryCard.selected_card_IDs.ToArray()); }
	public void EventReceiver_OntradeProgressiveButtonPressed() { RpcId(1, nameof(RPC_trade), SBMFR_Team.trade_mode_progressive, SBMFR_TerritoryCard.selected_card_IDs.ToArray()); }
	public void EventReceiver_OntradeGeometricButtonPressed() { RpcId(1, nameof(RPC_trade), SBMFR_Team.trade_mode_geometric, SBMFR_TerritoryCard.selected_card_IDs.ToArray()); }

	private void EventReceiver_OnTextMessageButtonPressed(int _index, int _target_index)
	{
		if (is_local_player) { RpcId(1, nameof(RPC_sendMessage), _index, false, targetPeer(_target_index)); }
	}

	private void EventReceiver_OnEmoteMessageButtonPressed(int _index, int _target_index)
	{
		if (is_local_player) { RpcId(1, nameof(RPC_sendMessage), _index, true, targetPeer(_target_index)); }
	}

	/// <summary>
	/// The chat's target: -1 for everyone, else the player at that index, sent as its peer (0 for everyone).
	/// </summary>
	private static int targetPeer(int _target_index) => _target_index < 0 ? 0 : all_instances[_target_index].GetMultiplayerAuthority();

	/// <summary>
	/// The diplomacy panel of the other team.
	/// </summary>
	private void EventReceiver_OnmakeAllianceButtonPressed_STATIC(SBMFR_Team _other)
	{
		if (is_local_player) { RpcId(1, nameof(RPC_makeAlliance), _other.team_ID.value); }
	}

	private void EventReceiver_OnbreakAllianceButtonPressed_STATIC(SBMFR_Team _other)
	{
		if (is_local_player) { RpcId(1, nameof(RPC_breakAlliance), _other.team_ID.value); }
	}

	private void EventReceiver_OnpurchaseTechnologyButtonPressed(SBMFR_Team _Team, string _tech)
	{
		if (is_local_player && _Team == my_Team) { RpcId(1, nameof(RPC_purchaseTechnology), _tech); }
	}

	private void EventReceiver_OnExchangeTroopsForTechnologyCreditsButtonPressed(SBMFR_Team _Team)
	{
		if (is_local_player && _Team == my_Team) { RpcId(1, nameof(RPC_exchangeTroopsForTechnologyCredit)); }
	}

	private void EventReceiver_OnExchangeTroopsForShopCreditsButtonPressed(SBMFR_Team _Team)
	{
		if (is_local_player && _Team == my_Team) { RpcId(1, nameof(RPC_exchangeTroopsForShopCredit)); }
	}

	private void EventReceiver_OnExchangeCreditsForTroopsButtonPressed(SBMFR_Team _Team)
	{
		if (is_local_player && _Team == my_Team) { RpcId(1, nameof(RPC_exchangeCreditsForTroops)); }
	}

	#endregion

	#region what the server carries out

	/// <summary>
	/// Only the peer that the player stands for may ask for it.
	/// </summary>
	private bool isFromMyPeer()
	{
		if (Multiplayer.GetRemoteSenderId() == GetMultiplayerAuthority()) { return true; }
		GlobalFunctions.printWarning("peer " + Multiplayer.GetRemoteSenderId() + " asked for the player of peer " + GetMultiplayerAuthority() + "... ignoring it", this);
		return false;
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	private async void RPC_identify(string _validation_key)
	{
		if (!isFromMyPeer()) { return; }
		try
		{
			using HttpClient client = new HttpClient();
			client.DefaultRequestHeaders.Add("Authorization", _validation_key);
			HttpResponseMessage response = await client.GetAsync(SBMFR_Website.validate_user_url);
			string username = await response.Content.ReadAsStringAsync();
			if (!response.IsSuccessStatusCode || username == "" || !IsInsideTree()) { return; }
			player_name.value = username;
			string avatar = await (await client.GetAsync(SBMFR_Website.get_avatar_index_url + Uri.EscapeDataString(username))).Content.ReadAsStringAsync();
			if (int.TryParse(avatar, out int index) && IsInsideTree()) { avatar_index.value = index; }
		}
		catch (HttpRequestException e)
		{
			GlobalFunctions.printWarning("couldn't validate the player with the game service: " + e.Message, this);
		}
	}

	/// <summary>
	/// A team that no other person holds, while the match has not started; holding another team
	/// frees it.
	/// </summary>
	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	private void RPC_joinTeam(int _team_ID)
	{
		if (!isFromMyPeer()) { return; }
		SBMFR_Team team = SBMFR_Team.GET_Team(_team_ID);
		if (team == null || SBMFR_MainGameVariables.instance.game_started.value || GET_HumanPlayer(team) != null) { return; }
		if (debugging) { GlobalFunctions.print("joining team " + _team_ID, this); }
		my_Team_ID.value = _team_ID;
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	private void RPC_goToLobby()
	{
		if (!isFromMyPeer()) { return; }
		SBMFR_DedicatedServer.instance.openLobby();
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	private void RPC_startGame()
	{
		if (!isFromMyPeer()) { return; }
		if (!SBMFR_DedicatedServer.instance.in_lobby.value || SBMFR_MainGameVariables.instance.game_started.value) { return; }
		SBMFR_MainGame.instance.startGame();
	}

	/// <summary>
	/// A request of the match: from the player's own peer, for the team it holds, while a game runs.
	/// </summary>
	private bool isForMyTeam(out SBMFR_Team _Team)
	{
		_Team = my_Team;
		return isFromMyPeer() && _Team != null && SBMFR_MainGameVariables.instance.game_started.value;
	}

	private static SBMFR_Tile tile(int _ID) => PrototypingAssets_Tile.GET_Tile(_ID) as SBMFR_Tile;

	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	private void RPC_placeCapital(int _Tile_ID)
	{
		if (isForMyTeam(out SBMFR_Team team) && tile(_Tile_ID) != null) { team.TRY_placeCapital(tile(_Tile_ID), false); }
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	private void RPC_deploy(int _Tile_ID, int _n_troops)
	{
		if (isForMyTeam(out SBMFR_Team team) && tile(_Tile_ID) != null) { team.TRY_deploy(tile(_Tile_ID), _n_troops); }
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	private void RPC_attack(int _from_ID, int _target_ID)
	{
		if (isForMyTeam(out SBMFR_Team team) && tile(_from_ID) != null && tile(_target_ID) != null) { team.TRY_attack(tile(_from_ID), tile(_target_ID), tile(_from_ID).n_troops.value - 1, SBMFR_Team.attack_method_true_random); }
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	private void RPC_capture(int _n_troops)
	{
		if (isForMyTeam(out SBMFR_Team team)) { team.TRY_capture(_n_troops, false); }
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	private void RPC_fortify(int _from_ID, int _to_ID, int _n_troops)
	{
		if (isForMyTeam(out SBMFR_Team team) && tile(_from_ID) != null && tile(_to_ID) != null) { team.TRY_fortify(tile(_from_ID), tile(_to_ID), _n_troops, false); }
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	private void RPC_useItem(int _Tile_ID, string _item_type)
	{
		if (isForMyTeam(out SBMFR_Team team) && tile(_Tile_ID) != null) { team.TRY_useItem(tile(_Tile_ID), _item_type); }
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	private void RPC_enterFortifyState()
	{
		if (isForMyTeam(out SBMFR_Team team)) { team.TRY_enterFortifyState(); }
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	private void RPC_endTurn()
	{
		if (isForMyTeam(out SBMFR_Team team) && team.is_my_turn.value) { team.endTurn(); }
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	private void RPC_purchaseItem(string _item_type)
	{
		if (isForMyTeam(out SBMFR_Team team)) { team.TRY_purchaseItem(_item_type); }
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	private void RPC_trade(string _trade_mode, int[] _card_IDs)
	{
		if (!isForMyTeam(out SBMFR_Team team)) { return; }
		if (_trade_mode == SBMFR_Team.trade_mode_fixed) { team.TRY_tradeFixed(_card_IDs); }
		else if (_trade_mode == SBMFR_Team.trade_mode_progressive) { team.TRY_tradeProgressive(_card_IDs); }
		else if (_trade_mode == SBMFR_Team.trade_mode_geometric) { team.TRY_tradeGeometric(_card_IDs); }
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	private void RPC_makeAlliance(int _other_ID)
	{
		if (isForMyTeam(out SBMFR_Team team)) { team.TRY_makeAlliance(_other_ID); }
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	private void RPC_breakAlliance(int _other_ID)
	{
		if (isForMyTeam(out SBMFR_Team team) && SBMFR_Team.GET_Team(_other_ID) != null) { team.TRY_breakAlliance(_other_ID); }
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	private void RPC_purchaseTechnology(string _tech)
	{
		if (isForMyTeam(out SBMFR_Team team)) { team.TRY_purchaseTechnology(_tech); }
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	private void RPC_exchangeTroopsForTechnologyCredit()
	{
		if (isForMyTeam(out SBMFR_Team team)) { team.TRY_exchangeTroopsForTechnologyCredit(); }
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	private void RPC_exchangeTroopsForShopCredit()
	{
		if (isForMyTeam(out SBMFR_Team team)) { team.TRY_exchangeTroopsForShopCredit(); }
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	private void RPC_exchangeCreditsForTroops()
	{
		if (isForMyTeam(out SBMFR_Team team)) { team.TRY_exchangeCreditsForTroops(); }
	}

	/// <summary>
	/// A chat message of the player's team, which the server passes on to every peer (_target_peer 0), or
	/// to the target's peer and the sender's.
	/// </summary>
	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	private void RPC_sendMessage(int _index, bool _emote, int _target_peer)
	{
		if (!isForMyTeam(out SBMFR_Team team) || _index < 0 || _index >= (_emote ? SBMFR_ChatSystem.instance.emote_messages.Count : SBMFR_ChatSystem.instance.text_messages.Count)) { return; }
		if (_target_peer == 0) { Rpc(nameof(RPC_showMessage), _index, _emote); return; }
		RpcId(_target_peer, nameof(RPC_showMessage), _index, _emote);
		if (_target_peer != GetMultiplayerAuthority()) { RpcId(GetMultiplayerAuthority(), nameof(RPC_showMessage), _index, _emote); }
	}

	/// <summary>
	/// Shown on the scoreboard of the sender's team, on the peers it goes to; only the server sends it (the
	/// player's authority is its peer, so the mode is AnyPeer and the sender is checked).
	/// </summary>
	[Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
	private void RPC_showMessage(int _index, bool _emote)
	{
		if (Multiplayer.GetRemoteSenderId() != 1) { return; }
		SBMFR_Team_MainGameUI main_game_ui = SBMFR_Team_MainGameUI.GET_MainGameUI(my_Team);
		if (main_game_ui == null) { return; }
		if (_emote) { main_game_ui.displayEmoteMessage(_index); }
		else { main_game_ui.displayTextMessage(_index); }
	}

	#endregion
}
