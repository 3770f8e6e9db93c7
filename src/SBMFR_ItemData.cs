using Godot;

[GlobalClass]
public partial class SBMFR_ItemData:Resource {
	/// <summary>
	/// Set in the editor; the class only holds data. item_name is the key that SBMFR.GET_ItemData
	/// looks up, e.g. "Nuke".
	/// </summary>
	[Export] public string       item_name;
	[Export] public Texture2D    icon;
}
