/*
 * Shows the rewards of the next geometric trades in the exported labels and recomputes all of them
 * whenever the team's trade count, a0 or r reports an update.
 */
using Godot;
using System;

public partial class SBMFR_Team_GeometricTexts : Node
{
	[Export] private SBMFR_Team my_Team; //set this in inspector

	[Export] private Godot.Collections.Array<Label> geometric_texts = new Godot.Collections.Array<Label>();

	private void
	updateTexts()
	{
		for (int i = 0; i < geometric_texts.Count; i++)
		{
			// With 3 trades done, label 0 shows the reward for trade 3 and label 2 the reward for
			// trade 5.
			int reward = my_Team.calculateGeometricTradeReward((int)my_Team.n_geometric_trades + i);
			geometric_texts[i].Text = reward.ToString();
		}
	}


	public override void
	_EnterTree()
	{
		my_Team.n_geometric_trades.OnUpdate += (_) => updateTexts();
		my_Team.geometric_trade_a0.OnUpdate += (_) => updateTexts();
		my_Team.geometric_trade_r.OnUpdate += (_) => updateTexts();

		updateTexts();
	}
	
}
