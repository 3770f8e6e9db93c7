/*
 * Polls one key each frame and exposes whether it is held, went down this frame, or came up this
 * frame, by comparing its state with the previous frame's.
 */
using Godot;

public partial class PrototypingAssets_KeyCode : Node
{
	[Export]
	public Key KeyToWatch = Key.Space;
	public bool pressed
	{
		get;
		private set;
	}
	public bool just_pressed
	{
		get;
		private set;
	}
	public bool just_released
	{
		get;
		private set;
	}
	private bool _wasPressedLastFrame;
	public override void _Process(double delta)
	{
		var isPressedThisFrame = Input.IsKeyPressed(KeyToWatch);

		// Calculate just_pressed and just_released
		just_pressed = isPressedThisFrame && !_wasPressedLastFrame;
		just_released = !isPressedThisFrame && _wasPressedLastFrame;

		// Update the pressed state
		pressed = isPressedThisFrame;
		// Saved only after the edge checks above, so that next frame compares against this frame's
		// state.
		_wasPressedLastFrame = isPressedThisFrame;
	}
}
