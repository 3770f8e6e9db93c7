using Godot;

#if TOOLS
using System.Runtime.CompilerServices;
#endif

#pragma warning disable CS0169
#pragma warning disable CS0414
#pragma warning disable CS0114
#pragma warning disable CS1591

public partial class SBMFR_GameOverUI : Node
{
	#region SINGLE INSTANCE REFERENCE

	public static SBMFR_GameOverUI instance { get; private set; } // this is used to allow this class to be antoher dependency for the purposes of the singleton pattern
	#endregion
	
	#region DEPENDENCIES
	
	[Export] ObservableBool PRIVATE_root_state; // available for changes only within this class file

	#endregion
	
	#region CHEAP GETTERS AND SETTERS
	public ObservableBool root_state { get { return PRIVATE_root_state; } } // available for changes everywhere else

	#endregion

	#region INITIALIZATION AND TIDYING
    public override void _EnterTree()
    {
        instance = this;
        disable();
    }
    public override void _ExitTree()
    {
    }
    public override void _Ready()
    {
        SBMFR_MainGameVariables.instance.game_over_flag.OnUpdate += EventReceiver_OnVariableUpdate_game_over_flag;
    }
	#endregion
	
	#region BASIC LOGIC METHODS
	private void enable()
	{
		//enable the ui
		PRIVATE_root_state.value = true; 
	}
	private void disable()
	{
		//hide the ui
        PRIVATE_root_state.value = false; 
	}
	#endregion
	
	#region EVENT RECEIVERS
    private void EventReceiver_OnVariableUpdate_game_over_flag(ObservableBool _game_over_flag)
	{
		if (_game_over_flag.value)
		{
			enable();
		}
		else
		{
			disable();
		}
	}
	public void EventReceiver_OnreturnToMainMenuButtonPressed()
	{
		disable();
		SBMFR_MainMenu.instance.enable();
	}
	#endregion
	
	#region GAMEPLAY
    #endregion
	
	#region SAVING AND LOADING
	#endregion
	
    #region UTILITIES
	#endregion
}
