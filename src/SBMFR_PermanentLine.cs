using Godot;

/// <summary>
/// A line drawn on the map for good (a coast, a border), made in the level editor from its handles.
/// </summary>
public partial class SBMFR_PermanentLine : Node
{
	[Export] private ObservableVector3List PRIVATE_points;

	public ObservableVector3List points { get => PRIVATE_points; }
}
