/*
 * Adds and removes blizzards on SBMFR_Tile objects of the current map graph, both at game start
 * and at the end of rounds, and logs each change to the server battle log when one exists. The
 * manager registers itself as the static instance in _EnterTree. The random and start-of-game
 * helpers all route through addBlizard and removeBlizard, which set a tile's has_blizard flag.
 * During a replay it neither logs nor reacts to round ends.
 */
using Godot;
using System;
using System.Linq;
using System.Collections.Generic;

public partial class SBMFR_BlizardsManager : Node
{
    public static SBMFR_BlizardsManager instance { get; private set; }
    [Export]
    bool debugging;

    public List<SBMFR_Tile> current_blizards
    {
        get
        {
            return SBMFR_Tile.all_instances_with_blizard;
        }
    }

    /// <summary>
    /// Rebuilt on every read: candidate IDs from the current graph are turned into tiles, and tiles
    /// already holding a blizzard are dropped.
    /// </summary>
    public List<SBMFR_Tile> blizard_candidates
    {
        get
        {
            return SBMFR_Blizards.GET_blizardCandidates(SBMFR_Map.instance.current_graph)
                                    .Select(x => (SBMFR_Tile)PrototypingAssets_Tile.GET_Tile(x))
                                    .ToList()
                                    .Where(x => !x.has_blizard.value)
                                    .ToList();
        }
    }

    public override void _EnterTree()
    {
        instance = this;
    }

    /// <summary>
    /// A tile that already has a blizzard only triggers a warning. The flag is still set, and the
    /// change is still logged as "AddBlizard:" followed by the tile ID.
    /// </summary>
    public void addBlizard(SBMFR_Tile _Tile)
    {
        var Tile = _Tile;

        if (Tile.has_blizard.value)
        {
            GlobalFunctions.printWarning("why is this happening...", this);
        }

        Tile.has_blizard.value = true;

        //if replay is enabled don't log... because in the replay this function is handled by the primitive stack of "TileSetup" class
        if(!SBMFR_ReplaySystem.instance.is_enabled.value)
        {
            if(SBMFR_BattleLog.instance != null) //.. because we don't need to log in single player mode
            {
                SBMFR_BattleLog.instance.addToServerLog("AddBlizard:" + Tile.ID.value);
            }
        }
    }
    public void removeBlizard(SBMFR_Tile _Tile)
    {
        var Tile = _Tile;
 
        if (!Tile.has_blizard.value)
        {
            GlobalFunctions.printWarning("why is this happening...", this);
        }

        Tile.has_blizard.value = false;
 
        //if replay is enabled don't log... because in the replay this function is handled by the primitive stack of "TileSetup" class
        if(!SBMFR_ReplaySystem.instance.is_enabled.value)
        {
            if(SBMFR_BattleLog.instance != null) //.. because we don't need to log in single player mode
            {
                SBMFR_BattleLog.instance.addToServerLog("RemoveBlizard:" + Tile.ID.value);
            }
        }
    }

    /// <summary>
    /// n_blizards is cast to int for the selection. Each chosen tile goes through addBlizard, so it
    /// is logged like any other addition.
    /// </summary>
    public void selectStartOfGameBlizards()
    {
        var tile_ids = SBMFR_Blizards.selectStartOfGameBlizard(SBMFR_Map.instance.current_graph, (int)SBMFR_MainGameVariables.instance.n_blizards);

        foreach(var ID in tile_ids)
        {
            var Tile = (SBMFR_Tile)PrototypingAssets_Tile.GET_Tile(ID);
            addBlizard(Tile);
        }
    }

    /// <summary>
    /// Returns without effect when no tile is a candidate, so repeated calls stop adding once
    /// candidates run out.
    /// </summary>
    public void createRandomBlizard()
    {
        var candidates = blizard_candidates;

        if (candidates.Count == 0) { return; }

        var Tile = GlobalFunctions.GetRandomItem(candidates);
        addBlizard(Tile);
    }

    public void removeRandomBlizard()
    {
        if (current_blizards.Count == 0) { return; }

        var Tile = GlobalFunctions.GetRandomItem(current_blizards);
        removeBlizard(Tile);
    }

    //the receiver... ie, the handler
    public void EventReceiver_OnEndRound()
    {
        if(SBMFR_ReplaySystem.instance.is_enabled.value)
        {
            if(debugging) { GlobalFunctions.print("replay system is enabled... ignoring this event", this); }
            return;
        }
        // Example: with delta_n_blizards of -2, two random blizzards are removed, and if only one
        // exists, the second call finds none and returns. With +3, up to three candidates gain a
        // blizzard, each picked from the candidates left after the previous one.
        var delta_N_blizards = SBMFR_MainGameVariables.instance.delta_n_blizards.value;
        var i_turn = SBMFR_MainGameVariables.instance.turn_number.value;

        if (delta_N_blizards == 0)
        {
            if(debugging) { GlobalFunctions.print("detected an end of round but _delta_n_blizards was 0... returning", this); }
            return;
        }

        if (i_turn < SBMFR_MainGameVariables.instance.delta_n_blizards_round_number.value)
        {
            if(debugging) { GlobalFunctions.print("turn number is < delta_n_blizards_round_number", this); }
            return;
        }

        if(debugging) { GlobalFunctions.print("detected an end of round event... handing _delta_n_blizards", this); }

        if (delta_N_blizards < 0)
        {
            for(int i = 0; i <Math.Abs(delta_N_blizards); i++)
            {
                removeRandomBlizard();
            }
        }
        else if (delta_N_blizards > 0)
        {
            for (int i = 0; i < delta_N_blizards; i++)
            {
                createRandomBlizard();
            }
        }

    }
}
