using System;
using System.Collections.Generic;
using System.Linq;

using Godot;
using Godot.Collections;

public partial class SBMFR_ChatSystem: Node {
    //singleton setup
    public static SBMFR_ChatSystem instance {get; private set;}

    //exports
    [Export] private bool debugging;

    /// <summary>
    /// Button indexes reported by the events are positions in this array, so reordering it changes
    /// what each button sends.
    /// </summary>
    [Export] private Godot.Collections.Array<string> PRIVATE_text_messages = new Godot.Collections.Array<string>();
    public Godot.Collections.Array<string> text_messages {get {return PRIVATE_text_messages;}}
    [Export] private ObservableBool PRIVATE_root_state;
    [Export] private CanvasGroup root;
    [Export] private Godot.Collections.Array<Texture2D> PRIVATE_emote_message = new Godot.Collections.Array<Texture2D>();
    public Godot.Collections.Array<Texture2D> emote_messages {get {return PRIVATE_emote_message;}}
    [Export] private OptionButton chat_target_Dropdown;
    [Export] private ObservableInt PRIVATE_text_message_menu_index;
    [Export] private ObservableInt PRIVATE_emote_message_menu_index;

    [Export] private Vector2 text_message_start_point = new Vector2(0,0);
    [Export] private Vector2 emote_message_start_point = new Vector2(0,0);

    [Export] private PackedScene text_message_button_prefab;
    [Export] private PackedScene emote_message_button_prefab;

    //delegates + events
    public static event Action<int,int> OnTextMessageButtonPressed;    
    /// <summary>
    /// Both events pass the message index first and the target player index second.
    /// </summary>
    public static event Action<int,int> OnEmoteMessageButtonPressed;    

    //dynamic instances of text and emote buttons
    private List<Node> instantiated_button_GameObjects = new List<Node> {};

    /// <summary>
    /// The latest node to enter the tree becomes the shared instance, and any earlier one stops
    /// being reachable through it.
    /// </summary>
    override public void _EnterTree() {
        instance = this;

        // Only the change to true rebuilds the buttons; closing leaves the old buttons in place
        // until the next open or page change.
        PRIVATE_root_state.OnUpdate_true += (ObservableBool a) => {updateUI();};
        // A page change rebuilds both grids, so both index observables must be assigned in the
        // inspector before entering the tree or these lines throw.
        PRIVATE_emote_message_menu_index.OnUpdate += (ObservableInt a) => {updateUI();};
        PRIVATE_text_message_menu_index.OnUpdate += (ObservableInt a) => {updateUI();};
    }

    void updateUI() {
        //first, cleanup
        foreach (var x in instantiated_button_GameObjects) {
            // Every earlier button is destroyed before the rebuild, so pressing twice never stacks
            // duplicates; this list is the only record of them.
            GlobalFunctions.destroyNode(x);
        }
        instantiated_button_GameObjects.Clear();

        //now do the emote message buttons
        for (int i = 0; i < 16; i ++) {
            int row = i%8;
            int col = i/8;

            // Each emote page holds 16 pictures in two rows of 8; page 1, slot 9 gives index 25,
            // placed at column 1, row 1, which is offset (30,30).
            int sprite_index = 16*(int)PRIVATE_emote_message_menu_index+i;

            // Out-of-range slots on the last page are skipped, and a negative page index leaves
            // both grids empty.
            if (sprite_index < PRIVATE_emote_message.Count) {                
                //make a button in the root area
                var new_button = emote_message_button_prefab.Instantiate();
                root.AddChild(new_button);
                var new_button_component = GlobalFunctions.GetComponent<TextureButton>(new_button);

                //set the texture corresponding the message
                new_button_component.TextureNormal = emote_messages[sprite_index];

                //set on action to flip a flag in here
                new_button_component.Pressed += () => EventReceiver_OnpressEmoteMessageButton(sprite_index);

                //set the button position according to the start point! :D                
                ((Control)new_button).Position = emote_message_start_point + new Vector2(30*row, 30*col);

                //finally, add it to the instantiated list :D
                instantiated_button_GameObjects.Add(new_button);
            }
        }

        //now do the text buttons
        for (int i = 0; i < 6; i ++) {            
            // Each page holds 6 text messages, so page 2 covers indexes 12 to 17; slots past the
            // end of text_messages are skipped, leaving the last page short.
            int message_index = 6*(int)PRIVATE_text_message_menu_index+i;

            if (message_index < text_messages.Count) {
                //make a button in the root area
                var new_button = text_message_button_prefab.Instantiate();
                root.AddChild(new_button);

                //set the text on the button according to the message                
                var new_button_component = GlobalFunctions.GetComponent<Godot.Button>(new_button);
                new_button_component.Text = text_messages[message_index];
                new_button_component.Pressed += () =>  EventReceiver_OnpressTextMessageButton(message_index);

                //set the button position according to the start point :D
                new_button_component.Position = text_message_start_point + new Vector2(0,35*i);

                //finally, add it to the instantiated list :D
                instantiated_button_GameObjects.Add(new_button);
            }
        }
    }
    
    //react to ui changes
    public void enableUI() {PRIVATE_root_state.value = true;}
    public void disableUI() {PRIVATE_root_state.value = false;}

    //emit the events
    public void EventReceiver_OncloseButtonPressed() {disableUI(); SBMFR_MainGameUI.instance.enableUI();}
    
    public void EventReceiver_OnpressEmoteMessageButton(int _index) {
        if (debugging) {GlobalFunctions.print("emote button pressed! invoking the event!", this);}

        // The dropdown's first entry maps to -1 and later entries to 0-based player indexes, so
        // listeners must treat -1 as a target that isn't a player.
        int target_username_index = chat_target_Dropdown.Selected-1;
        OnEmoteMessageButtonPressed?.Invoke(_index, target_username_index);
    }

    public void EventReceiver_OnpressTextMessageButton(int _index) {        
        if (debugging) {GlobalFunctions.print("text button pressed! invoking the event!", this);}
        int target_username_index = chat_target_Dropdown.Selected-1;
        OnTextMessageButtonPressed?.Invoke(_index, target_username_index);
    }
}
