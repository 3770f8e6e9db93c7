/*
 * Moves a 3D camera over a flat scene using keyboard keys, an on-screen joystick and the mouse
 * wheel, and finds where the mouse ray meets the ground plane. The node stores itself in a static
 * instance when it enters the tree, and other code reaches the camera through it. _Input only
 * stores a pending wheel amount. The per-frame handler subscribed in _EnterTree applies panning
 * and that stored scroll, then clears it. When the game starts, the camera is recentred, and the
 * mobile canvas shows only while the game has started in mobile mode.
 */
using Godot;

public partial class SBMFR_CameraControls : Node
{
    #region SINGLETON
    /// <summary>
    /// Set in _EnterTree, and the_camera reads through it, so using the_camera before any instance
    /// enters the tree dereferences null.
    /// </summary>
    public static SBMFR_CameraControls instance;
    #endregion

    #region EXPOSED VARIABLES
    [Export] private bool debugging;
    [Export] private PrototypingAssets_KeyCode camera_forward_KeyCode;
    [Export] private PrototypingAssets_KeyCode camera_back_KeyCode;
    [Export] private PrototypingAssets_KeyCode camera_left_KeyCode;
    [Export] private PrototypingAssets_KeyCode camera_right_KeyCode;
    [Export] private ObservableFloat PRIVATE_movement_speed;
    [Export] private ObservableFloat PRIVATE_scroll_speed; // Scroll speed for track pad and mouse input
    [Export] private ObservableFloat PRIVATE_camera_height; // Current height of the camera
    [Export] private Camera3D my_Camera;
    /// <summary>
    /// Holds one pending wheel step between _Input and the next frame; the frame handler zeroes it
    /// after applying it.
    /// </summary>
    [Export] private float mouse_scroll_input = 0f; // Scroll input from mouse (positive for scroll up, negative for scroll down)

    [Export] private Control joystick;
    [Export] private CanvasGroup mobile_input_Canvas;
    #endregion

    #region PUBLIC PROPERTIES (NOT EXPOSED)
    public static Camera3D the_camera { get { return instance.my_Camera; } }

    public Vector3 plane_cast_mouse_position
    {
        get
        {
            Vector2 mousePos = GetViewport().GetMousePosition();
            Vector3 rayOrigin = the_camera.ProjectRayOrigin(mousePos);
            Vector3 rayDirection = the_camera.ProjectRayNormal(mousePos);
            // A plane through the origin with an up normal is the y = 0 ground. IntersectsRay
            // gives null when the ray is parallel to it or points away, such as a camera looking
            // upward; in that case Zero is returned.
            Plane target_layer = new Plane(Vector3.Up, 0);
            var intersection = target_layer.IntersectsRay(rayOrigin, rayDirection);

            if (intersection != null)
            {
                return (Vector3)intersection;
            }

            GlobalFunctions.printError($"why?!?!?", this);
            return Vector3.Zero;
        }
    }
    #endregion

    #region STANDARD GODOT FUNCTIONS
    public override void _EnterTree()
    {
        instance = this;
        PrototypingAssets.Onframe += EventReceiver_Onframe;
    }

    public override void _ExitTree()
    {
        PrototypingAssets.Onframe -= EventReceiver_Onframe;
    }

    public override void _Ready()
    {
        base._Ready();
        // The canvas is visible only when both flags are true; it is recomputed on every
        // game_started update below.
        mobile_input_Canvas.Visible = SBMFR_MainGameVariables.instance.game_started.value && SBMFR.instance.mobile_mode.value;

        SBMFR_MainGameVariables.instance.game_started.OnUpdate_true += EventReceiver_OnVariableUpdate_game_started_true;

        SBMFR_MainGameVariables.instance.game_started.OnUpdate += (game_started) =>
        {
            mobile_input_Canvas.Visible = SBMFR_MainGameVariables.instance.game_started.value && SBMFR.instance.mobile_mode.value;
        };
    }
    #endregion

    #region EVENT RECEIVING FUNCTIONS
    private void EventReceiver_OnVariableUpdate_game_started_true(ObservableBool _game_started)
    {
        if (debugging)
        {
            GlobalFunctions.print($"_game_started became true", this);
        }

        recentre();
    }
    #endregion

    #region CLASS-SPECIFIC FUNCTIONS
    public void recentre()
    {
        if (debugging)
        {
            GlobalFunctions.print($"Recentering camera", this);
        }

        // Resets X and Z to zero and puts Y at the stored height, so any height change made by the
        // up/down buttons is dropped here.
        my_Camera.Position = new Vector3(0, (float)PRIVATE_camera_height, 0);
    }
    #endregion

    #region INPUT HANDLING
    public override void _Input(InputEvent @event)
    {
        if (@event is InputEventMouseButton mouseButtonEvent && mouseButtonEvent.Pressed)
        {
            float scrollFactor = mouseButtonEvent.Factor;
            switch (mouseButtonEvent.ButtonIndex)
            {
                case MouseButton.WheelUp:
                    // A later wheel event in the same frame overwrites this value rather than
                    // adding to it, so only the last one counts.
                    mouse_scroll_input = scrollFactor;
                    break;
                case MouseButton.WheelDown:
                    mouse_scroll_input = -scrollFactor;
                    break;
            }
        }
    }
    #endregion
    
    #region BUTTON PRESSED EVENT RECEIVERS
    public void EventReceiver_OnUpButtonPressed()
    {
        float current_height = my_Camera.Position.Y;
        // Raises the camera by 10% of its height, for example from 20 to 22. At height 0 the
        // camera does not move.
        my_Camera.Position += new Vector3(0, current_height * 0.1f, 0);
    }

    public void EventReceiver_OnDownButtonPressed()
    {
        float current_height = my_Camera.Position.Y;
        // Lowers the camera by 10%, for example from 20 to 18, so repeated presses approach zero
        // without reaching it.
        my_Camera.Position += new Vector3(0, current_height * -0.1f, 0);
    }
    #endregion

    #region OTHER EVENT RECEIVERS
    private void EventReceiver_Onframe(PrototypingAssets.EventInfo_Onframe _EventInfo)
    {
        // Reads these values by property name from the joystick node's script, so the names must
        // match what that script exposes.
        bool joystick_is_pressed = (bool)joystick.Get("is_pressed");
        var joystick_vector2 = (Vector2)joystick.Get("output");
        // The joystick's Y maps to Z, so a positive Y moves toward +Z, the same direction as
        // Vector3.Back.
        Vector3 mobile_control = new Vector3(joystick_vector2.X, 0f, joystick_vector2.Y);
        Vector3 input_vector = Vector3.Zero;
        if (camera_forward_KeyCode.pressed)
        {
            input_vector += Vector3.Forward;
        }
        if (camera_left_KeyCode.pressed)
        {
            input_vector += Vector3.Left;
        }
        if (camera_back_KeyCode.pressed)
        {
            input_vector += Vector3.Back;
        }
        if (camera_right_KeyCode.pressed)
        {
            input_vector += Vector3.Right;
        }

        // Keys and joystick are summed without normalising. Diagonal keys move about 1.41 times
        // faster, and key and joystick input stack.
        input_vector += mobile_control;
        // Movement follows world axes whatever the camera's rotation, scaled by frame time and
        // speed.
        my_Camera.Position += input_vector * _EventInfo.delta_time * (float)PRIVATE_movement_speed;

        // Scrolling up (positive input) lowers the camera. For example, height 10, input 1 and
        // speed 2 give a new height of 8.
        if (Mathf.Abs(mouse_scroll_input) > 0.01f)
        {
            float new_height = PRIVATE_camera_height.value - mouse_scroll_input * (float)PRIVATE_scroll_speed;
            // Writing the new height back to the observable means a later recentre keeps the
            // scrolled height.
            PRIVATE_camera_height.value = new_height;
            my_Camera.Position = new Vector3(my_Camera.Position.X, new_height, my_Camera.Position.Z);
            if (debugging)
            {
                GlobalFunctions.print($"Scroll input: {mouse_scroll_input}, New height: {new_height}", this);
            }
            mouse_scroll_input = 0;
        }
    }
    #endregion
}
