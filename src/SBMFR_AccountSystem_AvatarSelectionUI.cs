/*
 * Shows one page of avatar buttons built from the shared avatar texture list and rebuilds that
 * page whenever the root state flag is set true or the page index changes. Pressing a button
 * stores its avatar index on the account system, then closes this menu and re-enables the account
 * UI. The handlers are attached in _EnterTree, so both observables must be assigned before the
 * node enters the tree.
 */
using Godot;
using Godot.Collections;
using System;

public partial class SBMFR_AccountSystem_AvatarSelectionUI : Node
{
    public static SBMFR_AccountSystem_AvatarSelectionUI instance;

    /// <summary>
    /// Buttons per page, filled as 6 rows of 14 columns.
    /// </summary>
    private const int AVATAR_MENU_ITEMS = 84;
    
    [Export] private ObservableBool PRIVATE_root_state;
    [Export] private ObservableInt PRIVATE_menu_index;
    [Export] private Vector2 button_start_point = new Vector2(120f,0f);
    private Array<Texture2D> player_avatars => SBMFR.instance.player_avatars;
    [Export] private PackedScene button_scene;
    private Array<TextureButton> instantiated_buttons = new Array<TextureButton>();
    [Export] private CanvasGroup root;

    public override void _EnterTree()
    {
        instance = this;
        PRIVATE_root_state.OnUpdate_true += (a) => { updateUI(); };
        PRIVATE_menu_index.OnUpdate += (a) => { updateUI(); };
    }

    public void enableUI()
    {
        PRIVATE_root_state.value = true;
    }

    public void EventReceiver_OncloseButtonPressed()
    {
        PRIVATE_root_state.value = false;
        SBMFR_AccountSystem.instance.enableUI();
    }

    private void EventReceiver_OnAvatarButtonPressed(int _index)
    {
        SBMFR_AccountSystem.instance.SET_avatar_index(_index);
        // A pick also closes the menu, returning to the account UI.
        EventReceiver_OncloseButtonPressed();
    }

    private void updateUI()
    {
        // The old page's buttons are destroyed first so a rebuild doesn't stack duplicates.
        foreach(TextureButton _button in instantiated_buttons)
        {
            GlobalFunctions.destroyNode(_button);
        }
        instantiated_buttons.Clear();

        // The page end is capped at the list size; with 100 avatars, page 1 gives min(100, 168) =
        // 100, so slots 84 to 99 are built.
        int clampedMenuSize = Math.Min(player_avatars.Count,AVATAR_MENU_ITEMS * ((int)PRIVATE_menu_index+1));
        for(int i = ((int)PRIVATE_menu_index * AVATAR_MENU_ITEMS); i < clampedMenuSize; i++)
        {
            TextureButton _instantiatedButton = (TextureButton)button_scene.Instantiate();
            _instantiatedButton.TextureNormal = player_avatars[i];
            _instantiatedButton.Size = new Vector2(120,180);
            // This per-iteration copy gives each handler its own index instead of the shared loop
            // variable.
            int _avatarIndex = i;
            _instantiatedButton.Pressed += () => {
                EventReceiver_OnAvatarButtonPressed(_avatarIndex);
            };
            instantiated_buttons.Add(_instantiatedButton);

            float width = _instantiatedButton.Size.X;
            int _slotIndex = i % AVATAR_MENU_ITEMS;
            // Slot 20 lands in column 6, row 1, at (720, 180) from the start point.
            _instantiatedButton.Position = button_start_point + new Vector2(width * (_slotIndex % 14),180*(_slotIndex / 14));
            root.AddChild(_instantiatedButton);
        }
    }
}
