/*
 * Copies an ObservableFloat's value, unchanged, into the line width of each listed line renderer,
 * and looks the float up among the parents when none is assigned. Entering the tree subscribes to
 * the float's updates and leaving it unsubscribes. The first width is written in _Ready, and a new
 * width is written on every update.
 */
using Godot;
using System;
using Godot.Collections;

public partial class ObservableFloat_LineRendererWidth : Node
{
	[Export] private ObservableFloat my_ObservableFloat;
	[Export] private Array<PrototypingAssets_LineRenderer> my_LineRenderers = new Array<PrototypingAssets_LineRenderer>();

	public override void _EnterTree()
	{
		base._EnterTree();
		if (my_ObservableFloat == null)
		{
			my_ObservableFloat = GlobalFunctions.GetComponentInParent<ObservableFloat>(this);
			if (my_ObservableFloat == null)
			{
				GlobalFunctions.printError("unable to find my_ObservableFloat", this);
				return;
			}
		}
		my_ObservableFloat.OnUpdate += this.EventReceiver_OnUpdate;
	}

	public override void _ExitTree()
	{
		base._ExitTree();
		if (my_ObservableFloat != null)
		{
			my_ObservableFloat.OnUpdate -= this.EventReceiver_OnUpdate;
		}
	}

	public override void _Ready()
	{
		base._Ready();
		// Godot runs _Ready after _EnterTree, so the float has been looked up by this point.
		updateLineRenderers();
	}

	private void EventReceiver_OnUpdate(ObservableFloat _my_ObservableFloat)
	{
		updateLineRenderers();
	}

	private void updateLineRenderers()
	{
		// Without a float (the enter method logged it) there is no width to give.
		if (my_ObservableFloat == null) return;
		float value = this.my_ObservableFloat.value;
		foreach (PrototypingAssets_LineRenderer r in my_LineRenderers)
		{
			if (r != null)
			{
				// No conversion is done, so a value of 0.25 gives a width of 0.25.
				r.line_width = value;
			}
		}
	}
}
