using Godot;
using System;
using System.Linq;

public partial class SBMFR_SecretMissionManager : Node
{
	[Export] private bool debugging;


	public static SBMFR_SecretMissionManager instance {get; private set;}
	public override void _EnterTree()
	{
		instance = this;
	}

	



	
	public void EventReceiver_OnStartGame()
	{
		if(!PrototypingAssets.run_server_code.value)
		{
			GlobalFunctions.print("why?!?!??!", this, new object[0]);
		}
		foreach(SBMFR_Team thisTeam in SBMFR_Team.all_instances)
		{
			if(thisTeam.assign_secret_mission_at_SOG.value)
			{
				assignSecretMission(thisTeam);
			}
		}
	}




	private int n_secret_missions = 1;
	/// <summary>
	/// assigns and saves a new secret mission (to a given team) onto the database
	/// </summary>
	public void assignSecretMission(SBMFR_Team _Team)
	{
		// Mission 0 needs two distinct bonuses; with fewer, the roll starts at 1 so mission 0 can
		// never be chosen.
		if(SBMFR_Bonus.all_instances.Count >= 2)
		{
			//NOTE: More "if" statements should be added if more secret missions are made (the inclusive maximum value must go up)
			_Team.secret_mission_ID.value = GlobalFunctions.randomInt(0, n_secret_missions);

			if(_Team.secret_mission_ID.value == 0)
			{
				SBMFR_Bonus firstRandom = GlobalFunctions.GetRandomItem(SBMFR_Bonus.all_instances.ToList());
				// Excluding the first pick guarantees two different bonuses, which is why at least
				// two bonus instances are required above.
				SBMFR_Bonus secondRandom = GlobalFunctions.GetRandomItem(SBMFR_Bonus.all_instances.Where(x => x != firstRandom).ToList());
				// The mission is stored as list indexes such as "3,7", so reordering all_instances
				// after assignment changes which bonuses count.
				int indexOfFirstRandom = SBMFR_Bonus.all_instances.IndexOf(firstRandom);
				int indexOfSecondRandom = SBMFR_Bonus.all_instances.IndexOf(secondRandom);
				_Team.secret_mission_0_data_string.value = indexOfFirstRandom.ToString() + "," + indexOfSecondRandom.ToString();
			}
		}
		else
		{
			//NOTE: More "if" statements should be added if more secret missions are made (the inclusive maximum value must go up)
			_Team.secret_mission_ID.value = GlobalFunctions.randomInt(1, n_secret_missions);
		}
	}
	public bool hasCompletedSecretMission(SBMFR_Team _Team)
	{
		//if there is no secret mission
		if(_Team.secret_mission_ID.value == -1)
		{
			return false;
		}
		else if(_Team.secret_mission_ID.value == 0)
		{
			// Each stored index must still be valid in all_instances, otherwise the lookup below
			// throws.
			int[] task_indexes = _Team.secret_mission_0_data_string.value.Split(",").Select(x => int.Parse(x)).ToArray();
			foreach(int thisIndex in task_indexes)
			{
				if(!_Team.hasBonus(SBMFR_Bonus.all_instances[thisIndex]))
				{
					return false;
				}
			}
			// Completed only when the team holds every listed bonus.
			return true;
			
		}
		// Reached for any mission ID other than -1 or 0.
		GlobalFunctions.printWarning("unimplemented secret mission!", this, new object[0]);
		return false;
	}
}
