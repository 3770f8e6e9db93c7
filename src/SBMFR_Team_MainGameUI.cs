/*
 * Shows one team's stats panel in the main game UI: tile, troop and card counts, team colour,
 * avatar, assassin-target marker, and short-lived chat text and emote messages. Each instance adds
 * itself to a shared static list while in the tree so other code can find it by team, and it
 * subscribes to the team ID, game-start and clock observables, unsubscribing on exit. A repeating
 * timer refreshes the stats, clock updates hide expired messages, and team ID changes move the
 * elements into that team's row.
 */
using Godot;
using Godot.Collections;
using System.Linq;

using System.Collections.Generic;

public partial class SBMFR_Team_MainGameUI : Node
{
	#region ---- GLOBAL ----
	public static List<SBMFR_Team_MainGameUI> all_instances = new List<SBMFR_Team_MainGameUI>();
	/// <summary>
	/// Linear search that returns the first panel in the tree whose team matches, or null if none
	/// does.
	/// </summary>
	public static SBMFR_Team_MainGameUI GET_MainGameUI(SBMFR_Team _Team)
	{
		foreach (SBMFR_Team_MainGameUI MainGameUI in all_instances)
		{
			if (MainGameUI.my_Team == _Team) { return MainGameUI; }
		}
		return null;
	}
	#endregion


	#region ---- 1) VARIABLES : Private ----
	[Export] bool debugging = false;
	[Export] ObservableBool PRIVATE_root_state;
	[Export] SBMFR_Team my_Team;
	#endregion

	#region ---- 3) VARIABLES : UI Components ----
	[Export] Label n_Tiles_Text;
	[Export] Label n_troops_Text;
	[Export] Label n_cards_Text;
	[Export] ColorRect background_ColorRect;
	[Export] Array<CanvasItem> elements = new Array<CanvasItem>();
	[Export] CanvasItem assassin_target_indicator;

	/// <summary>
	/// Each hide time is a deadline on the game clock, compared against every clock update.
	/// </summary>
	[Export] Label text_message_Text; float text_message_Text_hide_time = 0f;
	[Export] TextureRect emote_message_TextureRect; float emote_message_TextureRect_hide_time = 0f;
	public void displayTextMessage(int _index)
	{
		// The index goes straight into the chat system's list, so an out-of-range index throws.
		string message = SBMFR_ChatSystem.instance.text_messages[_index];
		text_message_Text.Text = message;
		text_message_Text.Visible = true;
		text_message_Text_hide_time = (float)SBMFR_MainGameVariables.instance.current_time + 2f; // +2f keeps the message on the screen for 2 seconds
	}
	public void displayEmoteMessage(int _index)
	{
		if (debugging) { GlobalFunctions.print("displaying emote message at _index = " +  _index, this); }
		Texture2D emote_texture = SBMFR_ChatSystem.instance.emote_messages[_index];
		emote_message_TextureRect.Texture = emote_texture;
		emote_message_TextureRect.Visible = true;
		emote_message_TextureRect_hide_time = (float)SBMFR_MainGameVariables.instance.current_time + 2f; // +2f keeps the message on the screen for 2 seconds
	}


	[Export] Array<Texture2D> avatar_Texture2Ds = new Array<Texture2D>();
	[Export] TextureRect avatar_TextureRect;

	#endregion

	#region ---- GODOT ----
	public override void _EnterTree()
	{
		all_instances.Add(this);
		my_Team.team_ID.OnUpdate += EventReceiver_OnVariableUpdate_team_ID;
		// OnVariableUpdate Events
		SBMFR_MainGameVariables.instance.game_started.OnUpdate += EventReceiver_OnVariableUpdate_game_started;
		SBMFR_MainGameVariables.instance.current_time.OnUpdate += EventReceiver_OnVariableUpdate_current_time;
	}
	public override void _ExitTree()
	{
		all_instances.Remove(this);
		my_Team.team_ID.OnUpdate -= EventReceiver_OnVariableUpdate_team_ID;
		SBMFR_MainGameVariables.instance.game_started.OnUpdate -= EventReceiver_OnVariableUpdate_game_started;
		SBMFR_MainGameVariables.instance.current_time.OnUpdate -= EventReceiver_OnVariableUpdate_current_time;
	}
	void EventReceiver_OnVariableUpdate_current_time(ObservableFloat _current_time)
	{
		// Messages hide on the first clock update past their deadline, so how long they stay up
		// depends on how often the clock updates.
		if ((float)_current_time > emote_message_TextureRect_hide_time) { emote_message_TextureRect.Visible = false; }
		if ((float)_current_time > text_message_Text_hide_time) { text_message_Text.Visible = false; }
	}

	public override void _Ready()
	{
		// Built in code rather than the scene; it autostarts and repeats every 0.1 seconds for as
		// long as this node lives.
		Timer updateElements_timer = new Timer(); updateElements_timer.WaitTime = 0.1f; updateElements_timer.Autostart = true; updateElements_timer.OneShot = false;
		AddChild(updateElements_timer);
		updateElements_timer.Timeout += () => { updateElements(); }; // (!) do NOT Debug updateElements_timer IT IS ON A TIMER!!!
	}
	void EventReceiver_OnVariableUpdate_game_started(ObservableBool _game_started) { PRIVATE_root_state.value = _game_started; }
	void EventReceiver_OnVariableUpdate_team_ID(ObservableInt _team_ID) { updateElementPositions(); }
	#endregion
	#region ---- FUNCTIONS : Called from a Timer ----
	private void updateElementPositions()
	{
		// Each element keeps its X, and Y becomes 35 + team_ID * 60, so team 2 sits at 155; every
		// element must be a Node2D for the cast to work.
		foreach (CanvasItem _item in elements)
		{
			((Node2D)_item).Position = new Vector2(((Node2D)_item).Position.X, 35 + ((int)my_Team.team_ID * 60));
		}
	}
	private void updateElements()
	{
		n_Tiles_Text.Text = my_Team.my_Tiles.Count.ToString();
		// Sums troops over all owned tiles, giving 0 when the team owns none.
		n_troops_Text.Text = my_Team.my_Tiles.Sum(x => (int)x.n_troops).ToString();
		n_cards_Text.Text = my_Team.territory_card_IDs.Count.ToString();
		// With no local team, the marker keeps whatever visibility it last had.
		if (SBMFR_Team.local_Team is not null) { assassin_target_indicator.Visible = SBMFR_Team.local_Team.assassin_target == my_Team; }
		background_ColorRect.Color = my_Team.my_Material.AlbedoColor;

		SBMFR_HumanPlayer _HumanPlayer = SBMFR_HumanPlayer.GET_HumanPlayer(my_Team);
		// Only human-controlled teams set an avatar; avatar_index must be a valid index into
		// avatar_Texture2Ds.
		if (_HumanPlayer is not null)
		{
			avatar_TextureRect.Texture = avatar_Texture2Ds[(int)_HumanPlayer.avatar_index];
		}
	}
	#endregion
}
