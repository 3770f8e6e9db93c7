/*
 * Drives the equipped-item panel for one player. Three events feed into refreshUI, which rebuilds
 * the whole panel from the player's current state: the equipped item's own update and the static
 * item-target and purchased-items events. The root state is on when the equipped item string is
 * non-empty, and stage-two elements show while an item target exists. A label shows how many of
 * the equipped item the player's team has purchased. The buttons pass use and cancel to the
 * player.
 */
using Godot;
using Godot.Collections;
using System;

public partial class SBMFR_HumanPlayer_EquippedItemUI : Node
{
    [Export] private bool debugging;
    [Export] SBMFR_HumanPlayer my_Player;
    [Export] ObservableBool PRIVATE_root_state;
    [Export] Array<CanvasItem> stage_2_elements = new Array<CanvasItem>(){};
    [Export] Label current_quantity_Text;
    
    /// <summary>
    /// Reads my_Player.equipped_item on each access, so subscribing and unsubscribing act on
    /// whatever object it holds at that moment.
    /// </summary>
    private ObservableString equipped_item => my_Player.equipped_item;
    public override void _EnterTree()
    {
        equipped_item.OnUpdate += EventReceiver_OnVariableUpdate_equipped_item;
        SBMFR_HumanPlayer.OnVariableUpdate_item_target_STATIC += EventReceiver_OnVariableUpdate_item_target_STATIC;
        SBMFR_Team.OnVariableUpdate_purchased_items_STATIC += EventReceiver_OnVariableUpdate_purchased_items_STATIC;
    }
    public override void _ExitTree()
    {
        equipped_item.OnUpdate -= EventReceiver_OnVariableUpdate_equipped_item;
        SBMFR_HumanPlayer.OnVariableUpdate_item_target_STATIC -= EventReceiver_OnVariableUpdate_item_target_STATIC;
        SBMFR_Team.OnVariableUpdate_purchased_items_STATIC -= EventReceiver_OnVariableUpdate_purchased_items_STATIC;
    }
    private void refreshUI() 
    {
        // Recomputes every part from current state, so event order does not change the outcome.
        PRIVATE_root_state.value = (string)equipped_item != "";
        foreach(CanvasItem node in stage_2_elements)
            node.Visible = my_Player.item_target != null;
        // With no team yet, the quantity shows "0" and the count is skipped.
        if(my_Player.my_Team == null)
        {
            current_quantity_Text.Text = "0";
            return;
        }
        current_quantity_Text.Text = my_Player.my_Team.purchased_items.CountOf(equipped_item).ToString() ;
        
    }
    /// <summary>
    /// Not filtered by team: refreshUI always reads this player's own team, so an update from
    /// another team just redraws the same values.
    /// </summary>
    private void EventReceiver_OnVariableUpdate_purchased_items_STATIC(SBMFR_Team _Team) => refreshUI();
    private void EventReceiver_OnVariableUpdate_equipped_item(ObservableString _equipped_item) => refreshUI();
    private void EventReceiver_OnVariableUpdate_item_target_STATIC(SBMFR_HumanPlayer _Player) 
    {
        // The static event fires for every player, so only this panel's player triggers a refresh.
        if(_Player != my_Player)
            return;
        refreshUI();
    }
    public void EventReceiver_OnconfirmButtonPressed() 
    {
        // Logging runs only when the debugging flag is set.
        if(debugging)
            GlobalFunctions.print("confirm button pressed! calling clientSideUseItem!...", this);
        my_Player.clientSideUseItem();
    }
    public void EventReceiver_OncancelButtonPressed() 
    {
        if(debugging)
            GlobalFunctions.print("cancel button pressed... great! we are calling clientSideCancel", this);
        my_Player.clientSideCancel();
    }
}
