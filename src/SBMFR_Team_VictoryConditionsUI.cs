/*
 * Shows a team's progress toward three victory conditions in a panel that registers itself in a
 * static list, so it can be looked up by team. Its labels are rebuilt from the team's tile list
 * whenever the panel's root state becomes true and whenever any tile's team changes. Closing hides
 * the panel and re-enables the main game UI.
 */
using System.Linq;
using Godot;

public partial class SBMFR_Team_VictoryConditionsUI : Node
{
    [Export] private ObservableBool PRIVATE_root_state;

	public static System.Collections.Generic.List<SBMFR_Team_VictoryConditionsUI> all_instances = new System.Collections.Generic.List<SBMFR_Team_VictoryConditionsUI>();
	[Export] private SBMFR_Team my_Team;

	[Export] private Label world_dom_Text;
	[Export] private Label capital_conquest_Text;
	[Export] private Label flag_conquest_Text;

	public static SBMFR_Team_VictoryConditionsUI GET_VictoryConditionsUI(SBMFR_Team _Team)
	{
		foreach (SBMFR_Team_VictoryConditionsUI VictoryConditionsUI in all_instances)
		{
			// Returns the first registered panel for the team, or null when no panel for it is in
			// the tree.
			if (VictoryConditionsUI.my_Team == _Team) { return VictoryConditionsUI; }
		}
		return null;
	}
	public override void _EnterTree()
	{
		all_instances.Add(this);
		PRIVATE_root_state.OnUpdate_true += (_ => refreshUI());
		SBMFR_Tile.OnVariableUpdate_my_Team_ID_STATIC += TileEventReceiver_OnUpdate_my_Team_STATIC;
	}
	public override void _ExitTree()
	{
		all_instances.Remove(this);
		SBMFR_Tile.OnVariableUpdate_my_Team_ID_STATIC -= TileEventReceiver_OnUpdate_my_Team_STATIC;
	}

	public void enableUI() { PRIVATE_root_state.value = true; }
	public void disableUI() { PRIVATE_root_state.value = false; }

	public void EventReceiver_OnCloseButtonPressed()
	{
		disableUI();
		SBMFR_MainGameUI.instance.enableUI();
	}

	public void TileEventReceiver_OnUpdate_my_Team_STATIC(SBMFR_Tile _Tile) { refreshUI(); }

	private void refreshUI()
	{
		System.Collections.Generic.List<SBMFR_Tile> my_Team_Tiles = my_Team.my_Tiles;
		int world_dom_n_Tiles = my_Team.world_domination_n_Tiles;
		// Here {1} is the owned-tile count and {0} the target, so 12 owned of 30 needed reads
		// "World Domination: 12/30".
		world_dom_Text.Text = string.Format("World Domination: {1}/{0}", world_dom_n_Tiles, my_Team_Tiles.Count);

		// Counts owned tiles that currently hold a capital. The flag line below passes its
		// arguments in the same owned-then-target order, so it reads the same way.
		int capital_n_Tiles = my_Team_Tiles.Where(x => x.has_capital.value).Count();
		int capital_conquest_n_capitals = my_Team.capital_conquest_n_capitals;
		capital_conquest_Text.Text = string.Format("Capitals: {1}/{0}", capital_conquest_n_capitals, capital_n_Tiles);

		int flag_conquest_n_flags = my_Team.flag_conquest_n_flags;
		int flag_n_Tiles = my_Team_Tiles.Where(x => x.has_flag.value).Count();
		flag_conquest_Text.Text = string.Format("Flags: {0}/{1}", flag_n_Tiles, flag_conquest_n_flags);
	}
}
