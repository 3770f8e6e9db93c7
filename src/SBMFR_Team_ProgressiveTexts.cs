/*
 * Fills each exported label with the reward of an upcoming progressive trade and relabels all of
 * them whenever the team's progressive trade count, start string or increment reports an update.
 */
using Godot;
using System;

public partial class SBMFR_Team_ProgressiveTexts : Node
{
	[Export] private SBMFR_Team my_Team; //set this in inspector

	[Export] private Godot.Collections.Array<Label> progressive_texts = new Godot.Collections.Array<Label>();

	private void
	updateTexts()
	{
		// Read once before the loop, so every label counts up from the same base.
		int start_n = (int)my_Team.n_progressive_trades;

		for (int i = 0; i < progressive_texts.Count; i++)
		{
			int reward = my_Team.calculateProgressiveTradeReward(start_n + i);
			progressive_texts[i].Text = reward.ToString();
		}
	}

	public override void
	_EnterTree()
	{
		my_Team.n_progressive_trades.OnUpdate += (_) => updateTexts();
		my_Team.progressive_trade_start_string.OnUpdate += (_) => updateTexts();
		my_Team.progressive_trade_increment.OnUpdate += (_) => updateTexts();

		updateTexts();
	}
}
