/*
 * Runs whole-match tests in which a second client process, fed text commands, joins a server
 * hosted by this process's Game and plays team 0's turn. Match builds that setup: it starts the
 * game service, walks the client through the server browser and lobby, turns off map extras,
 * starts the game and resets the tiles. Each test then sets server state directly through the
 * shared singletons, types clicks and presses into the client, and waits on server values (until)
 * or on the client's printed screens (sees, misses, shows). Disposing a Match stops the processes
 * in the reverse order of their creation.
 */
using Godot;
using System;
using System.Linq;
using Xunit;
using Other = LobbyTests.Other;

/// <summary>
/// A person's match (issue 6): a client, a second process fed typed commands, holds team 0 of a dedicated
/// server that runs in this process, and plays its turn through its requests to the server. Map as in
/// MatchTests: Ashford Brimley Carrow Dunmere Eastholm on the first row, Fenwick Glenmoor Harrowgate Ironvale
/// Jarrow below them.
/// </summary>
public class PlayerTests
{
	/// <summary>
	/// Expression-bodied, so the singleton is read again on every use instead of being captured
	/// once.
	/// </summary>
	static SBMFR_MainGameVariables vars => SBMFR_MainGameVariables.instance;
	static SBMFR_Team T(int _ID) => SBMFR_Team.GET_Team(_ID);
	/// <summary>
	/// First throws if no tile has that name, so a misspelt name fails the test at once.
	/// </summary>
	static SBMFR_Tile tile(string _name) => SBMFR_Tile.all_instances_as_SBMFR.First(x => x.tile_name.value == _name);

	/// <summary>
	/// The game service, the server (this process) and the client, which joins from the server browser,
	/// takes team 0 and starts the match: no blizzard, portal or flag, and no capitals unless asked for, so
	/// team 0 is in its first turn. Every tile is then neutral with 1 troop.
	/// </summary>
	internal sealed class Match : IDisposable
	{
		/// <summary>
		/// watcher and third stay null unless _watchers asks for them, which is why Dispose uses
		/// null-conditional calls on them.
		/// </summary>
		public readonly Other service, client, watcher, third;
		public readonly Game game;

		/// <summary>
		/// _watchers: more clients (watcher, then third), without a team, that join the lobby before the start.
		/// </summary>
		public Match(bool _capitals = false, int _watchers = 0)
		{
			// The service starts outside the try, so a failure here leaves nothing to clean up;
			// that is also why Dispose calls it without a null check.
			service = Other.service();
			// Every later step is inside the try, so a failed step disposes whatever has already
			// started and then rethrows.
			try
			{
				game = new Game(true);
				client = new Other();
				client.send("press ServerBrowser");
				// The longer 20-second wait gives the browser time to list the server.
				sees("[Join]", 20);
				client.send("press Join");
				sees("[GoToLobby]");
				client.send("press GoToLobby");
				sees("[JoinTeam0] Join Team\n");
				// pressed again each second until the server has the client's player on team 0
				System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
				double next = 0;
				// A JoinTeam0 press can be lost before the lobby is ready, so it is sent again at
				// most once a second. Success is judged by the server's state, not by the client's
				// screen, and a failure message ends with the client's last screen.
				Assert.True(game.until(() =>
				{
					if (clock.Elapsed.TotalSeconds >= next) { client.send("press JoinTeam0"); next = clock.Elapsed.TotalSeconds + 1; }
					return SBMFR_HumanPlayer.GET_HumanPlayer(T(0)) != null;
				}), "the client never held team 0\n" + last());
				// The first extra client becomes watcher and the second becomes third. They never
				// press a JoinTeam button, so they are in the lobby without a team.
				for (int i = 0; i < _watchers; i++)
				{
					Other other = new Other();
					if (i == 0) watcher = other; else third = other;
					other.send("press ServerBrowser");
					Assert.True(other.until(game, "[Join]", 20));
					other.send("press Join");
					Assert.True(other.until(game, "LobbyMenuPanel"));
				}
				// These are set before startGame so that the generated map has no blizzards,
				// portals or flags.
				SceneBuilder.values(vars, ("n_blizards", 0), ("n_stable_portals", 0), ("n_flags", 0));
				// With zero starting capitals for every team, the capital-placement round is
				// skipped and team 0 begins in its first ordinary turn.
				if (!_capitals) foreach (SBMFR_Team t in SBMFR_Team.all_instances) SceneBuilder.values(t, ("start_of_game_n_capitals", 0));
				client.send("press startGame");
				Assert.True(game.until(() => vars.game_started.value && T(0).is_my_turn.value));
				// This runs after the start and overwrites the generated ownership: every tile
				// becomes neutral (-1) with 1 troop and no warlord, so tests place exactly the
				// tiles they need with give. With capitals the generated map is kept, because the
				// capital round needs tiles that teams own.
				if (!_capitals) foreach (SBMFR_Tile x in SBMFR_Tile.all_instances_as_SBMFR) { x.my_Team_ID.value = -1; x.n_troops.value = 1; x.has_warlord.value = false; }
			}
			catch { Dispose(); throw; }
		}

		/// <summary>Gives the tiles to the team (-1: neutral) with that many troops each.</summary>
		public void give(int _team, int _troops, params string[] _names)
		{
			// This writes server values directly; the client shows them only after they reach it,
			// so tests follow a give with sees before they click.
			foreach (string name in _names) { tile(name).my_Team_ID.value = _team; tile(name).n_troops.value = _troops; }
		}

		/// <summary>Types the commands into the client.</summary>
		public void type(params string[] _commands) { foreach (string command in _commands) client.send(command); }

		/// <summary>A new screen of the client holds the text.</summary>
		public void sees(string _text, double _seconds = 10) => Assert.True(client.until(game, _text, _seconds), "the client's screen never showed\n" + _text + "\n" + last());

		/// <summary>A new whole screen of the client lacks the text.</summary>
		public void misses(string _text) => Assert.True(game.until(() => !screen().Contains(_text)), "the client's screen still shows\n" + _text + "\n" + last());

		/// <summary>
		/// Waits on a server-side condition with the game's default timeout, pumping the game while
		/// it waits.
		/// </summary>
		public bool until(Func<bool> _condition) => game.until(_condition);

		/// <summary>A new screen of the client matches the pattern.</summary>
		public bool shows(Other _client, string _pattern, double _seconds = 10)
		{
			// Only output that arrives after this point counts, so an older screen that matched
			// the pattern cannot satisfy the check.
			int from = _client.text.Length;
			double next = 0;
			System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
			return game.until(() =>
			{
				// The pattern is matched against printed text, so the client is asked to print its
				// screen every quarter second until the pattern appears or the time runs out.
				if (clock.Elapsed.TotalSeconds >= next) { _client.send("screen"); next = clock.Elapsed.TotalSeconds + 0.25; }
				return System.Text.RegularExpressions.Regex.IsMatch(_client.text.Substring(from), _pattern);
			}, _seconds);
		}

		/// <summary>
		/// Sends screen and then wait 0, and waits up to 5 seconds for the echo of wait 0, which
		/// marks the end of the screen dump. misses needs one whole screen this way: a half-printed
		/// screen must not count as lacking the text.
		/// </summary>
		string screen()
		{
			int from = client.text.Length;
			client.send("screen");
			client.send("wait 0");
			game.until(() => client.text.Substring(from).Contains("> wait 0\n"), 5);
			return client.text.Substring(from);
		}

		/// <summary>
		/// Cuts the text from the last screen echo onward for failure messages; if there is no
		/// echo, LastIndexOf gives -1 and Math.Max turns it into the whole text.
		/// </summary>
		string last() { string text = client.text; return text.Substring(Math.Max(0, text.LastIndexOf("> screen"))); }

		public void Dispose()
		{
			third?.Dispose();
			watcher?.Dispose();
			client?.Dispose();
			game?.Dispose();
			service.Dispose();
		}
	}

	[Fact]
	public void the_preset_bonuses_show_their_borders_black_then_in_the_colour_of_the_team_that_holds_and_sees_the_whole_bonus()
	{
		using Match m = new Match();
		m.sees("  bonus West | border black\n  bonus East | border black\n");
		// With Ashford, Brimley, Carrow, Fenwick and Glenmoor held by team 0, West turns red while
		// East stays black.
		m.give(0, 1, "Ashford", "Brimley", "Carrow", "Fenwick", "Glenmoor");
		m.sees("  bonus West | border red\n  bonus East | border black\n");
	}

	[Fact]
	public void a_person_deploys_the_amount_they_type_on_the_tile_they_click_and_cancel_clears_the_selection()
	{
		using Match m = new Match();
		m.give(0, 3, "Ashford", "Brimley");
		T(0).deployable_troops.value = 5;
		Assert.Equal(SBMFR_Team.turn_state_deploy, T(0).current_turn_state.value);
		m.sees("Brimley: team 0, 3 troops");
		m.sees("current_turn_state_Text: Deploy");

		m.type("click Ashford");
		// The amount starts at the whole pool of 5.
		m.sees("DeployAmount <5>");
		m.type("type DeployAmount 3", "press confirm");
		// 3 of the 5 are deployed: Ashford goes from 3 to 6 and 2 remain.
		Assert.True(m.until(() => tile("Ashford").n_troops.value == 6));
		Assert.Equal(2, T(0).deployable_troops.value);
		m.misses("HumanPlayer_DeployUIPanel");

		// a tile of another team is no target; Cancel clears the selection
		m.give(1, 3, "Fenwick");
		m.type("click Fenwick");
		m.type("click Brimley");
		// The click on Fenwick selected nothing, so Brimley is selected, with the amount
		// defaulting to the 2 that remain.
		m.sees("DeployAmount <2>");
		m.type("press cancel");
		m.misses("HumanPlayer_DeployUIPanel");
		// Cancel deploys nothing: Brimley and Fenwick keep 3 each and the pool keeps 2.
		Assert.Equal((3, 3, 2), (tile("Brimley").n_troops.value, tile("Fenwick").n_troops.value, T(0).deployable_troops.value));
	}

	[Fact]
	public void a_person_attacks_from_a_clicked_tile_to_a_clicked_neighbour_and_captures_it_with_the_troops_they_choose()
	{
		using Match m = new Match();
		m.give(0, 30, "Ashford");
		T(0).deployable_troops.value = 0;
		// Setting the state directly skips the deploy step of the turn.
		T(0).current_turn_state.value = SBMFR_Team.turn_state_attack;
		m.sees("Ashford: team 0, 30 troops");
		m.sees("current_turn_state_Text: Attack");

		// Carrow is no neighbour of Ashford: no battle
		m.type("click Ashford", "click Carrow", "click Ashford", "click Brimley");
		Assert.True(m.until(() => T(0).current_turn_state.value == SBMFR_Team.turn_state_capture));
		// Brimley's single neutral troop is gone and the non-neighbour Carrow still has its 1.
		Assert.Equal((0, 1), (tile("Brimley").n_troops.value, tile("Carrow").n_troops.value));
		// Battle losses vary, so the expected default (every attacker but one) is read from the
		// server after the battle.
		m.sees("CaptureAmount <" + (tile("Ashford").n_troops.value - 1) + ">");
		int ashford = tile("Ashford").n_troops.value;
		m.type("type CaptureAmount 10", "press Confirm");
		Assert.True(m.until(() => tile("Brimley").n_troops.value == 10));
		// After 10 move, Brimley is team 0's with 10 troops, Ashford has 10 fewer, and the turn is
		// back in attack.
		Assert.Equal((0, ashford - 10, SBMFR_Team.turn_state_attack), (tile("Brimley").my_Team_ID.value, tile("Ashford").n_troops.value, T(0).current_turn_state.value));
		m.misses("HumanPlayer_CaptureUIPanel");
	}

	[Fact]
	public void a_person_goes_to_fortify_moves_troops_between_two_clicked_tiles_and_ends_the_turn()
	{
		using Match m = new Match();
		m.give(0, 5, "Ashford");
		m.give(0, 1, "Brimley", "Carrow");
		// Allows more than one fortify so that the End Turn button is still offered after the
		// move.
		SceneBuilder.values(T(0), ("max_n_fortifies_per_turn", 2));
		T(0).deployable_troops.value = 0;
		T(0).current_turn_state.value = SBMFR_Team.turn_state_attack;
		m.sees("Carrow: team 0, 1 troops");
		m.sees("[GoToFortifyState] Go To Fortify State");

		m.type("press GoToFortifyState");
		Assert.True(m.until(() => T(0).current_turn_state.value == SBMFR_Team.turn_state_fortify));
		m.sees("[endTurn] End Turn");
		m.type("click Ashford", "click Carrow");
		// The default amount is all of Ashford's troops but one: 5 - 1 = 4.
		m.sees("FortifyAmount <4>");
		m.type("type FortifyAmount 2", "press Confirm");
		// 2 are moved: Carrow goes from 1 to 3 and Ashford from 5 to 3.
		Assert.True(m.until(() => tile("Carrow").n_troops.value == 3));
		Assert.Equal(3, tile("Ashford").n_troops.value);
		m.misses("HumanPlayer_FortifyUIPanel");

		m.sees("[endTurn] End Turn");
		m.type("press endTurn");
		Assert.True(m.until(() => T(1).is_my_turn.value));
		Assert.False(T(0).is_my_turn.value);
	}

	[Fact]
	public void a_person_places_their_capital_by_clicking_one_of_their_tiles_in_the_capitals_round()
	{
		using Match m = new Match(_capitals: true);
		Assert.Equal(SBMFR_Team.turn_state_capital_placement, T(0).current_turn_state.value);
		// With capitals on, the generated ownership is kept, so each team already holds tiles.
		SBMFR_Tile mine = T(0).my_Tiles[0];
		SBMFR_Tile other = T(1).my_Tiles[0];
		int troops = mine.n_troops.value;
		m.sees(mine.tile_name.value + ": team 0, " + troops + " troops");
		m.sees("current_turn_state_Text: Place Capital");

		// The other team's tile is clicked first and must not receive a capital.
		m.type("click " + other.tile_name.value, "click " + mine.tile_name.value);
		Assert.True(m.until(() => mine.has_capital.value));
		// Placing the capital adds one troop to the tile.
		Assert.Equal(troops + 1, mine.n_troops.value);
		Assert.False(other.has_capital.value);
		Assert.True(m.until(() => T(1).is_my_turn.value));
		// Once the round has moved on to team 1, the client's screen shows the capital and the
		// extra troop.
		m.sees(mine.tile_name.value + ": team 0, " + (troops + 1) + " troops, mesh 2 triangles, capital");
	}

	[Fact]
	public void a_person_selects_three_territory_cards_and_trades_them_fixed_progressive_or_geometric()
	{
		using Match m = new Match();
		m.give(0, 3, "Ashford");
		T(0).deployable_troops.value = 0;
		T(0).n_progressive_trades.value = 1;
		T(0).n_geometric_trades.value = 2;
		// three infantry for 4, then the second progressive trade for 6, the third geometric one for 4 * 1.5^2
		foreach (var (cards, trade, reward) in new[] { (new[] { 1, 4, 7 }, "tradeFixed", 4), (new[] { 2, 5, 8 }, "tradeProgressive", 6), (new[] { 0, 3, 6 }, "tradeGeometric", 9) })
		{
			// Sets the hand directly, so the trade counters, not earlier play, decide the reward.
			T(0).territory_card_IDs.SET_items(cards);
			int before = T(0).deployable_troops.value;
			m.sees("Cards: 3");
			m.sees("[" + trade + "] Trade (");
			// the slots of the hand, from the left
			m.type("click 130 545", "click 200 545", "click 270 545", "press " + trade);
			Assert.True(m.until(() => T(0).territory_card_IDs.Count == 0), trade);
			Assert.Equal(before + reward, T(0).deployable_troops.value);
		}
		// Each trade of a kind raises its own counter: progressive goes from 1 to 2 and geometric
		// from 2 to 3.
		Assert.Equal((2, 3), (T(0).n_progressive_trades.value, T(0).n_geometric_trades.value));
	}

	[Fact]
	public void a_person_buys_an_item_equips_it_and_uses_it_on_a_clicked_tile()
	{
		using Match m = new Match();
		m.give(0, 3, "Ashford");
		// 6 credits are exactly enough for the two mercenaries bought below, which leave 0.
		T(0).shop_credits.value = 6;
		m.sees("Ashford: team 0, 3 troops");
		m.type("press shop", "press PurchaseMercenary", "press PurchaseMercenary");
		Assert.True(m.until(() => T(0).purchased_items.CountOf("Mercenary") == 2));
		Assert.Equal(0, T(0).shop_credits.value);

		// a mercenary goes to a neutral tile only
		m.type("press EquipMercenary");
		m.sees("EquippedItem: Mercenary");
		m.sees("current_quantity_Text: 2");
		// Ashford is team 0's own tile, so the click on it does not use the item; neutral Brimley
		// goes from 1 to 4 troops.
		m.type("click Ashford", "click Brimley", "press confirm");
		Assert.True(m.until(() => tile("Brimley").n_troops.value == 4));
		// One mercenary is used, one remains, and Ashford keeps its 3.
		Assert.Equal((1, 3), (T(0).purchased_items.CountOf("Mercenary"), tile("Ashford").n_troops.value));
		m.sees("current_quantity_Text: 1");
		m.type("press cancel");
		m.misses("HumanPlayer_EquippedItemUIPanel");
	}

	[Fact]
	public void a_person_exchanges_every_troop_for_technology_credits_moves_on_to_attack_and_buys_a_technology()
	{
		using Match m = new Match();
		m.give(0, 3, "Ashford");
		T(0).deployable_troops.value = 10;
		m.type("press ResearchTree");
		m.sees("[ExchangeTroopsForTechnologyCredits]");
		// Each press exchanges one troop, so ten presses turn the 10 deployable troops into 10
		// credits.
		m.type(Enumerable.Repeat("press ExchangeTroopsForTechnologyCredits", 10).ToArray());
		Assert.True(m.until(() => T(0).technology_credits.value == 10));
		// The empty troop pool moves the turn on from deploy to attack.
		Assert.Equal((0, SBMFR_Team.turn_state_attack), (T(0).deployable_troops.value, T(0).current_turn_state.value));
		m.sees("TechnologyCredits: 10");
		m.type("press PurchaseSpySatellite");
		Assert.True(m.until(() => T(0).purchased_technologies.Contains("Spy Satellite")));
		// The Spy Satellite uses all 10 credits.
		Assert.Equal(0, T(0).technology_credits.value);
	}

	[Fact]
	public void a_person_in_deploy_exchanges_troops_for_shop_credits_moves_on_to_attack_and_trades_a_credit_back_for_a_troop()
	{
		using Match m = new Match();
		m.give(0, 3, "Ashford");
		T(0).deployable_troops.value = 2;
		T(0).shop_credits.value = 0;
		m.type("press shop", "press ExchangeTroopsForShopCredits", "press ExchangeTroopsForShopCredits");
		m.sees("ShopCredits: 2");
		// Two exchanges spend the 2 troops for 2 credits, and the empty pool moves the turn to
		// attack.
		Assert.Equal((0, SBMFR_Team.turn_state_attack), (T(0).deployable_troops.value, T(0).current_turn_state.value));
		// with no troops left the first exchange changes nothing
		m.type("press ExchangeTroopsForShopCredits", "press ExchangeCreditsForTroops");
		m.sees("ShopCredits: 1");
		// Trading one credit back gives one troop: 1 troop and 1 credit remain.
		Assert.Equal((1, 1), (T(0).deployable_troops.value, T(0).shop_credits.value));
	}

	[Fact]
	public void a_person_makes_and_breaks_an_alliance_with_another_team()
	{
		using Match m = new Match();
		// The test relies on in-game allying being enabled by default.
		Assert.True(vars.enable_in_game_allying.value);
		m.type("press Diplomacy1");
		// The panel for team 1 opens with Break disabled while there is no alliance.
		m.sees("[breakAlliance] (disabled)");
		m.type("press makeAlliance");
		Assert.True(m.until(() => T(0).allies.Contains(T(1))));
		m.sees("[makeAlliance] (disabled)\n  [breakAlliance]\n");
		m.type("press breakAlliance");
		Assert.True(m.until(() => T(0).allies.Count == 0));
		m.sees("[makeAlliance]\n  [breakAlliance] (disabled)");
	}

	[Fact]
	public void a_text_and_an_emote_message_show_on_the_senders_scoreboard_for_everyone()
	{
		using Match m = new Match(_watchers: 1);
		m.type("press Chat");
		m.sees("[Message2] Good luck!");
		// each shows for two seconds on team 0's row (red): a message for the other client, then one for the sender
		foreach (Other client in new[] { m.watcher, m.client })
		{
			m.type("press Message2");
			// The pattern allows up to three other lines of the row between the team's colour and
			// its message.
			Assert.True(m.shows(client, "Colour: red\n(  .*\n){0,3}  Message: Good luck!\n"), "no text message");
			m.type("press Emote5");
			Assert.True(m.shows(client, "Colour: red\n(  .*\n){0,3}  Emote: emote_4\n"), "no emote");
		}
		// The label on the server's own scoreboard row for team 0 holds the text as well.
		Assert.Equal("Good luck!", SceneBuilder.get<Label>(SBMFR_Team_MainGameUI.GET_MainGameUI(T(0)), "text_message_Text").Text);
	}

	[Fact]
	public void a_message_to_a_player_shows_for_that_player_and_the_sender_and_one_to_everyone_for_all()
	{
		using Match m = new Match(_watchers: 2);
		m.type("press Chat");
		m.sees("[Message2] Good luck!");
		// the targets as the sender lists its players: Everyone, the sender, the watcher, the third
		m.type("select ChatTarget 2", "press Message2");
		Assert.True(m.shows(m.watcher, "Colour: red\n(  .*\n){0,3}  Message: Good luck!\n"), "not for the target");
		Assert.True(m.shows(m.client, "Colour: red\n(  .*\n){0,3}  Message: Good luck!\n"), "not for the sender");
		// Here a false result is the one wanted: for 1.5 seconds the third client's new screens
		// lack the message.
		Assert.False(m.shows(m.third, "Message: Good luck!\n", 1.5), "for the third");

		// Target 0 is Everyone, so all three clients must show the next message.
		m.type("select ChatTarget 0", "press Message3");
		foreach (Other client in new[] { m.third, m.watcher, m.client })
			Assert.True(m.shows(client, "Colour: red\n(  .*\n){0,3}  Message: Well played!\n"), "not for everyone");
	}

	[Fact]
	public void a_change_of_language_redraws_the_turn_state_panel_of_a_player_without_a_team()
	{
		using Game game = new Game();
		Node player = GD.Load<PackedScene>("res://Prefabs/player.tscn").Instantiate();
		player.Name = "1";
		game.main.AddChild(player);
		Label state = player.GetNode<Label>("SBMFR_HumanPlayer_CurrentTurnStateUI/HumanPlayer_CurrentTurnStateUIPanel/current_turn_state_Text");
		try
		{
			// Changing the language redraws the panel, and a player without a team gets an empty
			// state text.
			PrototypingAssets.current_language_index.value = 1;
			Assert.Equal("", state.Text);
		}
		finally { PrototypingAssets.current_language_index.value = 0; }
	}
}
