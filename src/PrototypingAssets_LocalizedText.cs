/*
 * Sets the text of every assigned label, button and check box to the translation of
 * translation_key. It refreshes whenever PrototypingAssets.current_language_index changes. On
 * entering the tree it subscribes and applies the text at once, so the current language shows
 * before any change; leaving unsubscribes.
 */
using Godot;
using System;

public partial class PrototypingAssets_LocalizedText : Node
{
	[Export] string translation_key;
	[Export] private Godot.Collections.Array<Label> my_Labels = new Godot.Collections.Array<Label>();
	[Export] private Godot.Collections.Array<Button> my_Buttons = new Godot.Collections.Array<Button>();
	[Export] private Godot.Collections.Array<CheckBox> my_CheckBoxes = new Godot.Collections.Array<CheckBox>();

	public override void _EnterTree()
	{
		PrototypingAssets.current_language_index.OnUpdate += EventReceiver_OnVariableUpdate_current_language_index;
		
		updateText();
	}

	public override void _ExitTree()
	{
		// Unsubscribing is skipped when the shared observable is null.
		if (PrototypingAssets.current_language_index != null)
		{
			PrototypingAssets.current_language_index.OnUpdate -= EventReceiver_OnVariableUpdate_current_language_index;
		}
	}

	void EventReceiver_OnVariableUpdate_current_language_index(ObservableInt _current_language_index)
	{
		updateText();
	}

	void updateText()
	{
		foreach (var n in my_Labels)
		{
			// Null slots are skipped here, as in the two loops below.
			if (n != null)
			{
				n.Text = PrototypingAssets.GET_translation(translation_key);
			}
		}
		foreach (var n in my_Buttons)
		{
			if (n != null)
			{
				n.Text = PrototypingAssets.GET_translation(translation_key);
			}
		}
		foreach (var n in my_CheckBoxes)
		{
			if (n != null)
			{
				n.Text = PrototypingAssets.GET_translation(translation_key);
			}
		}
	}
}
