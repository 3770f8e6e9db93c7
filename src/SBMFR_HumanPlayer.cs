using Godot;
using System;
using System.Linq;
using System.Net.Http;

/// <summary>
/// A person in the match, one per connected peer: the server makes it when the peer joins, named by
/// the peer's id, and the peer has authority over it. A team that no person holds is played by its
/// SBMFR_AIPlayer. What the person asks for (a team, the lobby, the start) goes to the server by RPC,
/// and the server carries it out; the values it sets reach every peer through the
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

	[Export] private bool debugging;
	[Export] private ObservableInt PRIVATE_my_Team_ID;
	[Export] private ObservableString PRIVATE_player_name;
	[Export] private ObservableInt PRIVATE_avatar_index;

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
		SBMFR_Team_LobbyUI_JoinTeamButton.OnJoinTeamButtonPressed += EventReceiver_OnJoinTeamButtonPressed;
	}
	public override void _ExitTree()
	{
		all_instances.Remove(this);
		my_Team_ID.OnUpdate -= EventReceiver_OnVariableUpdate_my_Team_ID;
		SBMFR_Team_LobbyUI_JoinTeamButton.OnJoinTeamButtonPressed -= EventReceiver_OnJoinTeamButtonPressed;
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

	#endregion
}
