using Godot;
using System;
using System.Collections.Generic;

public partial class SBMFR_AssassinMode : Node {
    #region instance
    static public SBMFR_AssassinMode instance;
    #endregion






    #region setup
    public override void _EnterTree(){
        instance = this;
    }
    #endregion






    public void assignTargets(){
        GlobalFunctions.print("assigning assassin targets...", this);
        // create assignments
        List<SBMFR_Team> shuffleOutput = GetDeranged(SBMFR_Team.all_instances);
        // apply the assignments
        for (int i=0; i<SBMFR_Team.all_instances.Count; i++){
            if (SBMFR_Team.all_instances[i].use_assassin_mode.value){
                // Teams that already have a target keep it; only empty slots are filled.
                if (SBMFR_Team.all_instances[i].assassin_target==null){
                    //for this player, assign their assassin target to be the target of the selected assassin
                    SBMFR_Team.all_instances[i].assassin_target_ID.value = (int)shuffleOutput[i].team_ID;
                }
            }
        }
    }

    #region utilities
    // random number generator
    private static Random rng = new System.Random();

    // Fisher-Yates shuffle
    public static List<T> GetDeranged<T>(IList<T> input) {
        int n = input.Count;
        List<T> swaps = new List<T>(input); // the thing we're gonna shuffle
        List<T> itemList = new List<T>(input); // same input list
        // A single item can never be moved off its own position, so lists shorter than 2 come back
        // as an unshuffled copy.
        if (n < 2) {return swaps;}

        // shuffle
        bool valid;
        // The shuffle is repeated until no item is left in its starting slot.
        do {
            for (int i = n - 1; i > 0; i--) {
                // j ranges from 0 to i inclusive, so an item may stay put for this swap.
                int j = rng.Next(i + 1);
                var temp = swaps[i];
                swaps[i] = swaps[j];
                swaps[j] = temp;
            }
            // check if result is a derangement (no item stays in place)
            valid = true;
            for (int i = 0; i < n; i++) {
                if (swaps[i].Equals(itemList[i])) {
                    valid = false;
                    break;
                }
            }
        } while (!valid);
        return swaps;
    }
    #endregion
}
