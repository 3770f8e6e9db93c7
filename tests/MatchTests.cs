using Godot;
using System.Linq;
using Xunit;

public class MatchTests
{
	/// <summary>
	/// A hosting scene whose n_Teams is set spawns the teams, all played by the AI.
	/// </summary>
	public static Game host(int _n_Teams = 3)
	{
		Game game = new Game();
		MultiplayerBridge_Godot.startServer(12346, 4);
		SBMFR_MainGameVariables.instance.n_Teams.value = _n_Teams;
		game.frames(1);
		return game;
	}

	[Fact]
	public void an_all_AI_match_runs_from_start_to_game_over_with_a_winner()
	{
		using Game game = host();
		Assert.Equal(3, SBMFR_Team.all_instances.Count);
		SBMFR_MainGame.instance.startGame();
		Assert.True(game.until(() => SBMFR_MainGameVariables.instance.game_over_flag.value, 60, 0.5));
		Assert.Single(SBMFR_Team.all_instances.Where(x => x.is_winner.value));
		System.Console.WriteLine(game.screen());
	}
}
