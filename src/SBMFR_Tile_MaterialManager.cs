/*
 * Picks the material override for one tile's mesh and reapplies it whenever the tile, any team,
 * any bonus, a level-editor selection or the show-bonuses flag changes. Handlers are attached in
 * _EnterTree, most are detached again in _ExitTree, and _Ready runs the first pass. Every handler
 * ignores its argument and recomputes the whole material through updateMaterial. That method
 * branches on whether the level editor is enabled, using editor highlighting in one case and team,
 * weather, sight and bonus rules in the other.
 */
using Godot;
using System;
using System.Linq;

public partial class SBMFR_Tile_MaterialManager: Node{
    //declarations

    private Material fow_Material
    {
        // Read from SBMFR.instance on each access rather than cached, so the next update picks up
        // whatever material the singleton holds then.
        get { return SBMFR.instance.fow_Material; }
    }
    private Material blizard_Material
    {
        get { return SBMFR.instance.blizard_Material; }
    }
    
    private Material neutral_Team_Material
    {
        get { return SBMFR.instance.neutral_Team_Material; }
    }

    /// <summary>
    /// Scans every bonus on each access and returns the first whose tile ID list contains this
    /// tile's ID, or null when none does. If a tile is listed in several bonuses, the order of
    /// all_instances decides which one wins.
    /// </summary>
    private SBMFR_Bonus my_Bonus
    {
        get
        {
            // Find the bonus this tile belongs to
            foreach (SBMFR_Bonus bonus in SBMFR_Bonus.all_instances)
            {
                if (bonus.my_Tile_IDs.Contains((int)my_Tile.ID))
                {
                    return bonus; // Return the bonus this tile belongs to
                }
            }
            return null; // This tile belongs to no bonus
        }
    }

    // export

    [Export] private bool debugging;
    /// <summary>
    /// Must be assigned in the inspector: _EnterTree dereferences it immediately, and the ID and
    /// observables read in every update come from it.
    /// </summary>
    [Export] private SBMFR_Tile my_Tile;
    /// <summary>
    /// The mesh whose MaterialOverride is written on every update.
    /// </summary>
    [Export] private MeshInstance3D PRIVATE_my_MeshInstance3D;

    public override void _EnterTree(){
        // Changes to this tile's own team or blizzard flag trigger a recompute; the new value
        // passed in is ignored because updateMaterial rereads everything.
        my_Tile.my_Team_ID.OnUpdate += (a) =>
        {
            updateMaterial();
        };
        my_Tile.has_blizard.OnUpdate += (a) =>
        {
            updateMaterial();
        };
        // These static events fire for any tile, team or bonus, not just this one. Every tile
        // manager therefore recomputes, because sight, graph connections and bonus membership can
        // depend on other objects.
        SBMFR_Tile.OnVariableUpdate_my_Team_ID_STATIC += EventReceiver_OnVariableUpdate_my_Team_ID_STATIC;
        SBMFR_Tile.OnVariableUpdate_non_portal_connection_IDs_STATIC += EventReceiver_OnVariableUpdate_non_portal_connection_IDs_STATIC;
        SBMFR_LevelEditor_EditTileMode.OnVariableUpdate_selected_Tile += EventReceiver_OnVariableUpdate_selected_Tile;
        SBMFR_LevelEditor_BonusMode.OnVariableUpdate_selected_bonus += EventReceiver_OnVariableUpdate_selected_bonus;
        SBMFR_LevelEditor_GraphMode.OnVariableUpdate_selected_Tile += GraphModeEventReceiver_OnVariableUpdate_selected_Tile;
        SBMFR_Bonus.OnVariableUpdate_my_Tile_IDs_STATIC += BonusEventReceiver_OnVariableUpdate_my_Tile_IDs_STATIC;
        SBMFR_MainGameVariables.instance.show_bonuses.OnUpdate += EventReceiver_OnVariableUpdate_show_bonuses;
        SBMFR_Team.OnVariableUpdate_alliance_string_STATIC += EventReceiver_OnVariableUpdate_alliance_string_STATIC;
        SBMFR_Team.OnVariableUpdate_purchased_technologies_STATIC += EventReceiver_OnVariableUpdate_purchased_technologies_STATIC;
        
    }
    public override void _ExitTree(){
        SBMFR_Tile.OnVariableUpdate_my_Team_ID_STATIC -= EventReceiver_OnVariableUpdate_my_Team_ID_STATIC;
        SBMFR_Tile.OnVariableUpdate_non_portal_connection_IDs_STATIC -= EventReceiver_OnVariableUpdate_non_portal_connection_IDs_STATIC;
        SBMFR_LevelEditor_EditTileMode.OnVariableUpdate_selected_Tile -= EventReceiver_OnVariableUpdate_selected_Tile;
        SBMFR_LevelEditor_BonusMode.OnVariableUpdate_selected_bonus -= EventReceiver_OnVariableUpdate_selected_bonus;
        SBMFR_LevelEditor_GraphMode.OnVariableUpdate_selected_Tile -= GraphModeEventReceiver_OnVariableUpdate_selected_Tile;
        SBMFR_Bonus.OnVariableUpdate_my_Tile_IDs_STATIC -= BonusEventReceiver_OnVariableUpdate_my_Tile_IDs_STATIC;
        SBMFR_MainGameVariables.instance.show_bonuses.OnUpdate -= EventReceiver_OnVariableUpdate_show_bonuses;
        SBMFR_Team.OnVariableUpdate_alliance_string_STATIC -= EventReceiver_OnVariableUpdate_alliance_string_STATIC;
        SBMFR_Team.OnVariableUpdate_purchased_technologies_STATIC -= EventReceiver_OnVariableUpdate_purchased_technologies_STATIC;
    }

    public override void _Ready(){
        updateMaterial();
    }

    // event receivers

    private void EventReceiver_OnVariableUpdate_purchased_technologies_STATIC(SBMFR_Team _Team){
        updateMaterial();
    }

    private void EventReceiver_OnVariableUpdate_alliance_string_STATIC(SBMFR_Team _Team){
        updateMaterial();
    }

    private void EventReceiver_OnVariableUpdate_my_Team_ID_STATIC(SBMFR_Tile _Tile){
        updateMaterial();
    }
    private void EventReceiver_OnVariableUpdate_non_portal_connection_IDs_STATIC(SBMFR_Tile _Tile){
        // Connections only affect the graph-mode red highlight, so outside the editor the change
        // has no visible effect here.
        if (SBMFR_LevelEditor.instance.is_enabled){
            updateMaterial();
        }
    }

    private void EventReceiver_OnVariableUpdate_selected_Tile(SBMFR_Tile _Tile){
        updateMaterial();
    }

    private void BonusEventReceiver_OnVariableUpdate_my_Tile_IDs_STATIC(SBMFR_Bonus _Bonus){
        updateMaterial();
    }

    private void EventReceiver_OnVariableUpdate_selected_bonus(SBMFR_Bonus _new_value){
        updateMaterial();
    }

    private void GraphModeEventReceiver_OnVariableUpdate_selected_Tile(SBMFR_Tile _Tile){
        updateMaterial();
    }

    private void EventReceiver_OnVariableUpdate_show_bonuses(ObservableBool _show_bonuses){
        updateMaterial();
    }
    
    // functions

    private Material updateMaterialInLevelEditorCase(){
        // Later checks override earlier ones: bonus mode first, then the edit-tile selection, then
        // graph mode. For example, a tile inside the selected bonus that is also a connection of
        // the graph-selected tile ends up red. A null result clears the override.
        Material material_to_set = null;

        // set the material to white if this is a part of the selected level editor Bonus
        SBMFR_Bonus selected_bonus = SBMFR_LevelEditor_BonusMode.instance.selected_bonus;
        if (selected_bonus != null){
            if ( selected_bonus.my_Tile_IDs.Contains((int)my_Tile.ID) ){
                if ( debugging ){ GlobalFunctions.print("this.my_Tile is part of the bonus... setting to white", this); }
                material_to_set = PrototypingAssets_Materials.white;
            }
            else{
                if ( debugging ){ GlobalFunctions.print("this.my_Tile is not part of the bonus... setting to null", this); }
                material_to_set = null;
            }
        }
        // Applies even when the bonus check above chose null, so the tile being edited stays
        // white.
        if (SBMFR_LevelEditor_EditTileMode.instance.selected_Tile == my_Tile){
            material_to_set = PrototypingAssets_Materials.white;
        }

        // GRAPH MODE: WHITE IF THIS IS the selected Tile... RED if this is a connection
        SBMFR_Tile selected_Tile = SBMFR_LevelEditor_GraphMode.instance.selected_Tile;
        if ( selected_Tile != null ){
            if (selected_Tile == my_Tile){ // if this is the selected Tile
                material_to_set = PrototypingAssets_Materials.white; // set this to WHITE
            }
            else if( selected_Tile.non_portal_connection_IDs.Contains( (int)my_Tile.ID ) ){ // if this is a connection
                material_to_set = PrototypingAssets_Materials.red; // set this to RED
            }
        }

        return material_to_set;
    }

    /// <summary>
    /// Precedence rises from team colour to blizzard, then fog of war, then bonus display. For
    /// example, a blizzard tile the local team cannot see gets the fow material. If show_bonuses is
    /// on and the tile belongs to a bonus, the bonus material replaces even that.
    /// </summary>
    private Material updateMaterialInMainGameCase(){
        Material material_to_set = null;

        // set material based on my Team
        if (my_Tile.my_Team_ID.value != -1){ material_to_set = SBMFR.instance.team_materials[my_Tile.my_Team_ID.value]; }
        else{ material_to_set = neutral_Team_Material; }

        // override with blizard or fow Material
        if ( my_Tile.has_blizard ){ material_to_set = blizard_Material; }
        // With no local team there is no viewpoint, so no tile is fogged.
        if (SBMFR_Team.local_Team != null){
            if ( !SBMFR_Team.local_Team.hasSight(my_Tile) ){ material_to_set = fow_Material; }
        }

        // bonuses in the main game
        if ( SBMFR_MainGameVariables.instance.show_bonuses ){
            // Each use of my_Bonus repeats the full scan of all bonuses.
            if ( my_Bonus != null){
                material_to_set = my_Bonus.show_bonuses_Material;
            }
        }

        return material_to_set;
    }

    /// <summary>
    /// Single entry point for every handler. It computes the whole material again instead of
    /// patching the previous one, so the result does not depend on which event fired or in what
    /// order.
    /// </summary>
    private void updateMaterial(){
        // print this function is working properly
        if ( debugging ){ GlobalFunctions.print("", this); }

        // apply the correct Material to the MeshInstance3D based on the: Team and fow
        Material material_to_set = null;
        // The editor flag is reread on each call, so switching between editor and game takes
        // effect on the next event that reaches this tile.
        if ( SBMFR_LevelEditor.instance.is_enabled ){ material_to_set = updateMaterialInLevelEditorCase(); }
        else{ material_to_set = updateMaterialInMainGameCase(); }

        // apply the selected Material
        this.PRIVATE_my_MeshInstance3D.MaterialOverride = material_to_set;
    }
}
