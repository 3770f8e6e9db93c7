/*
 * Shows a floating 3D text label that drifts up and forward on each shared frame event. It
 * subscribes on entering the tree and unsubscribes on leaving, so the static event stops calling
 * it once it is removed.
 */
using Godot;

[ScriptPath("res://SBMFR/Tile/TextEmitter/SBMFR_TileTextEmitterText.cs")]
public partial class SBMFR_TileTextEmitterText : Node3D
{
    [Export] private ObservableFloat movement_speed;
    [Export] private ObservableFloat life_time;
    [Export] private Label3D my_Label3D;

    public override void _EnterTree()
    {
        PrototypingAssets.Onframe += EventReceiver_Onframe;
    }
    public override void _ExitTree()
    {
        PrototypingAssets.Onframe -= EventReceiver_Onframe;
    }

    public void SET_text(string _text) { my_Label3D.Text = _text; }
    public override void _Ready()
    {
        GlobalFunctions.destroyNode(this, life_time);
    }

    private void EventReceiver_Onframe(PrototypingAssets.EventInfo_Onframe _EventInfo)
    {
        // Up plus Forward is (0, 1, -1), about 1.41 units long, so the label moves roughly 1.41
        // times movement_speed per second.
        GlobalPosition += (Vector3.Up + Vector3.Forward) * movement_speed * _EventInfo.delta_time;
    }
}
