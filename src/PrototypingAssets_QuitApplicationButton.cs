using Godot;

public partial class PrototypingAssets_QuitApplicationButton : Button
{
	public override void _EnterTree()
	{
		base._EnterTree();
		// Subscribed on each tree entry and removed in _ExitTree, so re-entering the tree keeps one
		// handler.
		Pressed += EventReceiver_OnButtonPressed;
	}

	public override void _ExitTree()
	{
		base._ExitTree();
		Pressed -= EventReceiver_OnButtonPressed;
	}
	
	private void EventReceiver_OnButtonPressed()
	{
		GlobalFunctions.print("Quit Button pressed... quiting" , this);
		GetTree().Quit();
		
	}
}
