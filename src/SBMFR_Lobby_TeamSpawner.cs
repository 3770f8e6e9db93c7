/*
 * Rebuilds the lobby's team nodes whenever the shared team count changes, but only with
 * multiplayer enabled on a process running server code. spawnTeams frees the teams it made before,
 * then instantiates one team prefab per count and numbers them from zero; instantiated_Teams
 * tracks them for the next rebuild.
 */
using Godot;
using System;

public partial class SBMFR_Lobby_TeamSpawner : Node
{
	[Export] bool debugging;

	public static SBMFR_Lobby_TeamSpawner instance {get;private set;}
	PackedScene team_prefab
	{
		get
		{
			return SBMFR_Resources.team_prefab;
		}
	}
	[Export] Godot.Collections.Array<Node> instantiated_Teams = new Godot.Collections.Array<Node>();

	public override void _EnterTree()
	{
		instance = this;

		// Subscribes on every tree entry and unsubscribes in _ExitTree, so re-entering keeps one
		// handler.
		SBMFR_MainGameVariables.instance.n_Teams.OnUpdate += EventReceiver_OnVariableUpdate_n_Teams;
	}

	public override void _ExitTree()
	{
		SBMFR_MainGameVariables.instance.n_Teams.OnUpdate -= EventReceiver_OnVariableUpdate_n_Teams;
	}

	private void EventReceiver_OnVariableUpdate_n_Teams( ObservableInt _n_Teams )
	{
		// Clients do nothing here.
		if(MultiplayerBridge_Godot.is_enabled && PrototypingAssets.run_server_code == true)
		{
			if(debugging) GlobalFunctions.print("n_Teams just changed and we are a server! calling spawnTeams", this);
			spawnTeams();
		}
	}

	public void spawnTeams()
	{
		if(debugging) GlobalFunctions.print("spawning teams!", this);
		destroyTeams();
		
		for( int i = 0; i < SBMFR_MainGameVariables.instance.n_Teams; i++ )
		{
			SBMFR_Team Team = null;

			var team_instance = team_prefab.Instantiate();
			// The true argument asks Godot for a readable node name.
			AddChild(team_instance, true);
			Team = GlobalFunctions.GetComponent<SBMFR_Team>(team_instance);

			// Example: n_Teams of 3 gives IDs 0, 1 and 2.
			Team.team_ID.value = i;
			instantiated_Teams.Add(team_instance);
		}
	}

	public void destroyTeams()
	{
		foreach(Node team in instantiated_Teams)
		{
			if(team != null)
				GlobalFunctions.destroyNode(team);
		}
		// Cleared so the next rebuild does not free these nodes again.
		instantiated_Teams.Clear();
	}
}
