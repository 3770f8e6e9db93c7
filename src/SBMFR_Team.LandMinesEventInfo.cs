using Godot;

public partial class SBMFR_Team : Node
{
	/// <summary>
	/// Carries the details of one land mine detonation on a tile.
	/// </summary>
	public struct EventInfo_OndetonateLandMines
	{
		public SBMFR_Team Team;
		public SBMFR_Tile Tile;
		/// <summary>
		/// Count of mines involved.
		/// </summary>
		public int n_landmines;
	}
}
