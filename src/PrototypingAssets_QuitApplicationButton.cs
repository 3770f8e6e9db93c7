using Godot;

public partial class PrototypingAssets_QuitApplicationButton : Button
{
	public override void _EnterTree()
	{
		base._EnterTree();
		// Subscribed on each tree entry with no matching removal, so re-entering the tree adds
		// another handler.
		Pressed += EventReceiver_OnButtonPressed;
	}
	
	private void EventReceiver_OnButtonPressed()
	{
		GlobalFunctions.print("Quit Button pressed... quiting" , this);
		GetTree().Quit();
		
	}
}
