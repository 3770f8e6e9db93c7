using Godot;
using System;
using System.Collections.Generic;

/// <summary>
/// A team's shop: an item UI for each item of SBMFR.all_ItemData with how many the team holds and its
/// price. Purchase asks the server through the local player; equip picks the item the player uses next.
/// </summary>
public partial class SBMFR_Team_ShopUI : Node
{
	public static List<SBMFR_Team_ShopUI> all_instances = new();
	public static SBMFR_Team_ShopUI GET_shopUI(SBMFR_Team _Team)
	{
		foreach (SBMFR_Team_ShopUI shopUI in all_instances)
		{
			if (shopUI.my_Team == _Team) { return shopUI; }
		}
		return null;
	}

	[Export] private bool debugging;
	[Export] private ObservableBool PRIVATE_root_state;
	[Export] private SBMFR_Team my_Team;
	[Export] private CanvasGroup root;
	[Export] private Label shop_credits_Text;
	[Export] private PackedScene item_prefab;

	private List<SBMFR_Team_ShopUI_ItemUI> instantiated_uis = new();

	public static event Action<SBMFR_Team> OnExchangeTroopsForShopCreditsButtonPressed;
	public static event Action<SBMFR_Team> OnExchangeCreditsForTroopsButtonPressed;

	public override void _EnterTree()
	{
		all_instances.Add(this);
		// The quantities, prices and credits are redrawn when the panel opens and when they change.
		PRIVATE_root_state.OnUpdate_true += (_) => refreshUI();
		my_Team.purchased_items.OnUpdate += (_) => refreshUI();
		my_Team.shop_prices_string.OnUpdate += (_) => refreshUI();
		my_Team.shop_credits.OnUpdate += (_) => refreshUI();
	}
	public override void _ExitTree()
	{
		all_instances.Remove(this);
	}

	/// <summary>
	/// The item UIs are made once, one per item in the order of all_ItemData, then only their numbers change.
	/// </summary>
	private void refreshUI()
	{
		if (!PRIVATE_root_state.value) { return; }
		if (instantiated_uis.Count != SBMFR.instance.all_ItemData.Count)
		{
			foreach (SBMFR_Team_ShopUI_ItemUI ui in instantiated_uis) { GlobalFunctions.destroyNode(ui); }
			instantiated_uis.Clear();
			for (int i = 0; i < SBMFR.instance.all_ItemData.Count; i++)
			{
				SBMFR_Team_ShopUI_ItemUI item_ui = (SBMFR_Team_ShopUI_ItemUI)item_prefab.Instantiate();
				root.AddChild(item_ui);
				item_ui.my_Team = my_Team;
				item_ui.item_index = i;
				item_ui.Position = new Vector2(60 + 200 * (i % 4), 153 * (i / 4));
				instantiated_uis.Add(item_ui);
			}
		}
		for (int i = 0; i < instantiated_uis.Count; i++)
		{
			string item_type = SBMFR.instance.all_ItemData[i].item_name;
			instantiated_uis[i].current_quantity = my_Team.purchased_items.CountOf(item_type);
			instantiated_uis[i].current_price = my_Team.GET_shopPrice(item_type);
		}
		shop_credits_Text.Text = my_Team.shop_credits.value.ToString();
	}

	public void enableUI() { PRIVATE_root_state.value = true; }
	public void disableUI() { PRIVATE_root_state.value = false; }

	public void EventReceiver_OncloseButtonPressed()
	{
		disableUI();
		SBMFR_MainGameUI.instance.enableUI();
	}

	public void EventReceiver_OnpurchaseButtonPressed(string _item_type)
	{
		if (debugging) { GlobalFunctions.print("purchase button pressed _item_type = " + _item_type, this); }
		SBMFR_HumanPlayer.local_player.clientSidePurchaseItem(_item_type);
	}

	public void EventReceiver_OnExchangeTroopsForShopCreditsButtonPressed()
	{
		if (debugging) { GlobalFunctions.print("exchange troops for shop credits button pressed!", this); }
		OnExchangeTroopsForShopCreditsButtonPressed?.Invoke(my_Team);
	}

	public void EventReceiver_OnExchangeCreditsForTroopsButtonPressed()
	{
		if (debugging) { GlobalFunctions.print("exchange credits for troops button pressed!", this); }
		OnExchangeCreditsForTroopsButtonPressed?.Invoke(my_Team);
	}

	/// <summary>
	/// The equipped item is used on the board, so the shop closes to show it.
	/// </summary>
	public void EventReceiver_OnequipButtonPressed(string _item_type)
	{
		if (debugging) { GlobalFunctions.print("equip button pressed _item_type = " + _item_type, this); }
		SBMFR_HumanPlayer.local_player.equipped_item.value = _item_type;
		EventReceiver_OncloseButtonPressed();
	}
}
