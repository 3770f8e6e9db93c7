/*
 * Data asset describing one technology: name, icon, description and cost.
 */
using Godot;

[GlobalClass]
public partial class SBMFR_TechnologyData:Resource {
	[Export] public string       tech_name;
	[Export] public Texture2D    icon;
	[Export] public string       description;
	[Export] public int          cost;
}
