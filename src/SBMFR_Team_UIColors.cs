/*
 * Sets the team's ColorRect colors and progress-bar tints to the albedo color of the team's
 * material each time the team ID updates. Until the first update, the elements keep their own
 * colors.
 */
using Godot;
using Godot.Collections;

public partial class SBMFR_Team_UIColors : Node
{

    [Export] private SBMFR_Team my_Team;
    [Export] private Array<ColorRect> my_ColorRects = new Array<ColorRect>();
    [Export] private Array<TextureProgressBar> my_ProgressBars = new Array<TextureProgressBar>();



    public override void _EnterTree()
    {
        my_Team.team_ID.OnUpdate += (_ => updateElements());
    }



    private void updateElements()
    {
        foreach (ColorRect my_ColorRect in my_ColorRects)
        {
            my_ColorRect.Color = my_Team.my_Material.AlbedoColor;
        }
        foreach (TextureProgressBar my_ProgressBar in my_ProgressBars)
        {
            my_ProgressBar.TintProgress = my_Team.my_Material.AlbedoColor;
        }
    }



}
