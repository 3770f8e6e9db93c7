/*
 * Loads a texture from an exported path when the node is ready and applies it to every non-null
 * button and rect in two exported lists. Each target is set to scaled stretching that ignores the
 * texture's own size, so the image fills the control's current rectangle instead of resizing the
 * control.
 */
using Godot;
using System;

public partial class ResourceLoader_Image : Node
{
	[Export]
	private bool debugging = false;
	
	[Export]
	private string path = "res://path_to_file";
	
	[Export]
	private Godot.Collections.Array<TextureButton> my_TextureButtons = new Godot.Collections.Array<TextureButton>();
	
	[Export]
	private Godot.Collections.Array<TextureRect> my_TextureRects = new Godot.Collections.Array<TextureRect>();
	
	
	/// <summary>
	/// Overwritten by loadTexture whenever the path is non-empty, so an inspector value lasts only
	/// while the path is empty.
	/// </summary>
	[Export] private Texture2D loaded_texture;
	
	
	public override void _Ready()
	{
		loadTexture();
	}
	
	
	
	private void loadTexture()
	{
		// Path is null or empty
		if (string.IsNullOrEmpty(path))
		{
			if (debugging)
			{
				GlobalFunctions.printError("Audio path is empty.", this);
			}
			return;
		}
		
		loaded_texture = GD.Load<Texture2D>(path);
		
		// Null entries in these arrays, as an empty slot, are skipped.
		foreach (var Item in my_TextureButtons)
		{
			if (Item == null) continue;
			Item.StretchMode = TextureButton.StretchModeEnum.Scale;
			// Without this setting, the button's minimum size would follow the texture's pixel
			// dimensions.
			Item.IgnoreTextureSize = true;
			Item.TextureNormal = loaded_texture;
		}
		
		foreach (var Item in my_TextureRects)
		{
			if (Item == null) continue;
			Item.StretchMode = TextureRect.StretchModeEnum.Scale;
			// IgnoreSize keeps the texture's pixel size from setting the rect's minimum size.
			Item.ExpandMode = TextureRect.ExpandModeEnum.IgnoreSize;
			Item.Texture = loaded_texture;
		}
		
	}
	
	
}
