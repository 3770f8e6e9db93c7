/*
 * Keeps a tile's world-space markers in step with game state. It shows the disc for the tile's
 * team, chooses between the troop-count and ID labels depending on level-editor mode, and sets the
 * root state from the local team's sight. Every trigger leads to the same full recompute: a change
 * to this tile's capital or blizzard flag, any tile's team ID, or any team's alliances or
 * technologies.
 */
using Godot;

[ScriptPath("res://SBMFR/Tile/SBMFR_Tile_WorldSpaceCanvasManager.cs")]
public partial class SBMFR_Tile_WorldSpaceCanvasManager : Node
{
    [Export] private bool debugging;
    [Export] private SBMFR_Tile my_Tile;
    [Export] private ObservableBool PRIVATE_root_state;
    [Export] private Label3D n_troops_Text;
    [Export] private Label3D id_Text;
    [Export] private Node disc_root;

    public override void _EnterTree()
    {
        my_Tile.has_capital.OnUpdate += a => updateVisuals();
        my_Tile.has_blizard.OnUpdate += a => updateVisuals();
        // These static events fire for every tile or team, so each manager redraws on any change
        // and ignores the argument.
        SBMFR_Tile.OnVariableUpdate_my_Team_ID_STATIC += EventReceiver_OnVariableUpdate_my_Team_ID_STATIC;
        SBMFR_Team.OnVariableUpdate_alliance_string_STATIC += EventReceiver_OnVariableUpdate_alliance_string_STATIC;
        SBMFR_Team.OnVariableUpdate_purchased_technologies_STATIC += EventReceiver_OnVariableUpdate_purchased_technologies_STATIC;
    }
    public override void _ExitTree()
    {
        SBMFR_Tile.OnVariableUpdate_my_Team_ID_STATIC -= EventReceiver_OnVariableUpdate_my_Team_ID_STATIC;
        SBMFR_Team.OnVariableUpdate_alliance_string_STATIC -= EventReceiver_OnVariableUpdate_alliance_string_STATIC;
        SBMFR_Team.OnVariableUpdate_purchased_technologies_STATIC -= EventReceiver_OnVariableUpdate_purchased_technologies_STATIC;
    }

    public override void _Ready()
    {
        updateVisuals();
    }

    private void EventReceiver_OnVariableUpdate_purchased_technologies_STATIC(SBMFR_Team _Team) {updateVisuals();}
    private void EventReceiver_OnVariableUpdate_my_Team_ID_STATIC(SBMFR_Tile _Tile) { updateVisuals(); }
    private void EventReceiver_OnVariableUpdate_alliance_string_STATIC(SBMFR_Team _Team) { updateVisuals(); }

    private void updateVisuals()
    {
        // Root state defaults to true, and stays true in editor mode or when there is no local
        // team.
        PRIVATE_root_state.value = true;
        foreach (Node child in disc_root.GetChildren())
        {
            ((Node3D)child).Visible = false;
        }
        // Discs are matched to teams by child index, so team ID 2 shows the third child, but only
        // if at least three children exist. ID -1 and capital tiles show no disc.
        if (my_Tile.my_Team_ID.value != -1 && !my_Tile.has_capital.value && disc_root.GetChildCount() > my_Tile.my_Team_ID.value)
        {
            ((Node3D)disc_root.GetChild(my_Tile.my_Team_ID.value)).Visible = true;
        }
        // In editor mode only the ID label shows, and the sight check below is skipped.
        bool bool_is_level_editor = SBMFR_LevelEditor.instance.is_enabled;
        bool bool_is_blizzard_tile = my_Tile.has_blizard;
        n_troops_Text.Visible = !bool_is_level_editor && !bool_is_blizzard_tile;
        id_Text.Visible = bool_is_level_editor;
        if (bool_is_level_editor) { return; }
        SBMFR_Team _Team = SBMFR_Team.local_Team;
        if (_Team != null)
        {
            // Hides the tile's root when the local team cannot see it.
            PRIVATE_root_state.value = _Team.hasSight(my_Tile);
        }
    }
}
