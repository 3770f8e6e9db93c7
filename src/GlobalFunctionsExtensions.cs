using Godot;

/*
	GlobalFunctions helpers written as calls on the object: `node.GetComponent<T>()`,
	`position.snapToGrid(size)`. They live apart from GlobalFunctions because `using static
	GlobalFunctions;` does not make extension methods callable by their plain name.
*/

public static class GlobalFunctionsExtensions
{
	/// <summary>
	/// As GlobalFunctions.GetComponent: the node itself if it is a T, else its first direct child
	/// that is a T, else null.
	/// </summary>
	public static T GetComponent<T>(this Node _node) where T : class
	{
		return GlobalFunctions.GetComponent<T>(_node);
	}

	/// <summary>
	/// As GlobalFunctions.snapToGrid: each axis rounded to the nearest multiple of the grid size.
	/// </summary>
	public static Vector3 snapToGrid(this Vector3 _position, Vector3 _grid_size)
	{
		return GlobalFunctions.snapToGrid(_position, _grid_size);
	}
}
