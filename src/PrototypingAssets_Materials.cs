/*
 * Builds three plain black, red and white materials lazily: each getter creates its material
 * through createMaterial on first access, then hands every caller that same shared instance.
 */
using Godot;

/*
	Plain single-colour materials shared by every script, each made on first use.
*/

public static class PrototypingAssets_Materials
{
	private static StandardMaterial3D PRIVATE_black;
	private static StandardMaterial3D PRIVATE_red;
	private static StandardMaterial3D PRIVATE_white;

	public static StandardMaterial3D black
	{
		get
		{
			// Since one instance is shared, changing its properties changes every object that uses
			// it.
			if (PRIVATE_black == null)
			{
				PRIVATE_black = createMaterial(new Color(0f, 0f, 0f, 1f));
			}
			return PRIVATE_black;
		}
	}

	public static StandardMaterial3D red
	{
		get
		{
			if (PRIVATE_red == null)
			{
				PRIVATE_red = createMaterial(new Color(1f, 0f, 0f, 1f));
			}
			return PRIVATE_red;
		}
	}

	public static StandardMaterial3D white
	{
		get
		{
			if (PRIVATE_white == null)
			{
				PRIVATE_white = createMaterial(new Color(1f, 1f, 1f, 1f));
			}
			return PRIVATE_white;
		}
	}

	private static StandardMaterial3D createMaterial(Color _Color)
	{
		StandardMaterial3D material = new StandardMaterial3D();
		// Only the albedo colour is set, with full alpha.
		material.AlbedoColor = _Color;
		return material;
	}
}
