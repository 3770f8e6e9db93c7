using Godot;
using System.Collections.Generic;
using System.Linq;

#if TOOLS
#endif

#pragma warning disable CS0169
#pragma warning disable CS0414
#pragma warning disable CS0114
#pragma warning disable CS1591

public partial class SBMFR_FlagManager : Node
{
	#region SINGLE INSTANCE REFERENCE

	public static SBMFR_FlagManager instance { get; private set; } // this is used to allow this class to be antoher dependency for the purposes of the singleton pattern
	#endregion
	
	#region DEPENDENCIES
	
	[Export] private bool debugging = false;

	
	#endregion
	
	#region CHEAP GETTERS AND SETTERS
    public List<SBMFR_Tile> flag_candidates
    {
        get
        {
            return SBMFR_Tile.all_instances_as_SBMFR.Where(x => x.has_flag == false && x.has_blizard == false).ToList();
        }
    }

	#endregion

	#region INITIALIZATION AND TIDYING
    public override void _EnterTree()
    {
        instance = this;
    }
	#endregion
	
	#region EVENT RECEIVERS
    #endregion
	
	#region GAMEPLAY
	
    public void addFlag(SBMFR_Tile _Tile)
    {
        if (_Tile.has_flag.value)
        {
            GlobalFunctions.printWarning("why is this happening???",this);
        }
        _Tile.has_flag.value = true;
        if (!SBMFR_ReplaySystem.instance.is_enabled.value)           
        {
            // log addition of flag to the server
            if (SBMFR_BattleLog.instance != null)
            {
                SBMFR_BattleLog.instance.addToServerLog("AddFlag:"+_Tile.ID.value.ToString());
            }
        }
    }
    public void removeFlag(SBMFR_Tile _Tile)
    {
        if (!_Tile.has_flag.value)
        {
            GlobalFunctions.printWarning("why is this happening???",this);
        }
        _Tile.has_flag.value = false;
        if (!SBMFR_ReplaySystem.instance.is_enabled.value)           
        {
            // log removal of flag to the server
            if (SBMFR_BattleLog.instance != null)
            {
                SBMFR_BattleLog.instance.addToServerLog("RemoveFlag:"+_Tile.ID.value.ToString());
            }
        }
    }
    public void selectStartOfGameFlags()
    {
        // place flags down
        for (int i = 0; i < (int)SBMFR_MainGameVariables.instance.n_flags; i++)
        {
            // select random tile
            List<SBMFR_Tile> candidates = flag_candidates;

            if (candidates.Count > 0)
            {
                SBMFR_Tile chosen = GlobalFunctions.GetRandomItem(candidates);
                if (debugging)
                {
                    GlobalFunctions.print("setting tile with id = " + chosen.ID.value.ToString() + " to be a flag",this);
                }
                    
                addFlag(chosen);
            }
            
        }
    }
	#endregion
	
	#region SAVING AND LOADING
	#endregion
	
    #region UTILITIES
	#endregion
}
