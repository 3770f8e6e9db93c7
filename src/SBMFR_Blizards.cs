using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Where blizzards may fall. A blizzard tile leaves the board (it connects to nothing), so a tile
/// may become one only if the other tiles of the graph still reach each other without it. The
/// graph maps a tile ID to the IDs it connects to (SBMFR_Map.current_graph).
/// </summary>
public static class SBMFR_Blizards
{
	public static bool canBecomeBlizard(Dictionary<int, List<int>> _graph, int _ID)
	{
		if (!_graph.ContainsKey(_ID))
		{
			return false;
		}

		Dictionary<int, List<int>> rest = _graph.DeepCopy();
		GraphHelper.DeleteNode(rest, _ID);
		return isConnected(rest);
	}

	public static List<int> GET_blizardCandidates(Dictionary<int, List<int>> _graph)
	{
		return _graph.Keys.Where(x => canBecomeBlizard(_graph, x)).ToList();
	}

	/// <summary>
	/// Picks up to _n tiles at random, one after another, each keeping the graph connected once the
	/// ones before it are gone. Fewer come back when no tile is left that can go.
	/// </summary>
	public static List<int> selectStartOfGameBlizard(Dictionary<int, List<int>> _graph, int _n)
	{
		List<int> picks = new List<int>();
		Dictionary<int, List<int>> rest = _graph.DeepCopy();
		while (picks.Count < _n)
		{
			int pick = DictionaryExtensions.GetShuffledKeys(rest).FirstOrDefault(x => canBecomeBlizard(rest, x), int.MinValue);
			if (pick == int.MinValue)
			{
				break;
			}
			picks.Add(pick);
			GraphHelper.DeleteNode(rest, pick);
		}
		return picks;
	}

	/// <summary>
	/// Every node reaches every other one along the edge lists. A graph of 0 or 1 node is.
	/// </summary>
	private static bool isConnected(Dictionary<int, List<int>> _graph)
	{
		if (_graph.Count <= 1)
		{
			return true;
		}
		int start = _graph.Keys.First();
		return _graph.Keys.All(x => GraphHelper.BreadthFirstSearch(_graph, start, x));
	}
}
