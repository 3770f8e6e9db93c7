using Godot;

public partial class BELVORIA_WaterMesh : Node
{
    public static BELVORIA_WaterMesh instance{get; private set;}
    [Export] Node3D water_meshes_root;

    public override void _EnterTree()
    {
        instance = this;
    }

	/// <summary>
	/// Subscribes and also applies the current value, so water is right even if the game started
	/// before this node was ready.
	/// </summary>
	public override void _Ready()
	{
        BELVORIA_MainGameVariables.instance.game_started.OnUpdate += this.EventReceiver_OnVariableUpdate_game_started;
        this.water_meshes_root.Visible = BELVORIA_MainGameVariables.instance.game_started.value;
	}

    void EventReceiver_OnVariableUpdate_game_started(ObservableBool _game_started)
    {
        this.water_meshes_root.Visible = _game_started.value;
    }
}
