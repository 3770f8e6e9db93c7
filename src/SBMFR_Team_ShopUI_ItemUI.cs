/*
 * Drives one shop item's UI: assigning item_index fetches that item's data from the global item
 * list and sets the button icon, the quantity and price setters write their labels, and both
 * button callbacks pass the item's name to the team's shop UI.
 */
using Godot;

public partial class SBMFR_Team_ShopUI_ItemUI : Node2D
{
	public SBMFR_Team my_Team;

	/// <summary>
	/// Backing fields; write through the properties so the labels stay in step.
	/// </summary>
	private int PRIVATE_current_quantity;
	private int PRIVATE_current_price;
	private int PRIVATE_item_index;

	#region exports

	[Export] private Label item_name_Label;
	[Export] private TextureButton my_TextureButton;
	[Export] private Label current_quantity_Label;
	[Export] private Label current_price_Label;

	#endregion
	#region related data

	/// <summary>
	/// Looked up on each access, so item_index must be a valid index into all_ItemData before this
	/// is read.
	/// </summary>
	private SBMFR_ItemData my_ItemData { get { return SBMFR.instance.all_ItemData[item_index]; } }
	private string item_type { get { return my_ItemData.item_name; } }

	#endregion
	#region dynamic config

	public int item_index
	{
		get { return PRIVATE_item_index; }
		set 
		{
			PRIVATE_item_index = value;
			my_TextureButton.TextureNormal = my_ItemData.icon;
		}
	}
	public int current_quantity
	{
		get { return PRIVATE_current_quantity; }
		set
		{
			PRIVATE_current_quantity = value;
			current_quantity_Label.Text = value.ToString();
		}
	}
	public int current_price
	{
		get { return PRIVATE_current_price; }
		set
		{
			PRIVATE_current_price = value;
			current_price_Label.Text = value.ToString();
		}
	}

	#endregion
	#region callbacks

	public void EventReceiver_OnEquipButtonPressed()
	{
		// my_Team must be set before any press, since it selects which shop UI receives the event.
		SBMFR_Team_ShopUI.GET_shopUI(my_Team).EventReceiver_OnequipButtonPressed(item_type);
	}

	public void EventReceiver_OnPurchaseButtonPressed()
	{
		SBMFR_Team_ShopUI.GET_shopUI(my_Team).EventReceiver_OnpurchaseButtonPressed(item_type);
	}

	#endregion
}
