using Godot;
using System.Collections.Generic;

public partial class SBMFR_ArrowEmitter : Node
{

    #region "references"
        PackedScene arrow_prefab {get => SBMFR_Resources.arrow_prefab;}
    #endregion

    public override void _EnterTree(){
        // Static event, so the subscription must be undone in _ExitTree or the event keeps calling
        // a freed node.
        SBMFR_Team.Onfortify += EventReceiver_OnFortify;
    }

    public override void _ExitTree(){
        SBMFR_Team.Onfortify -= EventReceiver_OnFortify;
    }

    private SBMFR_Arrow createArrow(SBMFR_Tile _from, SBMFR_Tile _to){
        // create arrow
        Node arrow_cover = arrow_prefab.Instantiate();
        var arrow = GlobalFunctions.GetComponent<SBMFR_Arrow>(arrow_cover);
        AddChild(arrow);
        // hook it up
        arrow.start_Tile = _from;
        arrow.end_Tile = _to;
        return arrow;
    }

    private void EventReceiver_OnFortify(SBMFR_Team.EventInfo_Onfortify _EventInfo){
        // Arrows are only drawn for forward play, not when the replay is stepping backward.
        if (SBMFR_ReplaySystem.instance.step_backward_flag.value) {return;}
        // first, find the path
        var start = (SBMFR_Tile)PrototypingAssets_Tile.GET_Tile(_EventInfo.fortify_start_ID);
        var destination = (SBMFR_Tile)PrototypingAssets_Tile.GET_Tile(_EventInfo.fortify_target_ID);
        List<SBMFR_Tile> path = start.my_Team.findPath(start, destination);
        if (path==null || path.Count==0){return;}
        // if we are the local player, then we need to make sure we can see the path
        SBMFR_Team local_player = SBMFR_Team.local_Team;
        // next, create an arrow for each step in the path
        for (int i=0; i<path.Count-1; i++){
            // check if we're e.g. watching this
            if (local_player!=null){
                var show_this_start = local_player.hasSight(path[i]);
                var show_this_end = local_player.hasSight(path[i+1]);
                // A step is drawn only if the local team sees both of its tiles; with no local
                // team every step is drawn.
                if (!show_this_start || !show_this_end){continue;}
            }
            createArrow(path[i], path[i+1]);
        }
    }
}
