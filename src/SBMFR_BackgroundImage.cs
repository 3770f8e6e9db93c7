/*
 * Loads per-map background PNGs from the user data directory onto two 3D sprites: one shown while
 * the main game has started, and one shown while the level editor is enabled. The node listens for
 * map loads only while it is in the tree. On each load, refresh reads both images from a folder
 * named by the map ID, sets the sprite textures and derives the shared scale values from pixel
 * size. It then sends the main-game image to the other peers as PNG bytes, and receivers apply it
 * only when the server sent it.
 */
using Godot;
using IO = System.IO;

public partial class SBMFR_BackgroundImage: Node{
    /// <summary>
    /// Shared observable values that receive the scaled pixel size of the last image loaded;
    /// refresh leaves y_scale negative.
    /// </summary>
    [Export] private ObservableFloat x_scale = null;
    [Export] private ObservableFloat y_scale = null;

    [Export] private Sprite3D level_editor_Sprite3D = null;
    [Export] private Sprite3D main_game_Sprite3D = null;

    /// <summary>
    /// Returns null when the file is missing or its bytes fail to decode as PNG; refresh passes an
    /// absolute path.
    /// </summary>
    public Texture2D LoadTextureFromUserDir(string path){
        if (!FileAccess.FileExists(path))
            return null;

        using var file = FileAccess.Open(path, FileAccess.ModeFlags.Read);
        var bytes = file.GetBuffer((long)file.GetLength());

        var img = new Image();
        if (img.LoadPngFromBuffer(bytes) != Error.Ok)
            return null;

        return ImageTexture.CreateFromImage(img);
    }

    public override void _EnterTree(){
        SBMFR_Map.OnloadMap += EventReceiver_OnloadMap;
    }

    public override void _ExitTree(){
        SBMFR_Map.OnloadMap -= EventReceiver_OnloadMap;
    }

    public override void _Ready(){
        // Visibility starts from the flags' current values, then follows their update events.
        main_game_Sprite3D.Visible = SBMFR_MainGameVariables.instance.game_started.value;
        SBMFR_MainGameVariables.instance.game_started.OnUpdate += EventReceiver_OnVariableUpdate_game_started;

        level_editor_Sprite3D.Visible = SBMFR_LevelEditor.instance.is_enabled.value;
        SBMFR_LevelEditor.instance.is_enabled.OnUpdate += LevelEditorEventReceiver_OnVariableUpdate_is_enabled;
    }

    private void EventReceiver_OnVariableUpdate_game_started(ObservableBool _game_started){
        main_game_Sprite3D.Visible = _game_started.value;
    }

    private void LevelEditorEventReceiver_OnVariableUpdate_is_enabled(ObservableBool _enabled){
        level_editor_Sprite3D.Visible = _enabled.value;
    }

    private void EventReceiver_OnloadMap(string _map_ID){
        refresh(_map_ID);
    }

    private void refresh(string _map_ID){
        var main_game_path = IO.Path.Combine(OS.GetUserDataDir(), _map_ID, "MainGame.png");
        var level_editor_path = IO.Path.Combine(OS.GetUserDataDir(), _map_ID, "LevelEditor.png");

        Texture2D texture;
        texture = LoadTextureFromUserDir(main_game_path);
        if (texture != null){
            main_game_Sprite3D.Texture = texture;

            // When both images load, the level editor image's size overwrites these values.
            x_scale.value = texture.GetWidth();
            y_scale.value = texture.GetHeight();
        }
        else{
            GlobalFunctions.print("couldn't find MainGame texture for this map...", this);
            main_game_Sprite3D.Texture = null;
        }

        texture = LoadTextureFromUserDir(level_editor_path);
        if (texture != null){
            level_editor_Sprite3D.Texture = texture;

            x_scale.value = texture.GetWidth();
            y_scale.value = texture.GetHeight();

            GD.Print("Loaded level editor image!");
        }
        else{
            GlobalFunctions.print("couldn't find a level editor image for this map...", this);
            level_editor_Sprite3D.Texture = null;
        }

        // Divides both values by ten until neither exceeds 1, keeping the aspect ratio. For
        // example, 1920x1080 takes four passes and ends at 0.192x0.108.
        while (x_scale.value > 1f || y_scale.value > 1f){
            x_scale.value /= 10f;
            y_scale.value /= 10f;
        }

        // Makes the vertical scale negative after shrinking, so the loop above only ever shrinks
        // positive values, and a load with no picture keeps the last picture's orientation.
        y_scale.value = -Mathf.Abs(y_scale.value);

        GlobalFunctions.print("sending over the main game texture...", this);
        // An empty array means there is no main-game image, and receivers clear their texture.
        if (main_game_Sprite3D.Texture == null)
            Rpc(
                nameof(ReceiveMainGameTexture), 
                new byte[]{}
                );

        else
            Rpc(
                nameof(ReceiveMainGameTexture), 
                main_game_Sprite3D.Texture.GetImage().SavePngToBuffer()
                );
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = false)]
    public void ReceiveMainGameTexture(byte[] pngBytes){
        // Calls from any peer other than the server are ignored. Because CallLocal is false, the
        // sending peer does not run this itself.
        if (Multiplayer.GetRemoteSenderId() != MultiplayerPeer.TargetPeerServer){
            GlobalFunctions.printWarning("why is this happening... returning", this);
            return;
        }

        if (pngBytes == null || pngBytes.Length == 0){
            main_game_Sprite3D.Texture = null;
            return;
        }

        var img = new Image();
        img.LoadPngFromBuffer(pngBytes);

        var tex = ImageTexture.CreateFromImage(img);

        main_game_Sprite3D.Texture = tex;
    }

}
