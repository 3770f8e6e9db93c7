/*
 * Shows the water meshes only once the game has started, following the game_started variable.
 */
using Godot;

public partial class SBMFR_WaterMesh : Node
{
    public static SBMFR_WaterMesh instance{get; private set;}
    [Export] Node3D water_meshes_root;

    public override void _EnterTree()
    {
        instance = this;
    }

	public override void _Ready()
	{
        SBMFR_MainGameVariables.instance.game_started.OnUpdate += this.EventReceiver_OnVariableUpdate_game_started;
        // Applies the current value at once, so visibility is correct before any later update
        // arrives.
        this.water_meshes_root.Visible = SBMFR_MainGameVariables.instance.game_started.value;
	}

    void EventReceiver_OnVariableUpdate_game_started(ObservableBool _game_started)
    {
        this.water_meshes_root.Visible = _game_started.value;
    }
}
