using Godot;

public partial class SBMFR_Lobby : Node
{
}
