/*
 * Fills one row of the disease case list with a territory name and remaining duration, tinted by
 * the owning team's colour.
 */
using Godot;

public partial class SBMFR_DiseaseCaseUI : Node
{
    [Export] private Label territory_name_Text;
    [Export] private Label duration_Text;
    [Export] private ColorRect background_Image;

    public void SET_content(string _territory_name, int _duration, SBMFR_Team _Team)
    {
        this.territory_name_Text.Text = _territory_name;
        this.duration_Text.Text = _duration.ToString();
        // A null team means an unowned tile, which takes the neutral team material's colour.
        if ( _Team != null )
        {
            this.background_Image.Color = ((BaseMaterial3D)_Team.my_Material).AlbedoColor;
        }
        else
        {
            this.background_Image.Color = ((BaseMaterial3D)SBMFR.instance.neutral_Team_Material).AlbedoColor;
        }
    }
}
