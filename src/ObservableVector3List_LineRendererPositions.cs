/*
 * Keeps the assigned line renderers' positions matched to an ObservableVector3List. On entering
 * the tree it subscribes to the list's OnUpdate event; each update passes the whole list to every
 * non-null renderer through setPositions. Leaving the tree unsubscribes.
 */
using System;
using Godot;

public partial class ObservableVector3List_LineRendererPositions : Node
{
	[Export] private ObservableVector3List my_ObservableVector3List; //NOT NULLABLE!
	[Export] private Godot.Collections.Array<PrototypingAssets_LineRenderer> my_LineRenderers = new Godot.Collections.Array<PrototypingAssets_LineRenderer>();

	public override void _EnterTree()
	{
		base._EnterTree();
		// With no list assigned, one is sought through GetComponentInParent; if that fails too, an
		// error is printed and nothing subscribes.
		if (my_ObservableVector3List == null)
		{
			my_ObservableVector3List = GlobalFunctions.GetComponentInParent<ObservableVector3List>(this);
			if (my_ObservableVector3List == null)
			{
				GlobalFunctions.printError("unable to find my_ObservableVector3List", this);
				return;
			}
		}

		my_ObservableVector3List.OnUpdate += EventReceiver_OnUpdate;
	}
	public override void _ExitTree()
	{
		base._ExitTree();

		if (my_ObservableVector3List != null)
		{
			my_ObservableVector3List.OnUpdate -= EventReceiver_OnUpdate;
		}
	}

	void EventReceiver_OnUpdate(ObservableVector3List _my_ObservableVector3List)
	{
		updateLineRenderers();
	}

	void updateLineRenderers()
	{
		foreach (var lr in my_LineRenderers)
		{
			// Empty renderer slots are skipped.
			if (lr != null)
			{
				lr.setPositions(my_ObservableVector3List);
			}
		}
	}
}
