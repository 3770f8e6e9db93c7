/*
 * Keeps turn order and closes rounds. Once capitals setup finishes, it sets turn 1 and starts team
 * 0. Each finished turn passes play to the next team ID. After the highest ID, it runs the
 * round-end managers, raises the turn number, checks speed blitz, and wraps back to team 0; unless
 * replaying, win rules are checked before the next turn starts.
 */
using Godot;
using System;
using System.Linq;

public partial class SBMFR_TurnManager : Node
{
	public static SBMFR_TurnManager instance;



	
	public override void _EnterTree()
	{
		instance = this;
	}
	public override void _ExitTree()
	{
	}
	public void EventReceiver_OncapitalsModeSetupComplete()
	{
		if(SBMFR_Team.all_instances.Count <= 0)
		{
			GlobalFunctions.printError("there are no Teams?!?!?!?!?", this);
			return;
		}


		// Only a warning; setup goes on either way.
		if(PrototypingAssets.run_server_code.value == false)
		{
			GlobalFunctions.printWarning("why is this code running... not returning but this is VERY weird", this);
		}
		
		SBMFR_MainGameVariables.instance.turn_number.value = 1;







		SBMFR_Team.GET_Team(0).startTurn();
	}
	public void EventReceiver_OnendTurn(SBMFR_Team _Team)
	{
		// Turns ending before capitals setup is complete are ignored.
		if(SBMFR_MainGameVariables.instance.capitals_mode_setup_complete == false) return;
		

		
		// The next team is the current ID plus one, so IDs must run without gaps from 0; with IDs
		// 0,1,2, ending team 2 closes the round and starts team 0.
		int max_Team_ID = SBMFR_Team.all_instances.Max(x => x.team_ID.value);
		int next_Team_ID = 0;
		if(_Team.team_ID.value == max_Team_ID)
		{

			// Each round-end hook is skipped if its manager is absent.
			if(SBMFR_RebellionManager.instance != null) SBMFR_RebellionManager.instance.EventReceiver_OnEndRound();			
			if(SBMFR_UnstablePortalsManager.instance != null) SBMFR_UnstablePortalsManager.instance.EventReceiver_OnEndRound();
			if(SBMFR_StablePortalsManager.instance != null) SBMFR_StablePortalsManager.instance.EventReceiver_OnEndRound();
			if(SBMFR_BlizardsManager.instance != null) SBMFR_BlizardsManager.instance.EventReceiver_OnEndRound();
			if(SBMFR_DiseaseManager.instance != null) SBMFR_DiseaseManager.instance.EventReceiver_OnEndRound();

			SBMFR_MainGameVariables.instance.turn_number.value += 1;
			if(SBMFR_MainGame.instance.endGameCheckBecauseOfSpeedBlitz()) return;
		}
		else
		{
			next_Team_ID = _Team.team_ID.value + 1;
		}
		
		// In replay mode no next turn is started here.
		if(SBMFR_ReplaySystem.instance.is_enabled.value == false)
		{

			if(SBMFR_MainGame.instance.endGameCheck()) return;

		
			SBMFR_Team.GET_Team(next_Team_ID).startTurn();
		}
	}
}
