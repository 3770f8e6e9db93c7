/*
 * Shows one technology in the shop panel. Its index selects the entry in the global technology
 * list, and its purchase button reports that entry's name back to its team's panel.
 */
using Godot;

public partial class SBMFR_TechnologyUI_TechnologyItem : Node2D {
	private int PRIVATE_technology_index;
    public int technology_index {
        get { 
            return PRIVATE_technology_index;
        }
        set { 
            PRIVATE_technology_index = value;
            // Setting the index immediately loads the icon, so the entry must exist and
            // my_TextureRect must already be assigned.
            my_TextureRect.Texture = my_TechnologyData.icon;
        } 
    }

    private int PRIVATE_current_price;
	public int current_price {
        get { 
            return PRIVATE_current_price;
        }
        set { 
            PRIVATE_current_price = value; 
            // The label is updated on every assignment, so it always shows the last price set.
            current_price_Label.Text = value.ToString();
        } 
    }

    private SBMFR_TechnologyData my_TechnologyData { get {
        return SBMFR.instance.all_TechnologyData[technology_index];
    } }
    public SBMFR_Team my_Team;

    [Export] private TextureRect my_TextureRect;
    [Export] private Label current_price_Label;

    private void EventReceiver_OnPurchaseButtonPressed() {
        // The press is routed through the team's registered panel, which then raises the shared
        // purchase event.
        SBMFR_Team_TechnologyUI.GET_TechnologyUI(my_Team).EventReceiver_OnPurchaseTechnologyButtonPressed(my_TechnologyData.tech_name);
    }
}
