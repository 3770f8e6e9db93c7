/*
 * Godot node keeping current and maximum health as editor-exported ObservableInt values, exposed
 * through getter-only properties.
 */
using Godot;
using System;



public partial class PrototypingAssets_HealthScript : Node 
{
	[Export] ObservableInt PRIVATE_current_health;
	[Export] ObservableInt PRIVATE_max_health;




	public ObservableInt current_health { get { return PRIVATE_current_health; } } 
	public ObservableInt max_health { get { return PRIVATE_max_health; } } 

	
	
	/// <summary>
	/// These events are static, so a subscriber attaches once at class level rather than to each
	/// health node.
	/// </summary>
	public static event Action<EventInfo_OntakeDamage> OntakeDamage_STATIC;
	public static event Action<EventInfo_Onheal> Onheal_STATIC;
	
    public override void _Ready()
	{
	}

    public override void _Process(double delta)
    {
    }



}
