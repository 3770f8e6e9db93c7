/*
 * Lists game servers downloaded over HTTP as rows built from a UI scene. A repeating timer created
 * in _Ready, and the root state turning true, both call TRY_refresh, which clears old rows,
 * fetches one of two URLs chosen by show_community_servers and lays out one row per non-empty line
 * of the reply. A per-frame handler shows the seconds left until the next timer refresh, and
 * enabling the multiplayer bridge hides the browser.
 */
using Godot;
using System;
using System.Net.Http;

public partial class SBMFR_ServerBrowser : Node
{
	/// <summary>
	/// Refreshes return early while this is false, and setting it true starts one.
	/// </summary>
	[Export] private ObservableBool PRIVATE_root_state;
	 //sometimes this needs to be hidden by certain scripts that should create more space in the list of servers
	 [Export] private ObservableInt PRIVATE_shift;
	/// <summary>
	/// Rows from the latest refresh, all destroyed at the start of the next one.
	/// </summary>
	[Export] private Godot.Collections.Array instantiated_uis = new Godot.Collections.Array{};
	[Export] private PackedScene server_ui_prefab;
	[Export] private CanvasGroup root;
	[Export] private Vector2 server_ui_start_position = new Vector2(0, 0);
	/// <summary>
	/// Read once in _Ready for the timer period, so later changes only affect the countdown text.
	/// </summary>
	[Export] private float auto_refresh_interval = 2;
	[Export] private float next_auto_refresh_time = 0;
	[Export] private Label refresh_in_Label;

	[Export] private ObservableBool show_community_servers;
	/// <summary>
	/// Counts refreshes that got past the root-state check, so a finishing download can tell
	/// whether a newer refresh has started.
	/// </summary>
	private int n_refreshes = 0;
	public static SBMFR_ServerBrowser instance {get; private set;}
	public override void _EnterTree()
	{
		base._EnterTree();
		instance = this;
		// Each subscription here is removed in _ExitTree, so a freed browser is not called.
		PRIVATE_root_state.OnUpdate_true += EventReceiver_OnVariableUpdate_root_state_true;
		MultiplayerBridge_Godot.is_enabled.OnUpdate_true += EventReceiver_OnenableMultiplayerBridge_Godot;
		PrototypingAssets.Onframe += EventReceiver_OnFrame;
	}
	public override void _ExitTree()
	{
		base._ExitTree();
		PRIVATE_root_state.OnUpdate_true -= EventReceiver_OnVariableUpdate_root_state_true;
		MultiplayerBridge_Godot.is_enabled.OnUpdate_true -= EventReceiver_OnenableMultiplayerBridge_Godot;
		PrototypingAssets.Onframe -= EventReceiver_OnFrame;
	}
	public override void _Ready()
	{
		Timer repeatingTimer = new Timer();
		repeatingTimer.WaitTime = auto_refresh_interval;
		repeatingTimer.Autostart = true;
		repeatingTimer.OneShot = false;
		AddChild(repeatingTimer);
		repeatingTimer.Timeout += () => {TRY_refresh();};
	}

	void EventReceiver_OnFrame(PrototypingAssets.EventInfo_Onframe _EventInfo)
	{
	 	// Example: due at 12000 ms, now 10500 ms, gives 1.5 s, shown as 2.
	 	float timeLeft = next_auto_refresh_time - Time.GetTicksMsec();
		timeLeft /= 1000; //convert miliseconds to seconds
		refresh_in_Label.Text = "Refreshing In: " + Mathf.CeilToInt(timeLeft); //"Ceil to int" means "round up"
	}
	void EventReceiver_OnVariableUpdate_root_state_true(ObservableBool _root_state)
	{
		TRY_refresh();
	}
	void EventReceiver_OnenableMultiplayerBridge_Godot(ObservableBool _is_enabled)
	{
		disableUI();
	}

	public void enableUI(){PRIVATE_root_state.value = true;}
	public void disableUI(){PRIVATE_root_state.value = false;}

	public void EventReceiver_OncloseButtonPressed()
	{
		disableUI();
		SBMFR_MainMenu.instance.enable();
	}
	//referenced by server browsing button and timer
	public async void TRY_refresh()
	{
		// Set before the early return so the countdown keeps pace with the timer even while
		// hidden.
		next_auto_refresh_time = Time.GetTicksMsec() + (auto_refresh_interval * 1000); //miliseconds
		//do not continue with refreshing when the UI is disabled
		if(!PRIVATE_root_state.value)
		{return;}







		foreach(Node thisUI in instantiated_uis)
		{
			GlobalFunctions.destroyNode(thisUI);
		}
		instantiated_uis.Clear();
		int this_refresh = ++n_refreshes;
		using HttpClient client = new HttpClient();
		HttpResponseMessage response = null;
		if(show_community_servers.value)
		{
			response = await client.GetAsync(SBMFR_Website.all_servers_url);
		}
		else
		{
			response = await client.GetAsync(SBMFR_Website.official_servers_url);
		}
		string receivedData = await response.Content.ReadAsStringAsync();
		// A refresh started while this one waited has cleared the list and adds the rows itself.
		if(this_refresh != n_refreshes)
		{return;}
		int shiftDownCounter = 0;
		// Lines are read as "host:players,started,official", so "host:3,1,False" gives 3 players,
		// started, not official.
		foreach(string thisLine in receivedData.Split('\n'))
		{
			if(thisLine != "")
			{
				string ip_address = thisLine.Split(":")[0];
				string n_players = thisLine.Split(":")[1].Split(",")[0];
				string has_started_the_round = thisLine.Split(":")[1].Split(",")[1];
				string is_official_server = thisLine.Split(":")[1].Split(",")[2];

				SBMFR_ServerBrowser_ServerUI thisUI = GlobalFunctions.GetComponent<SBMFR_ServerBrowser_ServerUI>(server_ui_prefab.Instantiate()); 
				root.AddChild(thisUI);
				instantiated_uis.Add(thisUI);

				thisUI.ip_address.value = ip_address;
				thisUI.n_players.value = int.Parse(n_players);
				if(has_started_the_round == "true" || has_started_the_round == "True" || has_started_the_round == "1")
				{
					thisUI.game_started.value = true;
				}
				else
				{
					thisUI.game_started.value = false;
				}
				if(is_official_server == "true" || is_official_server == "True" || is_official_server == "1")
				{
					thisUI.is_official_server.value = true;;
				}
				else
				{
					thisUI.is_official_server.value = false;;
				}
				
				// Rows sit 60 px apart, pushed down by PRIVATE_shift rows; with shift 2, the row
				// at counter 1 lands 180 px below the start.
				thisUI.Position = server_ui_start_position + new Vector2(0f, 60 * (shiftDownCounter+PRIVATE_shift.value));
				shiftDownCounter++;
			}
		}
	}
}
