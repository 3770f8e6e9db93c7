/*
 * Exercises the match rules by calling team methods directly on a hosted scene, then checking tile
 * owners and troops, team turn states and entries in the server log. `host` starts a server and
 * spawns AI teams. `match` switches off blizzards, portals, flags and capitals, starts the game
 * and wipes the board. `give` and `begin` then set up a position and open a turn. Refused actions
 * are shown by checking that state and log are unchanged.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

/// <summary>
/// The match's rules (issue 3), driven through the game's own methods. Map: Ashford(0) Brimley(1) Carrow(2)
/// Dunmere(3) Eastholm(4) on the first row, Fenwick(5) Glenmoor(6) Harrowgate(7) Ironvale(8) Jarrow(9) below
/// them; West = Ashford, Brimley, Carrow, Fenwick, Glenmoor (2), East = the rest (3). Card type = ID % 3.
/// </summary>
public class MatchTests
{
	/// <summary>
	/// A hosting scene whose n_Teams is set spawns the teams, all played by the AI.
	/// </summary>
	public static Game host(int _n_Teams = 3)
	{
		Game game = new Game();
		// the next port when another process's match holds one
		for (int port = 12346; port < 12356 && !PrototypingAssets.run_server_code.value; port++) MultiplayerBridge_Godot.startServer(port, 4);
		SBMFR_MainGameVariables.instance.n_Teams.value = _n_Teams;
		// One frame lets the scene spawn the teams for the new `n_Teams` before the caller uses
		// them.
		game.frames(1);
		return game;
	}

	static SBMFR_MainGameVariables vars => SBMFR_MainGameVariables.instance;
	static SBMFR_Team T(int _ID) => SBMFR_Team.GET_Team(_ID);
	static SBMFR_Tile tile(string _name) => SBMFR_Tile.all_instances_as_SBMFR.First(x => x.tile_name.value == _name);
	/// <summary>
	/// A fresh copy of the server log on every read, so it can be queried after further actions.
	/// </summary>
	static List<string> log => SBMFR_BattleLog.instance.server_log.ToList();
	/// <summary>
	/// Counts logged attacks: a refused `TRY_attack` logs nothing, so this shows whether an attack
	/// actually happened.
	/// </summary>
	static int n_attacks => log.Count(x => x.StartsWith("AttackEvent:"));
	/// <summary>
	/// The attack method passed to every `TRY_attack` in these tests.
	/// </summary>
	const string TR = "TR";

	/// <summary>
	/// A started match with no blizzard, portal, flag or capital, so team 0 is in turn 1; _before sets more
	/// values before the start. The board is then cleared: every tile neutral with 1 troop, no warlord.
	/// </summary>
	static Game match(int _n_Teams = 3, Action _before = null)
	{
		Game game = host(_n_Teams);
		SceneBuilder.values(vars, ("n_blizards", 0), ("n_stable_portals", 0), ("n_flags", 0));
		// No team places a capital, so there is no capital placement round and team 0 starts
		// directly in turn 1.
		foreach (SBMFR_Team t in SBMFR_Team.all_instances) SceneBuilder.values(t, ("start_of_game_n_capitals", 0));
		// Runs after the defaults above, so a test can override them (for example by turning flags
		// back on).
		_before?.Invoke();
		SBMFR_MainGame.instance.startGame();
		// The wipe runs after the start, so the start's own distribution does not affect a test's
		// position; `give` then builds it.
		foreach (SBMFR_Tile x in SBMFR_Tile.all_instances_as_SBMFR) { x.my_Team_ID.value = -1; x.n_troops.value = 1; x.has_warlord.value = false; }
		return game;
	}

	/// <summary>Gives the tiles to the team (-1: neutral) with that many troops each.</summary>
	static void give(int _team, int _troops, params string[] _names)
	{
		// Sets the owner and the troop count on each named tile; -1 makes a tile neutral.
		foreach (string name in _names) { tile(name).my_Team_ID.value = _team; tile(name).n_troops.value = _troops; }
	}

	/// <summary>Starts the team's turn afresh through startTurn, with no troops left at hand.</summary>
	static SBMFR_Team begin(int _team)
	{
		// Zeroing the troops at hand first makes `deployable_troops` after `startTurn` exactly
		// this turn's income.
		T(_team).deployable_troops.value = 0;
		T(_team).startTurn();
		return T(_team);
	}

	/// <summary>Attacks and wins with many troops against one (the dice nearly never fail), then captures.</summary>
	static void conquer(SBMFR_Team _team, string _from, string _target)
	{
		// Attacks with all but one of the source's troops, asserts the win left the team in the
		// capture state, then moves one troop in.
		_team.TRY_attack(tile(_from), tile(_target), tile(_from).n_troops.value - 1, TR);
		Assert.Equal(SBMFR_Team.turn_state_capture, _team.current_turn_state.value);
		_team.TRY_capture(1, false);
	}

	/// <summary>Trades the cards as the team's hand; the troops it gave, or -1 when refused.</summary>
	static int traded(SBMFR_Team _team, string _mode, params int[] _cards)
	{
		// The hand is set to exactly the traded cards first, so the cards are in hand. The result
		// is the change in troops at hand.
		_team.territory_card_IDs.SET_items(_cards);
		int before = _team.deployable_troops.value;
		bool done = _mode == SBMFR_Team.trade_mode_fixed ? _team.TRY_tradeFixed(_cards)
			: _mode == SBMFR_Team.trade_mode_progressive ? _team.TRY_tradeProgressive(_cards) : _team.TRY_tradeGeometric(_cards);
		return done ? _team.deployable_troops.value - before : -1;
	}

	/// <summary>
	/// Each team ends its turn in ID order; the `ToList` snapshot keeps the order fixed while turns
	/// pass.
	/// </summary>
	static void endRound() { foreach (SBMFR_Team t in SBMFR_Team.all_instances.OrderBy(x => x.team_ID.value).ToList()) t.endTurn(); }

	[Fact]
	public void an_all_AI_match_runs_from_start_to_game_over_with_a_winner()
	{
		using Game game = host();
		Assert.Equal(3, SBMFR_Team.all_instances.Count);
		SBMFR_MainGame.instance.startGame();
		// The wait is long because the AI plays the whole match on its own.
		Assert.True(game.until(() => SBMFR_MainGameVariables.instance.game_over_flag.value, 60, 0.5));
		Assert.Single(SBMFR_Team.all_instances, x => x.is_winner.value);
		// Prints the final screen to the test output.
		System.Console.WriteLine(game.screen());
	}

	[Fact]
	public void a_start_distribution_longer_than_the_free_tiles_hands_out_every_free_tile_and_the_match_starts()
	{
		using Game game = host();
		// Every team is asked to take four tiles, more than the free tiles can cover with three
		// teams.
		foreach (SBMFR_Team t in SBMFR_Team.all_instances) SceneBuilder.values(t, ("start_of_game_troop_distribution", "3,3,3,3"));
		SBMFR_MainGame.instance.startGame();
		// Every tile ends up owned unless it holds a blizzard or a flag.
		Assert.All(SBMFR_Tile.all_instances_as_SBMFR, x => Assert.True(x.my_Team != null || x.has_blizard.value || x.has_flag.value));
		Assert.Equal(SBMFR_Team.turn_state_capital_placement, T(0).current_turn_state.value);
	}

	[Fact]
	public void starting_a_match_places_the_board_the_teams_and_warlords_and_logs_the_setup()
	{
		using Game game = host();
		SBMFR_MainGame.instance.startGame();
		List<SBMFR_Tile> tiles = SBMFR_Tile.all_instances_as_SBMFR;
		SBMFR_Tile blizzard = Assert.Single(tiles, x => x.has_blizard.value);
		// The blizzard tile is neutral and holds no troops.
		Assert.Equal((-1, 0), (blizzard.my_Team_ID.value, blizzard.n_troops.value));
		Assert.Equal(2, tiles.Count(x => x.has_stable_portal.value));
		Assert.Null(Assert.Single(tiles, x => x.has_flag.value).my_Team);
		Assert.Equal(3, tiles.Count(x => x.has_warlord.value));
		foreach (SBMFR_Team t in SBMFR_Team.all_instances)
		{
			SBMFR_Tile warlord = Assert.Single(t.my_Tiles, x => x.has_warlord.value);
			// team 0 has started its (capital placement) turn: its warlord has made a troop
			Assert.Equal(new[] { 3, t.team_ID.value == 0 ? 4 : 3 }, t.my_Tiles.Select(x => x.n_troops.value).OrderBy(x => x).ToArray());
			Assert.Equal(t.team_ID.value == 0 ? 4 : 3, warlord.n_troops.value);
		}
		// The three neutral tiles that are not the blizzard start with 1, 1 and 2 troops.
		Assert.Equal(new[] { 1, 1, 2 }, tiles.Where(x => x.my_Team == null && !x.has_blizard.value).Select(x => x.n_troops.value).OrderBy(x => x).ToArray());
		Assert.Contains("LoadMap:Preset", log);
		Assert.Contains("InitialTeams:" + string.Join(",", tiles.Select(x => x.my_Team_ID.value)), log);
		// The placements were logged before team 0's warlord added its troop, so that tile's count
		// is reduced by one for the comparison.
		Assert.Contains("InitialTroopPlacements:" + string.Join(",", tiles.Select(x => x.n_troops.value - (x.my_Team_ID.value == 0 && x.has_warlord.value ? 1 : 0))), log);
		// Turn 0 marks the capital setup round; turn 1 starts only after it completes.
		Assert.Equal((0, false), (vars.turn_number.value, vars.capitals_mode_setup_complete.value));
		Assert.Equal(new[] { SBMFR_Team.turn_state_capital_placement, SBMFR_Team.turn_state_waiting, SBMFR_Team.turn_state_waiting },
			SBMFR_Team.all_instances.Select(x => x.current_turn_state.value));
	}

	[Fact]
	public void capital_placement_rounds_go_around_the_teams_then_team_0_starts_turn_1()
	{
		using Game game = host();
		SBMFR_MainGame.instance.startGame();
		SBMFR_Tile enemy = T(1).my_Tiles[0], mine = T(0).my_Tiles[0];
		// A capital on another team's tile is refused, and the turn stays with team 0.
		T(0).TRY_placeCapital(enemy, false);
		Assert.False(enemy.has_capital.value);
		Assert.True(T(0).is_my_turn.value);
		int troops = mine.n_troops.value;
		T(0).TRY_placeCapital(mine, false);
		// A placed capital also adds one troop to its tile.
		Assert.Equal((true, troops + 1), (mine.has_capital.value, mine.n_troops.value));
		T(0).allow_placeCapital_to_ally_Tiles.value = true;
		T(0).TRY_makeAlliance(1);
		T(0).TRY_placeCapital(enemy, false); // an ally's tile, but out of its turn
		Assert.False(enemy.has_capital.value);
		Assert.Contains($"PlaceCapitalEvent:0,{mine.ID.value}", log);
		Assert.Equal(SBMFR_Team.turn_state_capital_placement, T(1).current_turn_state.value);
		T(1).endTurn(); // the timer's way: a capital on a random tile of its own
		Assert.Single(T(1).my_Tiles, x => x.has_capital.value);
		// The last team's placement completes the round: setup is flagged complete and turn 1
		// begins with team 0.
		T(2).TRY_placeCapital(T(2).my_Tiles[1], false);
		Assert.Equal((1, true), (vars.turn_number.value, vars.capitals_mode_setup_complete.value));
		// Team 0's income is 3 plus 1, the capital counting one troop as in the income test below.
		Assert.Equal((true, SBMFR_Team.turn_state_deploy, 3 + 1), (T(0).is_my_turn.value, T(0).current_turn_state.value, T(0).deployable_troops.value));
		Assert.All(SBMFR_Team.all_instances, t => Assert.Single(t.my_Tiles, x => x.has_capital.value));
	}

	[Fact]
	public void a_team_whose_chess_clock_runs_out_in_the_capitals_round_is_passed_over_and_turn_1_goes_on()
	{
		using Game game = host();
		SceneBuilder.values(T(0), ("chess_clock_length_seconds", 10));
		SBMFR_MainGame.instance.startGame();
		// Moving the shared clock past team 0's 10 seconds defeats it during the capital round.
		vars.current_time.value = 10.1f;
		Assert.True(T(0).is_defeated.value);
		T(1).TRY_placeCapital(T(1).my_Tiles[0], false);
		T(2).TRY_placeCapital(T(2).my_Tiles[0], false);
		// With team 0 defeated, turn 1 opens with team 1 instead.
		Assert.Equal((1, true, SBMFR_Team.turn_state_deploy), (vars.turn_number.value, T(1).is_my_turn.value, T(1).current_turn_state.value));
	}

	[Fact]
	public void a_team_with_no_tile_left_for_its_capital_is_passed_over_in_the_capitals_round()
	{
		using Game game = host();
		// Team 2 must place two capitals, so one placement does not finish its turn.
		SceneBuilder.values(T(2), ("start_of_game_n_capitals", 2));
		SBMFR_MainGame.instance.startGame();
		// Every tile of team 0 already holds a capital, leaving it no tile for a new one.
		foreach (SBMFR_Tile x in T(0).my_Tiles) x.has_capital.value = true;
		T(0).endTurn();
		T(1).TRY_placeCapital(T(1).my_Tiles[0], false);
		T(2).TRY_placeCapital(T(2).my_Tiles[0], false);
		// Team 0 is skipped, and team 2 is still placing its second capital.
		Assert.Equal((false, true, SBMFR_Team.turn_state_capital_placement), (T(0).is_my_turn.value, T(2).is_my_turn.value, T(2).current_turn_state.value));
	}

	[Fact]
	public void a_turn_earns_income_deploys_attacks_captures_fortifies_draws_a_card_and_passes_on()
	{
		using Game game = match();
		give(0, 1, "Ashford", "Brimley", "Fenwick", "Glenmoor");
		give(0, 14, "Carrow");
		tile("Glenmoor").has_warlord.value = true;
		give(1, 1, "Dunmere");
		give(1, 5, "Eastholm");
		give(2, 1, "Jarrow");
		SBMFR_Team t0 = begin(0);
		Assert.Equal((3 + 2, 2), (t0.deployable_troops.value, tile("Glenmoor").n_troops.value)); // tiles + West; the warlord's troop
		Assert.True(t0.TRY_deploy(tile("Carrow"), 5));
		Assert.Equal((19, SBMFR_Team.turn_state_attack), (tile("Carrow").n_troops.value, t0.current_turn_state.value));
		// Attacks with 18 of Carrow's 19 troops (14 given plus 5 deployed).
		t0.TRY_attack(tile("Carrow"), tile("Dunmere"), 18, TR);
		SBMFR_Team.EventInfo_Onattack attack = new SBMFR_Team.EventInfo_Onattack();
		attack.importFromString(log.Last(x => x.StartsWith("AttackEvent:")));
		// The logged attack is parsed back and checked field by field: troops used, both tiles'
		// troops before, Carrow's troops now, and Dunmere's 0 after.
		Assert.Equal((18, 19, 1, tile("Carrow").n_troops.value, 0), (attack.n_troops, attack.initial_n_troops_start, attack.initial_n_troops_target, attack.final_n_troops_start, attack.final_n_troops_target));
		Assert.Equal((0, 0, SBMFR_Team.turn_state_capture), (tile("Dunmere").my_Team_ID.value, tile("Dunmere").n_troops.value, t0.current_turn_state.value));
		Assert.Equal(4, tile("Eastholm").n_troops.value); // propaganda takes a troop from the loser
		Assert.Contains($"PropagandaEvent:{tile("Eastholm").ID.value}", log);
		int carrow = tile("Carrow").n_troops.value;
		// Moves 3 of the troops into the captured tile, which returns the team to the attack
		// state.
		t0.TRY_capture(3, false);
		Assert.Equal((3, carrow - 3, SBMFR_Team.turn_state_attack), (tile("Dunmere").n_troops.value, tile("Carrow").n_troops.value, t0.current_turn_state.value));
		t0.TRY_enterFortifyState();
		t0.TRY_fortify(tile("Carrow"), tile("Fenwick"), 2, false); // along Brimley and Ashford or Glenmoor
		Assert.Equal((3, carrow - 5), (tile("Fenwick").n_troops.value, tile("Carrow").n_troops.value));
		// The single fortify ends the turn, and one territory card is drawn because a tile was
		// captured.
		Assert.Equal((false, SBMFR_Team.turn_state_waiting, 1), (t0.is_my_turn.value, t0.current_turn_state.value, t0.territory_card_IDs.Count));
		Assert.Contains(log, x => x.StartsWith("DrawTerritoryCardEvent:0,"));
		// Team 1 holds one tile and gets an income of 3.
		Assert.Equal((true, SBMFR_Team.turn_state_deploy, 3), (T(1).is_my_turn.value, T(1).current_turn_state.value, T(1).deployable_troops.value));
		T(1).endTurn(); // the troops at hand go to its only tile; no capture, no card
		// Eastholm had 4 after the propaganda loss; the 3 troops at hand make 7.
		Assert.Equal((7, 0), (tile("Eastholm").n_troops.value, T(1).territory_card_IDs.Count));
		Assert.True(T(2).is_my_turn.value);
	}

	[Fact]
	public void income_counts_the_tile_share_whole_bonuses_without_their_blizzard_tiles_capitals_and_the_limit()
	{
		using Game game = match(3, () => SceneBuilder.values(T(0), ("default_generation_dividor", 2)));
		give(0, 1, "Ashford", "Brimley", "Carrow", "Fenwick", "Glenmoor", "Dunmere", "Eastholm", "Harrowgate", "Ironvale");
		tile("Ashford").has_capital.value = true;
		// 9 tiles / 2 = 4, plus West's 2, plus 1 for the capital, gives 7.
		Assert.Equal(9 / 2 + 2 + 1, begin(0).deployable_troops.value); // East lacks Jarrow
		tile("Jarrow").has_blizard.value = true;
		// Marking Jarrow as a blizzard tile removes it from East's requirement, so East's 3 is
		// added: 4 + 2 + 3 + 1 = 10.
		Assert.Equal(9 / 2 + 2 + 3 + 1, begin(0).deployable_troops.value);
		T(0).max_generation.value = 8;
		// `max_generation` caps the 10 at 8.
		Assert.Equal(8, begin(0).deployable_troops.value);
	}

	[Fact]
	public void a_deploy_is_refused_to_an_enemy_or_neutral_tile_beyond_the_troops_at_hand_or_out_of_turn()
	{
		using Game game = match();
		give(0, 1, "Ashford");
		give(1, 1, "Brimley");
		SBMFR_Team t0 = begin(0);
		// In turn, refusals are checked for: an enemy tile, a neutral tile, 4 troops with 3 at
		// hand, and zero troops.
		Assert.False(t0.TRY_deploy(tile("Brimley"), 1));
		Assert.False(t0.TRY_deploy(tile("Fenwick"), 1));
		Assert.False(t0.TRY_deploy(tile("Ashford"), 4));
		Assert.False(t0.TRY_deploy(tile("Ashford"), 0));
		// Nothing moved, and all 3 troops are still at hand.
		Assert.Equal((1, 1, 1, 3), (tile("Ashford").n_troops.value, tile("Brimley").n_troops.value, tile("Fenwick").n_troops.value, t0.deployable_troops.value));
		t0.allow_deploy_to_ally_Tiles.value = true;
		Assert.False(t0.TRY_deploy(tile("Brimley"), 1)); // allowed to allies, but not one
		t0.TRY_makeAlliance(1);
		// Once allied and with ally deploys allowed, the deploy goes through.
		Assert.True(t0.TRY_deploy(tile("Brimley"), 1));
		T(1).deployable_troops.value = 2;
		Assert.False(T(1).TRY_deploy(tile("Brimley"), 1)); // not its turn
		Assert.Equal(2, tile("Brimley").n_troops.value);
	}

	[Fact]
	public void an_attack_is_refused_from_a_lone_troop_with_every_troop_to_an_unlinked_own_or_ally_tile_or_out_of_the_attack_state()
	{
		using Game game = match();
		give(0, 1, "Ashford");
		give(0, 5, "Brimley");
		give(1, 2, "Carrow", "Glenmoor");
		give(2, 2, "Dunmere");
		SBMFR_Team t0 = begin(0);
		t0.TRY_attack(tile("Brimley"), tile("Carrow"), 2, TR); // still deploying
		// Brimley now has 5 + 3 = 8 troops.
		t0.TRY_deploy(tile("Brimley"), 3);
		// Ashford's lone troop cannot attack.
		t0.TRY_attack(tile("Ashford"), tile("Fenwick"), 1, TR);
		// 8 is every troop on Brimley, and an attack with all of them is refused.
		t0.TRY_attack(tile("Brimley"), tile("Carrow"), 8, TR);
		// Dunmere is not linked to Brimley.
		t0.TRY_attack(tile("Brimley"), tile("Dunmere"), 2, TR);
		// An attack on the team's own tile is refused.
		t0.TRY_attack(tile("Brimley"), tile("Ashford"), 2, TR);
		t0.TRY_makeAlliance(1);
		// Carrow belongs to team 1, now an ally.
		t0.TRY_attack(tile("Brimley"), tile("Carrow"), 2, TR);
		Assert.Equal(0, n_attacks);
		// None of the refused attempts moved a troop.
		Assert.Equal((1, 8, 2, 1), (tile("Ashford").n_troops.value, tile("Brimley").n_troops.value, tile("Carrow").n_troops.value, tile("Fenwick").n_troops.value));
		t0.TRY_breakAlliance(1);
		// Once the alliance is broken the same attack happens.
		t0.TRY_attack(tile("Brimley"), tile("Carrow"), 2, TR);
		Assert.Equal(1, n_attacks);
	}

	[Fact]
	public void a_fortify_is_refused_out_of_its_state_to_an_unconnected_tile_leaving_no_troop_or_from_an_enemy_tile()
	{
		using Game game = match();
		give(0, 5, "Ashford");
		give(0, 1, "Carrow", "Fenwick");
		give(1, 3, "Brimley", "Glenmoor");
		SBMFR_Team t0 = begin(0);
		t0.TRY_deploy(tile("Fenwick"), 3);
		t0.TRY_fortify(tile("Ashford"), tile("Fenwick"), 1, false); // attacking still
		t0.TRY_enterFortifyState();
		t0.TRY_fortify(tile("Ashford"), tile("Carrow"), 1, false); // only through Brimley or neutral Glenmoor
		// Moving all 5 would leave Ashford empty.
		t0.TRY_fortify(tile("Ashford"), tile("Fenwick"), 5, false);
		// Brimley is team 1's tile, not team 0's.
		t0.TRY_fortify(tile("Brimley"), tile("Glenmoor"), 2, false);
		// A negative count is refused.
		t0.TRY_fortify(tile("Fenwick"), tile("Ashford"), -2, false);
		Assert.Equal((5, 1, 4, 3, 3), (tile("Ashford").n_troops.value, tile("Carrow").n_troops.value, tile("Fenwick").n_troops.value, tile("Brimley").n_troops.value, tile("Glenmoor").n_troops.value));
		// None of the refused moves counted as this turn's fortify.
		Assert.Equal(0, t0.n_fortifies_this_turn.value);
		t0.TRY_makeAlliance(1);
		t0.allow_move_through_ally_Tiles.value = true;
		// An allied Brimley that may be moved through connects Ashford to Carrow.
		t0.TRY_fortify(tile("Ashford"), tile("Carrow"), 2, false);
		Assert.Equal((3, 3), (tile("Ashford").n_troops.value, tile("Carrow").n_troops.value));
		Assert.True(T(1).is_my_turn.value); // one fortify a turn ends it
	}

	[Fact]
	public void a_capture_must_leave_a_troop_behind_moves_the_warlord_and_at_the_capture_limit_moves_on_to_fortify()
	{
		using Game game = match(3, () => SceneBuilder.values(T(0), ("max_n_captures_per_turn", 1)));
		give(0, 20, "Ashford");
		tile("Ashford").has_warlord.value = true;
		give(1, 1, "Brimley", "Jarrow");
		SBMFR_Team t0 = begin(0);
		t0.TRY_deploy(tile("Ashford"), 3);
		// The warlord's troop and the deploy bring Ashford to 20 + 1 + 3 = 24, so 23 is all but
		// one.
		t0.TRY_attack(tile("Ashford"), tile("Brimley"), 23, TR);
		int ashford = tile("Ashford").n_troops.value;
		// Moving every troop is refused because one must stay behind; moving 0 is refused as well.
		t0.TRY_capture(ashford, true);
		t0.TRY_capture(0, true);
		Assert.Equal((ashford, 0, SBMFR_Team.turn_state_capture), (tile("Ashford").n_troops.value, tile("Brimley").n_troops.value, t0.current_turn_state.value));
		// Moving 5 takes the warlord along. Reaching the limit of one capture moves the team on to
		// fortify.
		t0.TRY_capture(5, true);
		Assert.Equal((ashford - 5, 5), (tile("Ashford").n_troops.value, tile("Brimley").n_troops.value));
		Assert.Equal((false, true), (tile("Ashford").has_warlord.value, tile("Brimley").has_warlord.value));
		Assert.Equal(SBMFR_Team.turn_state_fortify, t0.current_turn_state.value);
	}

	[Fact]
	public void fixed_trades_pay_the_reward_of_their_set_and_invalid_sets_are_refused()
	{
		using Game game = match(3, () => SceneBuilder.values(T(0), ("fixed_trade_reward_3_artillary", 12)));
		give(0, 1, "Ashford");
		SBMFR_Team t0 = begin(0);
		string F = SBMFR_Team.trade_mode_fixed;
		Assert.Equal(4, traded(t0, F, 1, 4, 7));
		Assert.Equal(6, traded(t0, F, 2, 5, 8));
		Assert.Equal(12, traded(t0, F, 0, 3, 6));
		Assert.Equal(10, traded(t0, F, 1, 2, 3));
		Assert.Equal(6, traded(t0, F, -1, 2, 5));    // a wild completes three cavalry
		Assert.Equal(10, traded(t0, F, -1, 1, 9));   // or one of each
		Assert.Equal(12, traded(t0, F, -1, -1, 9));  // two wilds: the better of three artillery and one of each
		Assert.Equal(10, traded(t0, F, -1, -1, 4));
		// Types 1, 1 and 2 make no set.
		Assert.Equal(-1, traded(t0, F, 1, 4, 2));
		// The same card three times is refused.
		Assert.Equal(-1, traded(t0, F, 1, 1, 1));
		// Two cards are too few.
		Assert.Equal(-1, traded(t0, F, 1, 4));
		// Trades keep the team in the deploy state.
		Assert.Equal(SBMFR_Team.turn_state_deploy, t0.current_turn_state.value);
		Assert.Contains($"TradeEvent:0,{F},1,4,7", log);
	}

	[Fact]
	public void progressive_and_geometric_trades_grow_with_each_trade_and_are_refused_when_off_or_out_of_the_deploy_state()
	{
		using Game game = match(3, () => SceneBuilder.values(T(0), ("progressive_start_string", "4,6")));
		give(0, 1, "Ashford");
		SBMFR_Team t0 = begin(0);
		string P = SBMFR_Team.trade_mode_progressive, G = SBMFR_Team.trade_mode_geometric;
		// After the listed 4 and 6, each progressive trade pays 5 more: 11, then 16.
		Assert.Equal(new[] { 4, 6, 11, 16 }, new[] { traded(t0, P, 1, 4, 7), traded(t0, P, 2, 5, 8), traded(t0, P, 0, 3, 6), traded(t0, P, 1, 2, 3) });
		// Geometric trades keep their own count: 4, 6, then 9.
		Assert.Equal(new[] { 4, 6, 9 }, new[] { traded(t0, G, 1, 4, 7), traded(t0, G, 2, 5, 8), traded(t0, G, 0, 3, 6) });
		t0.allow_geometric_trade_in.value = false;
		Assert.Equal(-1, traded(t0, G, 1, 4, 7));
		t0.TRY_deploy(tile("Ashford"), t0.deployable_troops.value);
		// With every troop deployed the team has left the deploy state, so the trade is refused.
		Assert.Equal(-1, traded(t0, P, 1, 4, 7));
		// The refused trades left the three-card hand untouched.
		Assert.Equal(3, t0.territory_card_IDs.Count);
	}

	[Fact]
	public void a_hand_at_the_card_limit_forces_a_trade_before_the_deploy()
	{
		using Game game = match();
		give(0, 1, "Ashford");
		// A five-card hand is set before the turn starts.
		T(0).territory_card_IDs.SET_items(new[] { 0, 3, 6, 1, 2 });
		SBMFR_Team t0 = begin(0);
		// At the card limit the turn opens in the forced trade state, with the income not yet
		// added.
		Assert.Equal((SBMFR_Team.turn_state_force_trade_in, 0), (t0.current_turn_state.value, t0.deployable_troops.value));
		Assert.False(t0.TRY_deploy(tile("Ashford"), 1));
		t0.handleForceTradeInState(); // the best: one of each, 10 (fixed) beats 8, 4 (progressive) and 4 (geometric)
		// The 10 of the trade plus the income of 3 are at hand, and two cards remain.
		Assert.Equal((SBMFR_Team.turn_state_deploy, 10 + 3, 2), (t0.current_turn_state.value, t0.deployable_troops.value, t0.territory_card_IDs.Count));
		SceneBuilder.values(t0, ("allow_fixed_trade_in", false), ("allow_progressive_trade_in", false));
		t0.territory_card_IDs.SET_items(new[] { -1, 0, 3, 6, 1 });
		t0.handleForceTradeInState(); // geometric alone: every set pays the same, the one without the wild is traded
		// Only the wild and card 1 are left.
		Assert.Equal(new[] { -1, 1 }, t0.territory_card_IDs.ToArray().OrderBy(x => x));
	}

	[Fact]
	public void round_effects_change_blizzards_and_stable_and_unstable_portals_as_the_settings_say()
	{
		using Game game = match(3, () => SceneBuilder.values(vars, ("n_blizards", 1), ("delta_n_blizards", 1), ("delta_n_blizards_round_number", 2),
			("n_stable_portals", 2), ("delta_n_stable_portals", -1), ("n_unstable_portals", 1)));
		List<SBMFR_Tile> tiles = SBMFR_Tile.all_instances_as_SBMFR;
		Assert.Equal((1, 2, 0), (tiles.Count(x => x.has_blizard.value), tiles.Count(x => x.has_stable_portal.value), tiles.Count(x => x.has_unstable_portal.value)));
		endRound();
		// Round 2: two blizzards and one stable portal.
		Assert.Equal((2, 1, 1), (vars.turn_number.value, tiles.Count(x => x.has_blizard.value), tiles.Count(x => x.has_stable_portal.value)));
		SBMFR_Tile unstable = Assert.Single(tiles, x => x.has_unstable_portal.value); // shifted in an even round
		Assert.False(unstable.has_blizard.value || unstable.has_stable_portal.value);
		endRound();
		// Round 3: the stable portals are gone, and the unstable portal did not shift in this odd
		// round.
		Assert.Equal((3, 2, 0), (vars.turn_number.value, tiles.Count(x => x.has_blizard.value), tiles.Count(x => x.has_stable_portal.value)));
		Assert.Same(unstable, Assert.Single(tiles, x => x.has_unstable_portal.value));
	}

	[Fact]
	public void world_domination_defeats_the_last_rival_hands_over_its_inventory_and_ends_the_game()
	{
		using Game game = match(2);
		// Team 0 is given every tile, then Ironvale is raised to 20 and Jarrow handed to team 1
		// with one card and 2 credits.
		give(0, 1, SBMFR_Tile.all_instances_as_SBMFR.Select(x => x.tile_name.value).ToArray());
		give(0, 20, "Ironvale");
		give(1, 1, "Jarrow");
		T(1).territory_card_IDs.SET_items(new[] { 4 });
		T(1).shop_credits.value = 2;
		SBMFR_Team t0 = begin(0);
		int credits = t0.shop_credits.value;
		t0.TRY_deploy(tile("Ironvale"), t0.deployable_troops.value);
		conquer(t0, "Ironvale", "Jarrow");
		// Team 1 is the first team defeated, and team 0 is its killer.
		Assert.Equal((true, 0, 0), (T(1).is_defeated.value, T(1).defeated_index.value, T(1).killer_ID.value));
		Assert.Equal(new[] { 4 }, t0.territory_card_IDs);
		// Team 0 receives the loser's 2 credits plus 5 more.
		Assert.Equal(credits + 2 + 5, t0.shop_credits.value);
		Assert.True(vars.game_over_flag.value);
		// The game is over, so the winner gets no further turn.
		Assert.Equal((true, false, false), (t0.is_winner.value, T(1).is_winner.value, t0.is_my_turn.value));
		Assert.Equal((0, 1), (t0.game_over_placement, T(1).game_over_placement));
	}

	[Fact]
	public void capital_conquest_ends_the_game_and_places_the_survivors_before_the_defeated()
	{
		using Game game = match();
		give(0, 20, "Carrow");
		give(0, 1, "Ashford");
		give(1, 1, "Dunmere");
		give(1, 5, "Eastholm");
		give(2, 1, "Brimley");
		// Team 0's capital is Ashford and team 1's is Dunmere.
		tile("Ashford").has_capital.value = tile("Dunmere").has_capital.value = true;
		SBMFR_Team t0 = begin(0);
		t0.TRY_deploy(tile("Carrow"), t0.deployable_troops.value);
		// Brimley was team 2's only tile, so team 2 is defeated, but the game goes on.
		conquer(t0, "Carrow", "Brimley");
		Assert.Equal((true, 0, false), (T(2).is_defeated.value, T(2).defeated_index.value, vars.game_over_flag.value));
		conquer(t0, "Carrow", "Dunmere"); // a capital: the defender rolls up to three dice
		Assert.Equal((true, true, false), (vars.game_over_flag.value, t0.is_winner.value, T(1).is_defeated.value));
		// Team 1 survives in 2nd, ahead of the defeated team 2 in 3rd.
		Assert.Equal(new[] { 0, 1, 2 }, new[] { t0.game_over_placement, T(1).game_over_placement, T(2).game_over_placement });
	}

	[Fact]
	public void a_secret_mission_to_hold_both_bonuses_wins_when_its_blizzard_tile_is_not_held()
	{
		using Game game = match(3, () => SceneBuilder.values(T(1), ("secret_mission_ID", 0), ("secret_mission_0_data_string", "0,1"), ("world_domination_victory_percentage", 200f)));
		give(1, 1, SBMFR_Tile.all_instances_as_SBMFR.Select(x => x.tile_name.value).ToArray());
		// Team 1 holds every tile except Jarrow, which is neutral.
		give(-1, 1, "Jarrow");
		// Ending the turn passes it to team 1 without a win.
		T(0).endTurn();
		Assert.False(vars.game_over_flag.value);
		tile("Jarrow").has_blizard.value = true;
		// With Jarrow a blizzard tile, ending team 1's turn completes its mission.
		T(1).endTurn();
		Assert.True(T(1).is_winner.value && vars.game_over_flag.value);
		// The game is over, so the turn does not pass to team 2.
		Assert.False(T(2).is_my_turn.value);
	}

	[Fact]
	public void speed_blitz_ends_the_game_at_its_round_for_the_team_with_the_most_tiles()
	{
		using Game game = match(3, () => SceneBuilder.values(vars, ("speed_blitz_round_number", 2)));
		give(0, 1, "Ashford", "Brimley");
		give(1, 1, "Carrow", "Dunmere", "Eastholm");
		give(2, 1, "Jarrow");
		T(0).endTurn();
		T(1).endTurn();
		Assert.False(vars.game_over_flag.value);
		// Team 2's end starts round 2: team 1, holding the most tiles (3), wins, and team 0 gets
		// no turn.
		T(2).endTurn();
		Assert.Equal((true, true, false), (vars.game_over_flag.value, T(1).is_winner.value, T(0).is_my_turn.value));
	}

	[Fact]
	public void holding_the_flags_wins_at_the_start_of_a_turn_after_the_first_round()
	{
		using Game game = match(3, () => SceneBuilder.values(vars, ("n_flags", 1)));
		SBMFR_Tile flag = Assert.Single(SBMFR_Tile.all_instances_as_SBMFR, x => x.has_flag.value);
		// Team 1 holds the only flag.
		flag.my_Team_ID.value = 1;
		T(0).endTurn();
		Assert.True(T(1).is_my_turn.value); // round 1: no flag win
		T(1).endTurn();
		T(2).endTurn();
		Assert.False(vars.game_over_flag.value);
		// Team 1's turn in round 2 begins holding the flag, so it wins at that start and does not
		// play the turn.
		T(0).endTurn();
		Assert.Equal((true, true, false), (vars.game_over_flag.value, T(1).is_winner.value, T(1).is_my_turn.value));
	}

	[Fact]
	public void the_assassin_whose_target_is_defeated_wins()
	{
		using Game game = match(3, () => { foreach (SBMFR_Team t in SBMFR_Team.all_instances) SceneBuilder.values(t, ("use_assassin_mode", true)); });
		// Every team gets a different target, and no team targets itself.
		Assert.Equal(3, SBMFR_Team.all_instances.Select(x => x.assassin_target).Where(x => x != null).Distinct().Count());
		Assert.All(SBMFR_Team.all_instances, t => Assert.NotSame(t, t.assassin_target));
		SBMFR_Team target = T(0).assassin_target;
		give(0, 20, "Carrow");
		give(target.team_ID.value, 1, "Dunmere");
		// The target is team 1 or 2, so 3 minus its ID is the other team.
		give(3 - target.team_ID.value, 1, "Jarrow"); // the third team holds a tile, or any capture would defeat it
		SBMFR_Team t0 = begin(0);
		t0.TRY_deploy(tile("Carrow"), t0.deployable_troops.value);
		conquer(t0, "Carrow", "Dunmere");
		Assert.Equal((true, true, true), (target.is_defeated.value, t0.is_winner.value, vars.game_over_flag.value));
	}

	[Fact]
	public void attrition_takes_troops_above_the_threshold_at_the_end_of_a_turn()
	{
		using Game game = match(3, () => SceneBuilder.values(T(0), ("fixed_attrition_threshold", 10), ("fixed_attrition", 3)));
		give(0, 11, "Ashford");
		give(0, 25, "Brimley");
		give(0, 2, "Carrow");
		SBMFR_Team t0 = begin(0);
		t0.TRY_deploy(tile("Carrow"), 3);
		t0.endTurn();
		// Ashford drops from 11 only to the threshold of 10, Brimley from 25 to 22, and Carrow's 5
		// is left alone.
		Assert.Equal(new[] { 10, 22, 5 }, new[] { tile("Ashford").n_troops.value, tile("Brimley").n_troops.value, tile("Carrow").n_troops.value });
	}

	[Fact]
	public void the_turn_timer_ends_a_turn_the_chess_clock_defeats_a_team_and_a_defeated_team_is_passed_over()
	{
		using Game game = match(3, () => SceneBuilder.values(T(1), ("chess_clock_length_seconds", 10)));
		// Just before the 60 seconds run out, the turn is still team 0's.
		vars.current_time.value = 59.9f;
		Assert.True(T(0).is_my_turn.value);
		vars.current_time.value = 60f; // team 0's 60 seconds are up
		Assert.Equal((false, true), (T(0).is_my_turn.value, T(1).is_my_turn.value));
		vars.current_time.value = 69.8f;
		Assert.False(T(1).is_defeated.value);
		vars.current_time.value = 70.1f; // team 1's 10 seconds are spent
		// Team 1 becomes the first defeated team and loses its turn.
		Assert.Equal((true, 0, false), (T(1).is_defeated.value, T(1).defeated_index.value, T(1).is_my_turn.value));
		Assert.True(T(2).is_my_turn.value);
		T(2).endTurn();
		T(0).endTurn();
		// Team 1 is skipped, so team 0's end gives the turn to team 2.
		Assert.Equal((false, true), (T(1).is_my_turn.value, T(2).is_my_turn.value));
	}

	[Fact]
	public void a_logged_attack_replays_its_troops_and_capture_and_a_turn_ended_mid_capture_moves_one_troop()
	{
		using Game game = match();
		give(0, 12, "Carrow");
		give(1, 1, "Dunmere");
		SBMFR_Team t0 = begin(0);
		t0.TRY_deploy(tile("Carrow"), 3);
		// 14 is all but one of Carrow's 12 + 3.
		t0.TRY_attack(tile("Carrow"), tile("Dunmere"), 14, TR);
		string entry = log.Last(x => x.StartsWith("AttackEvent:"));
		int carrow = tile("Carrow").n_troops.value;
		// The board is reset to the attack's starting troops before the logged entry is replayed.
		give(0, 15, "Carrow");
		give(1, 1, "Dunmere");
		// The replay applies the logged outcome: Carrow ends with its logged final count, and
		// Dunmere is taken with 0 troops.
		SBMFR_Team.attackFromReplaySystem(entry);
		Assert.Equal((carrow, 0, 0), (tile("Carrow").n_troops.value, tile("Dunmere").n_troops.value, tile("Dunmere").my_Team_ID.value));
		// This hand-written entry uses the same field order as the parsed event above (tiles,
		// troops used, troops before, troops after). It describes a lost attack on Harrowgate,
		// which stays neutral while Carrow loses one troop.
		SBMFR_Team.attackFromReplaySystem($"AttackEvent:{tile("Carrow").ID.value},{tile("Harrowgate").ID.value},2,{carrow},1,{carrow - 1},1");
		Assert.Equal((carrow - 1, 1, -1), (tile("Carrow").n_troops.value, tile("Harrowgate").n_troops.value, tile("Harrowgate").my_Team_ID.value));
		// Ending the turn while still in the capture state moves one troop into Dunmere, and a
		// card is drawn.
		t0.endTurn();
		Assert.Equal((carrow - 2, 1, 1), (tile("Carrow").n_troops.value, tile("Dunmere").n_troops.value, t0.territory_card_IDs.Count));
	}
}
