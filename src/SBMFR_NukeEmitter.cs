/*
 * Turns each use of a nuke item into a nuke that falls on the chosen tile; uses of other items are
 * ignored.
 */
using Godot;

public partial class SBMFR_NukeEmitter : Node
{

    #region "references"
        PackedScene nuke_prefab {get => SBMFR_Resources.nuke_prefab;}
    #endregion

    public override void _EnterTree(){
        SBMFR_Team.OnuseItem += EventReceiver_OnuseItem;
    }

    public override void _ExitTree(){
        SBMFR_Team.OnuseItem -= EventReceiver_OnuseItem;
    }

    private void EventReceiver_OnuseItem(SBMFR_Team.EventInfo_OnuseItem _EventInfo){
        if (_EventInfo.item_type != SBMFR.item_type_nuke) {return;}
        // a nuke over the tile, which falls onto it and explodes
        var nuke = nuke_prefab.Instantiate() as SBMFR_NukePrefab;
        AddChild(nuke);
        // Set after AddChild, because the setter places the nuke through GlobalPosition, which
        // needs the node in the tree.
        nuke.target_Tile = _EventInfo.Tile;
    }
}
