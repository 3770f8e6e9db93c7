/*
 * Simulates one disease spreading across tiles. Infected tile IDs and their remaining durations
 * sit in two parallel lists, kept index-aligned by always appending to both together. Each call to
 * step either restarts an eradicated disease on random infectable tiles, or ticks every infected
 * tile down, kills troops there with lethality rolls and spreads to neighbouring tiles with
 * infectivity rolls. Instances sit in the static all_instances list while in the tree, and updates
 * to remaining_durations raise a static refresh event for listeners.
 */
using Godot;
using System.Linq;
using System.Collections.Generic;

public partial class SBMFR_Disease : Node
{
    [Export] private bool debugging;
    [Export] public ObservableClasses_VariableFinder my_VariableFinder;

    /// <summary>
    /// Static so that listeners can subscribe once for every disease; the sender tells them which
    /// one changed.
    /// </summary>
    public static event System.Action<SBMFR_Disease> OnRequireRefresh_STATIC;

	/*
	=====================================================================================================
	VARIABLES
	=====================================================================================================
	*/
    // virulence
    [Export] private ObservableFloat PRIVATE_infectivity; public ObservableFloat infectivity {get{ return PRIVATE_infectivity;}}
    [Export] private ObservableFloat PRIVATE_lethality; public ObservableFloat lethality {get{ return PRIVATE_lethality;}}

    // timing
    [Export] private ObservableInt PRIVATE_duration; public ObservableInt duration {get{ return PRIVATE_duration;}}

    // state
    [Export] private ObservableIntList PRIVATE_my_Tile_IDs; public ObservableIntList my_Tile_IDs {get{ return PRIVATE_my_Tile_IDs;}}
    /// <summary>
    /// Entry i is the countdown for my_Tile_IDs[i]; both lists must grow and clear together or the
    /// pairing breaks.
    /// </summary>
    [Export] private ObservableIntList PRIVATE_remaining_durations; public ObservableIntList remaining_durations {get{ return PRIVATE_remaining_durations;}}
    /// <summary>
    /// Rebuilt by lookup on every access, in my_Tile_IDs order, so index i here matches
    /// remaining_durations[i]; Cast throws if a lookup is not an SBMFR_Tile.
    /// </summary>
    public List<SBMFR_Tile> my_Tiles {get{ return this.my_Tile_IDs.Select(x => PrototypingAssets_Tile.GET_Tile(x)).Cast<SBMFR_Tile>().ToList(); }}

    // restart parameters
    [Export] private ObservableFloat PRIVATE_start_chance; public ObservableFloat start_chance { get { return PRIVATE_start_chance; } }
    [Export] private ObservableInt PRIVATE_start_n_Tiles; public ObservableInt start_n_Tiles { get { return PRIVATE_start_n_Tiles; } }

    // visuals
    [Export] private ObservableString PRIVATE_disease_name; public ObservableString disease_name {get{ return this.PRIVATE_disease_name;}}

	/*
	=====================================================================================================
	COMPUTED VARIABLES
	=====================================================================================================
	*/
    private bool eradicated
    {
        get{
            // An empty list counts as eradicated, and returning early also keeps Max from throwing
            // on an empty sequence.
            if ( this.remaining_durations.Count == 0 ){
                return true;
            }
            // Tiles at zero stay in the lists, so the disease only ends once every countdown has
            // reached zero.
            if ( this.remaining_durations.Max() > 0 )
            {
                return false;
            }
            return true;
        }
    }
	
	/*
	=====================================================================================================
	UTILITY FUNCTIONS
	=====================================================================================================
	*/
	public override void _EnterTree ()
	{
		SBMFR_Disease.all_instances.Add( this );

        this.disease_name.OnUpdate += (ObservableString a) => {
            this.Name = "SBMFR_Disease (" + this.disease_name.value + ")";
        };
        // Any reported change to the countdowns, including each decrement in step, asks listeners
        // to refresh.
        this.remaining_durations.OnUpdate += (ObservableIntList a) => {
            SBMFR_Disease.OnRequireRefresh_STATIC?.Invoke(this);
            return;
        };
	}
    public override void _ExitTree()
	{
		SBMFR_Disease.all_instances.Remove( this );
	}

    public int GET_remainingDuration( SBMFR_Tile _Tile )
    {
        if ( this.my_Tile_IDs.Contains(_Tile.ID.value) )
        {
            // The tile's position in my_Tiles is its index into the parallel remaining_durations
            // list.
            int my_index = this.my_Tiles.IndexOf(_Tile);
            return this.remaining_durations[my_index];
        }
        return 0;
    }

    public bool canInfect( SBMFR_Tile _Tile )
    {
        // ignore if blizarded
        if ( _Tile.has_blizard.value )
        {
            return false;
        }
        // ignore if no troops
        if ( _Tile.n_troops.value <= 0 )
        {
            return false;
        }
        // ignore if already infected
        if ( this.my_Tile_IDs.Contains(_Tile.ID.value) )
        {
            return false;
        }
        
        return true;
    }
    /// <summary>
    /// Performs no canInfect check, so callers must filter first to avoid duplicate entries.
    /// </summary>
    public void infectTile( SBMFR_Tile _Tile )
    {
        this.my_Tile_IDs.Add(_Tile.ID.value);
        this.remaining_durations.Add(this.duration.value);
    }

    public void step()
    {
        if ( this.debugging )
        {GlobalFunctions.print( ("called step!"), this );}
        // Only warns; the step still runs.
        if ( PrototypingAssets.run_server_code.value )
        {
            GlobalFunctions.printWarning( ("why is this code running???"), this );
        }

        // custom variables for one step
        List<SBMFR_Tile> my_Tiles_Local = new List<SBMFR_Tile>(this.my_Tiles);

        // restart the disease if it's done
        if ( this.eradicated )
        {
            this.my_Tile_IDs.Clear();
            this.remaining_durations.Clear();

            // The draw over 0 to 100 makes start_chance a percentage: with 25, about one step in
            // four restarts the disease.
            if ( GlobalFunctions.randomFloat(0, 100) <= this.start_chance.value )
            {
                for( int i = 0; i < (int)this.start_n_Tiles; i++ )
                {
                    // Recomputed each pass, so tiles infected earlier in this loop are excluded;
                    // with fewer candidates than start_n_Tiles, fewer tiles get infected.
                    List<SBMFR_Tile> candidates = SBMFR_Tile.all_instances_as_SBMFR.Where(x => this.canInfect(x)).ToList();
                    if ( candidates.Count > 0 )
                    {
                        SBMFR_Tile random_Tile = GlobalFunctions.GetRandomItem(candidates);
                        this.infectTile( random_Tile );
                    }
                }
            }
            // A restart step does not also tick or spread.
            return;
        }

        // for every infected tile
        for( int i = 0; i < my_Tiles_Local.Count; i++ )
        {
            // decrement countdown if not eradicated
            if ( this.remaining_durations[i] > 0 )
            {
                // decrement remaining duration
                this.remaining_durations[i] -= 1;

                // check if we can actaully hurt this person right now (what this will do is allow troops to move away and survive a few rounds of illness if they're quick about it)
                if ( my_Tiles_Local[i].n_troops.value <= 0 )
                {
                    // Such a tile still loses a tick but neither loses troops nor spreads.
                    GlobalFunctions.printWarning( ("unimplemented... for now this is fine"), this );
                }
                // else
                else
                {
                    // hurt it
                    int n_to_kill = 0;
                    // One roll per troop: 10 troops at lethality 30 lose about 3, and never more
                    // than 10, so n_troops cannot go negative here.
                    for( int x = 0; x < (int)my_Tiles_Local[i].n_troops; x++ )
                    {
                        if ( GlobalFunctions.randomFloat(0, 100) <= (float)this.lethality )
                        {
                            n_to_kill++;
                        }
                    }
                    my_Tiles_Local[i].n_troops.value -= n_to_kill;
                    
                    // check if we can infect anyone else (will not catch newly infected areas)
                    foreach( SBMFR_Tile _Tile in my_Tiles_Local[i].graph_connections )
                    {
                        // ignore if already infected
                        if ( this.canInfect(_Tile) )
                        {
                            // infect
                            if ( GlobalFunctions.randomFloat(0, 100) <= (float)this.infectivity )
                            {
                                // Appended past the snapshot's Count, so a new case is not ticked
                                // this step, and canInfect then blocks a second neighbour from
                                // adding it again.
                                this.my_Tile_IDs.Add( _Tile.ID.value );
                                this.remaining_durations.Add( this.duration.value );
                            }
                        }
                    }
                }
            }
        }
    }
    
    /*
    =====================================================================================================
    SERVER/INTERNAL FUNCTIONS
    =====================================================================================================
    */
    public static List<SBMFR_Disease> all_instances = new List<SBMFR_Disease>();
}
