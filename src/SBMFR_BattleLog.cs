using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;

/// <summary>
/// The log of a match, in three lists that SBMFR_BattleLogUI shows: server_log holds one
/// machine-readable line per event ("AttackEvent:..."), the lines a replay reads and that
/// uploadLog sends; human_log says the same in words; debug_log holds both kinds with the turn
/// number. The rules call the EventReceiver_ methods directly, on the side that runs the rules.
/// </summary>
public partial class SBMFR_BattleLog : Node
{
	public static SBMFR_BattleLog instance {get; private set;}

	[Export] private bool debugging;
	[Export] private ObservableStringList PRIVATE_server_log;
	[Export] private ObservableStringList PRIVATE_human_log;
	[Export] private ObservableStringList PRIVATE_debug_log;

	public ObservableStringList server_log { get => PRIVATE_server_log; }
	public ObservableStringList human_log { get => PRIVATE_human_log; }
	public ObservableStringList debug_log { get => PRIVATE_debug_log; }

	/// <summary>
	/// The username of each team's player by team ID ("AI" for a computer player), as they were
	/// when the match started.
	/// </summary>
	public List<string> cached_usernames { get; private set; } = new List<string>();

	public override void _EnterTree()
	{
		instance = this;
	}
	public override void _Ready()
	{
		// A new game ID is a new match, so its log starts empty.
		SBMFR_MainGameVariables.instance.game_ID.OnUpdate += EventReceiver_OnVariableUpdate_game_ID;
	}
	public override void _ExitTree()
	{
		if (SBMFR_MainGameVariables.instance != null)
		{
			SBMFR_MainGameVariables.instance.game_ID.OnUpdate -= EventReceiver_OnVariableUpdate_game_ID;
		}
	}
	private void EventReceiver_OnVariableUpdate_game_ID(ObservableString _game_ID)
	{
		server_log.Clear();
		human_log.Clear();
		debug_log.Clear();
	}

	public void addToServerLog(string _line)
	{
		if (debugging) { GlobalFunctions.print("server log: " + _line, this); }
		server_log.Add(_line);
		addToDebugLog(_line);
	}
	private void addToHumanLog(string _line)
	{
		human_log.Add(_line);
		addToDebugLog(_line);
	}
	private void addToDebugLog(string _line)
	{
		debug_log.Add("[turn " + SBMFR_MainGameVariables.instance.turn_number.value + "] " + _line);
	}

	/// <summary>
	/// Notes who plays each team while everyone is still connected, and writes it into the log.
	/// </summary>
	public void cacheUsernames()
	{
		cached_usernames = SBMFR_Team.all_instances.OrderBy(x => x.team_ID.value).Select(x =>
		{
			SBMFR_HumanPlayer player = SBMFR_HumanPlayer.GET_HumanPlayer(x);
			return player == null ? "AI" : player.username.value;
		}).ToList();
		addToServerLog("Usernames:" + string.Join(",", cached_usernames));
	}

	/// <summary>
	/// Sends the server log to the game's web service: a text body whose first line is
	/// "GameID:&lt;game_ID&gt;", then the log, one line each. A failure is printed, never thrown.
	/// </summary>
	public async void uploadLog()
	{
		string _body = "GameID:" + SBMFR_MainGameVariables.instance.game_ID.value + "\n" + string.Join("\n", server_log);
		try
		{
			using var client = new HttpClient();
			using var content = new StringContent(_body, Encoding.UTF8, "text/plain");
			HttpResponseMessage response = await client.PostAsync(SBMFR_Website.battle_log_upload_url, content);
			if (!response.IsSuccessStatusCode)
			{
				GlobalFunctions.printError("uploading the battle log failed (" + (int)response.StatusCode + "): " + await response.Content.ReadAsStringAsync(), this);
				return;
			}
			if (debugging) { GlobalFunctions.print("uploaded the battle log", this); }
		}
		catch (Exception e)
		{
			GlobalFunctions.printError("network error uploading the battle log: " + e.Message, this);
		}
	}

	// the events of the rules
	public void EventReceiver_Onattack(SBMFR_Team.EventInfo_Onattack _EventInfo)
	{
		addToServerLog(_EventInfo.exportToString());
		addToHumanLog(_EventInfo.human_log_string);
	}
	public void EventReceiver_Oncapture(SBMFR_Team.EventInfo_Oncapture _EventInfo)
	{
		addToServerLog(_EventInfo.exportToString());
		addToHumanLog(_EventInfo.human_log_string);
	}
	public void EventReceiver_Ondeploy(SBMFR_Team.EventInfo_Ondeploy _EventInfo)
	{
		addToServerLog(_EventInfo.exportToString());
		addToHumanLog(_EventInfo.human_log_string);
	}
	public void EventReceiver_Onfortify(SBMFR_Team.EventInfo_Onfortify _EventInfo)
	{
		addToServerLog(_EventInfo.exportToString());
		addToHumanLog(_EventInfo.human_log_string);
	}
	public void EventReceiver_OnplaceCapital(SBMFR_Team.EventInfo_OnplaceCapital _EventInfo)
	{
		addToServerLog(_EventInfo.exportToString());
		addToHumanLog(_EventInfo.human_log_string);
	}
	public void EventReceiver_OntradeInCards(SBMFR_Team.EventInfo_OntradeInCards _EventInfo)
	{
		addToServerLog(_EventInfo.exportToString());
		addToHumanLog(_EventInfo.human_log_string);
	}
	public void EventReceiver_OnuseItem(SBMFR_Team.EventInfo_OnuseItem _EventInfo)
	{
		addToServerLog(_EventInfo.exportToString());
		addToHumanLog(_EventInfo.human_log_string);
	}
	public void EventReceiver_OnstartTurn(SBMFR_Team _Team)
	{
		addToServerLog("StartTurnEvent:" + _Team.team_ID.value);
		addToHumanLog($"Team {_Team.team_ID.value} started its turn");
	}
	public void EventReceiver_OnendTurn(SBMFR_Team _Team)
	{
		addToServerLog("EndTurnEvent:" + _Team.team_ID.value);
		addToHumanLog($"Team {_Team.team_ID.value} ended its turn");
	}
	public void EventReceiver_OnexchangeTroopsForShopCredit(SBMFR_Team _Team)
	{
		addToServerLog("ExchangeTroopsForShopCreditEvent:" + _Team.team_ID.value);
		addToHumanLog($"Team {_Team.team_ID.value} exchanged troops for a shop credit");
	}
	public void EventReceiver_OnExchangeTroopsForTechnologyCredit(SBMFR_Team _Team)
	{
		addToServerLog("ExchangeTroopsForTechnologyCreditEvent:" + _Team.team_ID.value);
		addToHumanLog($"Team {_Team.team_ID.value} exchanged troops for a research credit");
	}
	public void EventReceiver_OnpurchaseItem(SBMFR_Team _Team, string _item_type)
	{
		addToServerLog($"PurchaseItemEvent:{_Team.team_ID.value},{_item_type}");
		addToHumanLog($"Team {_Team.team_ID.value} bought {_item_type}");
	}
	public void EventReceiver_OnpurchaseTechnology(SBMFR_Team _Team, string _tech)
	{
		addToServerLog($"PurchaseTechnologyEvent:{_Team.team_ID.value},{_tech}");
		addToHumanLog($"Team {_Team.team_ID.value} researched {_tech}");
	}
	/// <summary>
	/// One troop was taken from each listed tile (a tile may be listed more than once).
	/// </summary>
	public void EventReceiver_OnPropaganda(List<SBMFR_Tile> _Tiles)
	{
		addToServerLog("PropagandaEvent:" + string.Join(",", _Tiles.Select(x => x.ID.value)));
		addToHumanLog("Propaganda took a troop from " + string.Join(", ", _Tiles.Select(x => "'" + x.tile_name.value + "'")));
	}
}
