/*
 * Builds and owns one team's technology shop panel. It lays out one item per entry in the global
 * technology list, and it rebuilds them whenever the panel is switched on or the team's purchases
 * change. Button presses from items and the panel are re-raised as static events tagged with the
 * team. Other code finds a team's panel through the static instance registry.
 */
using Godot;
using System;
using System.Collections.Generic;

public partial class SBMFR_Team_TechnologyUI : Node {
	[Export] bool debugging;
	[Export] private ObservableBool PRIVATE_root_state;
	[Export] private CanvasGroup root;

	[Export] private SBMFR_Team my_Team;

	/// <summary>
	/// Items created by the last refresh are kept here so the next refresh can destroy them before
	/// rebuilding, which avoids duplicates.
	/// </summary>
	private List<Node2D> instantiated_uis = new();
	
	[Export] private PackedScene technology_item_prefab;

	/// <summary>
	/// Every live panel registers here on entering the tree and leaves on exit, so it can be looked
	/// up by team.
	/// </summary>
	public static List<SBMFR_Team_TechnologyUI> all_instances = new();

	public static event Action<SBMFR_Team, string> OnpurchaseTechnologyButtonPressed;
	public static event Action<SBMFR_Team> OnExchangeTroopsForTechnologyCreditsButtonPressed;

	public override void _EnterTree() {
		all_instances.Add(this);

		// The panel is rebuilt both when it is turned on and when purchases change, so the shown
		// prices stay current.
		PRIVATE_root_state.OnUpdate_true += r => {
			refreshUI();
		};

		my_Team.purchased_technologies.OnUpdate += _ => {
			refreshUI();
		};
	}
	public override void _ExitTree() {
		all_instances.Remove(this);
	}

	public void refreshUI() {
		foreach (var ui in instantiated_uis) {
			GlobalFunctions.destroyNode(ui);
		}
		instantiated_uis.Clear();

		for (int i = 0; i < SBMFR.instance.all_TechnologyData.Count; i++) {
			var tech_name = SBMFR.instance.all_TechnologyData[i].tech_name;

			var tech_item = technology_item_prefab.Instantiate() as SBMFR_TechnologyUI_TechnologyItem;
			root.AddChild(tech_item);

			instantiated_uis.Add(tech_item);

			// The index is set before the price, and setting it loads the item's icon from the
			// same list entry.
			tech_item.technology_index = i;
			tech_item.my_Team = my_Team;
			tech_item.current_price = my_Team.GET_technologyCost(tech_name);

			const int x_start = 60;
			// There are eight items per row, 200 apart across and 153 apart down. For example, i =
			// 9 gives column 1 and row 1, so it is placed at (260, 153).
			tech_item.Position = new Vector2(x_start, 0f) + new Vector2(200 * (i % 8), 153 * (i / 8));
		}
	}

    public void EventReceiver_OncloseButtonPressed() {
		disableUI();

		SBMFR_MainGameUI.instance.enableUI();
	}

	public void EventReceiver_OnPurchaseTechnologyButtonPressed(string _tech_name) {
		if (debugging) GlobalFunctions.print("purchase technology button pressed _tech_name = " + _tech_name, this);

		// The team is passed with the name so that listeners shared by all panels can tell which
		// team is buying.
		OnpurchaseTechnologyButtonPressed?.Invoke(my_Team, _tech_name);
	}

	public void EventReceiver_OnExchangeTroopsForTechnologyCreditsButtonPressed() {
		if (debugging) GlobalFunctions.print("exchange troops for credits button pressed!", this);

		OnExchangeTroopsForTechnologyCreditsButtonPressed?.Invoke(my_Team);
	}

	/// <summary>
	/// Returns the first registered panel whose team matches, or null if none does.
	/// </summary>
	public static SBMFR_Team_TechnologyUI GET_TechnologyUI(SBMFR_Team _Team) {
		foreach (var instance in all_instances) {
			if (instance.my_Team == _Team) {
				return instance;
			}
		}
		return null;
	}

	public void enableUI() {
        PRIVATE_root_state.value = true;
    }

    public void disableUI() {
        PRIVATE_root_state.value = false;
    }
}
