using Godot;
using System;

/// <summary>
/// A nuke on its way to a tile. all_instances lists the nukes in flight; Onexplode tells of a
/// detonation.
/// </summary>
public partial class SBMFR_NukePrefab : Node3D
{
	public static ObservableList<SBMFR_NukePrefab> all_instances = new();
	public static event Action<SBMFR_NukePrefab> Onexplode;

	public override void _EnterTree()
	{
		all_instances.Add(this);
	}
	public override void _ExitTree()
	{
		all_instances.Remove(this);
	}
}
