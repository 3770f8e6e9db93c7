/*
 * Estimates and simulates dice battles between attacking and defending units. GET_percentageChance
 * fills a table of win chances for smaller unit counts and returns the requested cell as a
 * percentage, switching to other recurrences when the defender has a capital. doBattle passes an
 * input struct to a true-random simulator, which rolls weighted dice through rollNDice until one
 * side is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class SBMFR_BattleSimulator
{
/////////////////////
// Called Functions //
/////////////////////
	public static float GET_percentageChance(int _n_attackers, int _n_defenders, string _attack_method, bool _has_capital, bool _attacker_is_warlord, bool _defender_is_warlord)
	{
		// Defenders are checked first, so zero against zero counts as a certain win.
		if (_n_defenders == 0) {return 100f;}
		if (_n_attackers == 0)
		{
			GlobalFunctions.printWarning("edge case error... try to resolve? or just ignore...");
			return 0f;
		}

		// Cell [a,d] holds the attackers' chance to win with a attackers against d defenders. The
		// extra attacker column keeps [2,1] valid when only one attacker is asked for, and the
		// early returns ensure a defender column exists.
		int maxX = _n_attackers + 2;
		int maxY = _n_defenders + 1;
		float[,] MARKOV_probs = new float[maxX, maxY];

		// probabilities
		float normalAttackWin = 0.41666666f; // 15/36
		float normalAttackLose = 0.5833333f; // 21/36
		float normalDefenseWin_as_P1 = 0.25462964f; // 55/216
		float normalDefenseWin_as_P2 = 0.4212963f; // 91/216
		float normalAttackWin_3dice = 0.6597222f; // 855/1296
		float normalAttackLose_3dice = 0.3402778f; // 441/1296

		float normalAttack_then_normalAttack_then_normalDefense = 0.22762346f; // 295/1296
		float normalAttack_then_normalDefense_then_normalAttack = 0.32407406f; // 420/1296
		float normalAttack_then_normalDefense_then_normalDefense = 0.3716564f; // 2890/7776
		float normalDefense_then_normalAttack_then_normalAttack = 0.29256687f; // 2275/7776
		float normalDefense_then_normalAttack_then_normalDefense = 0.33577675f; // 2611/7776

		float capitalDefenseWin_as_P1 = 0.1736111f; // 225/1296

		float capitalAttack_then_capitalAttack_then_capitalDefense = 0.12590021f;
		float capitalAttack_then_capitalDefense_then_capitalAttack = 0.25475824f;
		float capitalDefense_then_capitalAttack_then_capitalAttack = 0.13760288f;
		float capitalDefense_then_capitalAttack_then_capitalDefense = 0.21469907f;
		float capitalDefense_then_capitalDefense_then_capitalAttack = 0.2646605f;
		float capitalDefense_then_capitalDefense_then_capitalDefense = 0.38303754f;

		// assign base probabilities
		for (int i = 0; i < maxX; i++) { MARKOV_probs[i,0] = 1f; } // all attackers have chance 100% to be left alive given 0 defenders
		for (int i = 0; i < maxY; i++) { MARKOV_probs[0,i] = 0f; } // chance to be left alive given 0 attackers
		MARKOV_probs[1,1] = normalAttackWin; // one normal attack against one normal defense
		MARKOV_probs[2,1] = 1f - normalDefenseWin_as_P2*normalAttackLose;
		// Each cell reads only cells with fewer units, and the loops run upward, so every value
		// read is filled. Example: [2,1] is 1 - 0.4212963*0.5833333 ≈ 0.754, so [3,1] is 0.6597222
		// + 0.3402778*0.754 ≈ 0.916.
		for (int i = 3; i < maxX; i++) { MARKOV_probs[i,1] = normalAttackWin_3dice + normalAttackLose_3dice*MARKOV_probs[i-1,1]; }
		for (int i = 2; i < maxY; i++) { MARKOV_probs[1,i] = normalDefenseWin_as_P1 * MARKOV_probs[1,i-1]; }
		for (int i = 2; i < maxY; i++) { MARKOV_probs[2,i] =
				normalAttack_then_normalAttack_then_normalDefense * MARKOV_probs[2,i-2] +
				normalAttack_then_normalDefense_then_normalAttack * MARKOV_probs[1,i-1]; }
		for (int i = 3; i < maxX; i++) {
		for (int j = 2; j < maxY; j++) { MARKOV_probs[i,j] =
				normalAttack_then_normalDefense_then_normalDefense * MARKOV_probs[i,j-2] +
				normalDefense_then_normalAttack_then_normalDefense * MARKOV_probs[i-1,j-1] +
				normalDefense_then_normalAttack_then_normalAttack * MARKOV_probs[i-2,j]; } }

		// Only cells with three or more defenders are recomputed; cells with one or two keep the
		// values above. Lookbacks at an edge land on the zero-defender column of 1s or the
		// zero-attacker row of 0s.
		if (_has_capital)
		{
			for (int i = 3; i < maxY; i++) { MARKOV_probs[1,i] = capitalDefenseWin_as_P1 * MARKOV_probs[1, i-1]; }
			for (int i = 3; i < maxY; i++) { MARKOV_probs[2,i] =
					capitalAttack_then_capitalAttack_then_capitalDefense * MARKOV_probs[2,i-2] +
					capitalAttack_then_capitalDefense_then_capitalAttack * MARKOV_probs[1,i-1]; }
			for (int i = 3; i < maxX; i++) {
			for (int j = 3; j < maxY; j++) { MARKOV_probs[i,j] =
					capitalDefense_then_capitalAttack_then_capitalAttack * MARKOV_probs[i,j-3] +
					capitalDefense_then_capitalAttack_then_capitalDefense * MARKOV_probs[i-1,j-2] +
					capitalDefense_then_capitalDefense_then_capitalAttack * MARKOV_probs[i-2,j-1] +
					capitalDefense_then_capitalDefense_then_capitalDefense * MARKOV_probs[i-3,j]; } }
		}

		// One attacker against one defender without a capital returns about 41.67.
		return MARKOV_probs[_n_attackers, _n_defenders] * 100f;
	}
	public static BattleSimulatorOutput doBattle(BattleSimulatorInput _BattleSimulatorInput)
	{
		// generate new battle from input
		if (_BattleSimulatorInput.attack_method == SBMFR_Team.attack_method_true_random)
		{
			return doBattleTrueRandom(_BattleSimulatorInput);
		}

		// Any other method logs the error and returns both counts unchanged.
		GlobalFunctions.printError("unimplemented attack method...");
		return new BattleSimulatorOutput(){remaining_attackers = _BattleSimulatorInput.n_attackers, remaining_defenders = _BattleSimulatorInput.n_defenders};
	}

	private static BattleSimulatorOutput doBattleTrueRandom(BattleSimulatorInput _BattleSimulatorInput)
	{
		BattleSimulatorOutput output = new BattleSimulatorOutput();
		output.remaining_attackers = _BattleSimulatorInput.n_attackers;
		output.remaining_defenders = _BattleSimulatorInput.n_defenders;

		while (true)
		{
			if (output.remaining_attackers <= 0 || output.remaining_defenders <= 0)
			{
				break;
			}

			// Attackers roll up to three dice and defenders up to two, or three with a capital.
			// The clamp's lower bound never applies because the loop exits once a side reaches
			// zero.
			int attacking_dice_size = Math.Clamp(output.remaining_attackers, 1, 3);
			List<int> attacking_dice_rolls = rollNDice(attacking_dice_size, _BattleSimulatorInput.attacker_dice_weights).OrderByDescending(x => x).ToList();
			// Only the highest die gains one, and a 6 is left alone, so no face exceeds 6.
			if (_BattleSimulatorInput.attacker_is_warlord && attacking_dice_rolls[0] != 6)
			{
				attacking_dice_rolls[0]+=1;
			}

			int defending_dice_size;
			if (_BattleSimulatorInput.has_capital)
			{
				defending_dice_size = Math.Clamp(output.remaining_defenders, 1, 3);
			}
			else
			{
				defending_dice_size = Math.Clamp(output.remaining_defenders, 1, 2);
			}
			List<int> defending_dice_rolls = rollNDice(defending_dice_size, _BattleSimulatorInput.defender_dice_weights).OrderByDescending(x => x).ToList();
			if (_BattleSimulatorInput.defender_is_warlord && defending_dice_rolls[0] != 6)
			{
				defending_dice_rolls[0]+=1;
			}
			// Sorted dice pair highest with highest, and ties go to the defender. Each pair
			// removes one unit, so every round ends the battle sooner and no count drops below
			// zero. Example: 6,4,2 against 5,4 costs each side one unit.
			for (int i = 0; i < Math.Min(attacking_dice_size, defending_dice_size); i++)
			{
				if (attacking_dice_rolls[i] > defending_dice_rolls[i])
				{
					output.remaining_defenders -=1;
				}
				else
				{
					output.remaining_attackers -=1;
				}
			}
		}
		return output;
	}
	public static List<int> rollNDice(int n, List<float> weights)
	{
		// Weights pair with faces 1 to 6 in order; no weights (a neutral defender) is a fair die.
		List<int> dice = [1,2,3,4,5,6];
		weights ??= [1,1,1,1,1,1];
		List<int> rolls = new();
		for (int i = 0; i < n; i++)
		{
			// Each die is an independent weighted draw, and an n of 0 gives an empty list.
			rolls.Add(GlobalFunctions.GetRandomItem(dice, weights));
		}
		return rolls;
	}

/////////////////
// Subclasses  //
/////////////////
	public struct BattleSimulatorInput
	{
		public int n_attackers;
		public int n_defenders;
		public string attack_method;
		public bool has_capital;
		public bool attacker_is_warlord;
		public bool defender_is_warlord;
		/// <summary>
		/// Either list may be null, and rollNDice then rolls a fair die.
		/// </summary>
		public List<float> attacker_dice_weights;
		public List<float> defender_dice_weights;
	}
	public struct BattleSimulatorOutput
	{
		/// <summary>
		/// With positive inputs, doBattleTrueRandom leaves at least one of these at zero.
		/// </summary>
		public int remaining_attackers;
		public int remaining_defenders;
	}

}
