/*
 * Shows floating troop-count text over one tile when team events touch it. Static team events are
 * subscribed on entering the tree and dropped on exit. Each handler filters for its own tile,
 * skips replay back-steps and tiles the local team cannot see, then passes a signed number to
 * instantiateText. That method spawns a text scene placed and scaled from the tile's UI values.
 */
using Godot;
using static GlobalFunctions;


public partial class SBMFR_Tile_TextEmitter : Node
{
    /// <summary>
    /// Every handler compares against this tile, and instantiateText reads its UI position and
    /// scale, so it must be assigned.
    /// </summary>
    [Export] SBMFR_Tile my_Tile;

    // EVENT SUBSCRIPTION
    public static bool is_stepping_back{ get{return SBMFR_ReplaySystem.instance != null && SBMFR_ReplaySystem.instance.step_backward_flag.value == true;}}

    public override void _EnterTree()
    {
        SBMFR_Team.Ondeploy += this.EventReceiver_Ondeploy;
        SBMFR_Team.Onattack += this.EventReceiver_Onattack;
        SBMFR_Team.Oncapture += this.EventReceiver_Oncapture;
        SBMFR_Team.Onfortify += this.EventReceiver_OnFortify;
    }

    /// <summary>
    /// Unsubscribing matters because the events are static: without it a removed emitter would stay
    /// referenced and keep being called.
    /// </summary>
    public override void _ExitTree()
    {
            SBMFR_Team.Ondeploy -= this.EventReceiver_Ondeploy;
            SBMFR_Team.Onattack -= this.EventReceiver_Onattack;
            SBMFR_Team.Oncapture -= this.EventReceiver_Oncapture;
            SBMFR_Team.Onfortify -= this.EventReceiver_OnFortify;
    }



    // EVENT_RECEIVERS
    private void EventReceiver_Ondeploy(SBMFR_Team.EventInfo_Ondeploy _EventInfo)
    {
        if( is_stepping_back == true ){ return;}
        if( _EventInfo.tile != this.my_Tile){ return;}

        SBMFR_Team localTeam = SBMFR_Team.local_Team;
        // With no local team every event is shown; otherwise only tiles the local team has sight
        // of get text, and the same test repeats in every handler.
        if( localTeam != null && localTeam.hasSight(this.my_Tile) == false ){return;}

        instantiateText("+" + _EventInfo.n_troops.ToString());
    }

    private void EventReceiver_Onattack(SBMFR_Team.EventInfo_Onattack _EventInfo)
    {
        if( is_stepping_back == true ){ return;}
        // A tile that is both start and target takes the attacker branch only; zero deaths produce
        // no text.
        if( _EventInfo.attack_start != this.my_Tile && _EventInfo.attack_target != my_Tile){ return; }

        // ** NOTE: ATTACKER LOSSES
        if( _EventInfo.attack_start == this.my_Tile )
        {
            SBMFR_Team localTeam = SBMFR_Team.local_Team;
            if( localTeam != null && localTeam.hasSight(this.my_Tile) == false ){return;}

            int troops_lost = _EventInfo.attacker_deaths;
            if( troops_lost > 0)
            {
                string text = "-" + troops_lost.ToString();
                instantiateText(text);
            }
        }
        // ** NOTE: DEFENDER LOSSES
        else
        {
            SBMFR_Team localTeam = SBMFR_Team.local_Team;
            if( localTeam != null && localTeam.hasSight(this.my_Tile) == false ){return;}
            
            int troops_lost = _EventInfo.defender_deaths;
            if( troops_lost > 0)
            {
                string text = "-" + troops_lost.ToString();
                instantiateText(text);
            }
        }
    }

    private void EventReceiver_Oncapture(SBMFR_Team.EventInfo_Oncapture _EventInfo)
    {
        if( is_stepping_back == true ){return;}

        // a: send from
        if( _EventInfo.capture_start == this.my_Tile )
        {
            // Both branches can run for one event, each emitting its own text, and since they
            // share the same sight test a hidden tile gets neither.
            SBMFR_Team localTeam = SBMFR_Team.local_Team;
            if( localTeam != null && localTeam.hasSight(this.my_Tile) == false ){return;}

            instantiateText("-" + _EventInfo.n_troops.ToString());
        }
        // b: send to
        if( _EventInfo.Tile == this.my_Tile )
        {
            SBMFR_Team localTeam = SBMFR_Team.local_Team;
            if( localTeam != null && localTeam.hasSight(this.my_Tile) == false ){return;}

            instantiateText("+" + _EventInfo.n_troops.ToString());
        }
    }

    private void EventReceiver_OnFortify(SBMFR_Team.EventInfo_Onfortify _EventInfo)
    {
        // Unlike the other handlers, fortify events identify tiles by ID value rather than by tile
        // reference.
        if( is_stepping_back == true ){ return;}

        // a: send from
        if( _EventInfo.fortify_start_ID == this.my_Tile.ID.value )
        {
            SBMFR_Team localTeam = SBMFR_Team.local_Team;
            if( localTeam != null && localTeam.hasSight(this.my_Tile) == false ){return;}

            instantiateText("-" + _EventInfo.n_troops.ToString());
        }
        // b: send to
        if( _EventInfo.fortify_target_ID == this.my_Tile.ID.value )
        {
            SBMFR_Team localTeam = SBMFR_Team.local_Team;
            if( localTeam != null && localTeam.hasSight(this.my_Tile) == false ){return;}

            instantiateText("+" + _EventInfo.n_troops.ToString());
        }
    }



    // FUNCTIONS
    private void instantiateText(string _text)
    {
        // A new instance is made on every call, so each emitted number is its own child node of
        // this emitter.
        Node3D text = SBMFR_Resources.text_emitter_text.Instantiate() as Node3D;
        this.AddChild(text);
        SBMFR_TileTextEmitterText text_emitter = GetComponent<SBMFR_TileTextEmitterText>(text);
        text_emitter.SET_text(_text);

        // Position and scale are set after AddChild because a global position is resolved against
        // the parent in the scene tree; the one ui_scale_factor, cast to float, is applied to all
        // three axes.
        text.GlobalPosition = this.my_Tile.ui_position;
        text.Scale = new Vector3((float)this.my_Tile.ui_scale_factor, (float)this.my_Tile.ui_scale_factor, (float)this.my_Tile.ui_scale_factor);
    }

    public void testEmit()
    {
        // Sends the literal "test" through the normal spawn path, bypassing the event filters and
        // sight checks.
        this.instantiateText("test");
    }
}
