/*
 * Holds one bonus's saved data as a Godot node: its name, an editor UI flag, a generation number,
 * tile ids, a border string and an RGB display color. Each instance adds itself to a shared static
 * list while it is in the tree and forwards changes to its tile ids through a static event, so a
 * single subscriber can watch every bonus. Borders live in one string of "|"-separated groups,
 * each a flat comma list of x,y,z triples written with invariant culture. addBorder appends to
 * that string, shiftVisuals rewrites it with an offset, and the reset handler clears it. The color
 * channels are turned into a new material at _Ready and again whenever any channel changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Godot;
using static GlobalFunctions;


public partial class SBMFR_Bonus : Node
{
    /// <summary>
    /// Contains every bonus currently in the scene tree, since entries are added in _EnterTree and
    /// removed in _ExitTree.
    /// </summary>
    public static ObservableList<SBMFR_Bonus> all_instances = new();

    /// <summary>
    /// Passes the bonus whose tile-id list changed, so listeners can tell instances apart without
    /// subscribing to each one.
    /// </summary>
    public static event Action<SBMFR_Bonus> OnVariableUpdate_my_Tile_IDs_STATIC;

    #region all the Exported variables to be saved
    [Export] private ObservableString PRIVATE_bonus_name;
    public ObservableString bonus_name {get{ return PRIVATE_bonus_name;}}


    [Export] private ObservableBool PRIVATE_show_level_editor_ui;
    public ObservableBool show_level_editor_ui {get{ return PRIVATE_show_level_editor_ui;}}


    [Export] private ObservableInt PRIVATE_generation;
    public ObservableInt generation {get{ return PRIVATE_generation;}}


    [Export] private ObservableIntList PRIVATE_my_Tile_IDs;
    public ObservableIntList my_Tile_IDs {get{ return PRIVATE_my_Tile_IDs;}}
    /// <summary>
    /// Built anew on each read by looking up every stored id; an id with no tile is reported and
    /// skipped, so this list can be shorter than my_Tile_IDs.
    /// </summary>
    public List<SBMFR_Tile> my_Tiles
    {
        get
        {
            List<SBMFR_Tile> returnValue = new List<SBMFR_Tile>();
            foreach(int id in my_Tile_IDs)
            {
                SBMFR_Tile thisSBMFR_Tile = (SBMFR_Tile)PrototypingAssets_Tile.GET_Tile(id);
                if(null == thisSBMFR_Tile)
                {
                    printError("why is there no Tile with the id = " + id, this);
                }
                else
                {
                    returnValue.Add(thisSBMFR_Tile);
                }
            }
            return returnValue;
        }
    }


    /// <summary>
    /// For example, a border of points (0,0,0) and (1,0,2) followed by a one-point border (3,1,0)
    /// is stored as "0,0,0,1,0,2|3,1,0".
    /// </summary>
    [Export] private ObservableString PRIVATE_borders_string;
    public ObservableString borders_string {get{ return PRIVATE_borders_string;}}


    [Export] private ObservableFloat PRIVATE_border_width;
    public ObservableFloat border_width {get{ return PRIVATE_border_width;}}


    /// <summary>
    /// Channels are divided by 255 when the material is built, so 0–255 maps to 0–1; for example,
    /// 128 gives about 0.502.
    /// </summary>
    [Export] private ObservableInt PRIVATE_show_bonuses_color_r;
    public ObservableInt show_bonuses_color_r {get{ return PRIVATE_show_bonuses_color_r;}}
    [Export] private ObservableInt PRIVATE_show_bonuses_color_g;
    public ObservableInt show_bonuses_color_g {get{ return PRIVATE_show_bonuses_color_g;}}
    [Export] private ObservableInt PRIVATE_show_bonuses_color_b;
    public ObservableInt show_bonuses_color_b {get{ return PRIVATE_show_bonuses_color_b;}}
    /// <summary>
    /// Replaced rather than edited on each color change, so anyone holding an earlier reference
    /// keeps the old color.
    /// </summary>
    public StandardMaterial3D show_bonuses_Material;
    #endregion

    

    #region Godot Methods
    public override void _EnterTree()
    {
        all_instances.Add(this);

        // These handlers ignore the new value: the tile-id handler forwards this instance, and the
        // color handlers rebuild the whole material.
        my_Tile_IDs.OnUpdate += (value) =>
        {
            OnVariableUpdate_my_Tile_IDs_STATIC?.Invoke(this);
        };

        PRIVATE_show_bonuses_color_r.OnUpdate += (value) =>
        {
            updateShowBonusesMaterial();
        };
        PRIVATE_show_bonuses_color_g.OnUpdate += (value) =>
        {
            updateShowBonusesMaterial();
        };
        PRIVATE_show_bonuses_color_b.OnUpdate += (value) =>
        {
            updateShowBonusesMaterial();
        };
    }
    public override void _ExitTree()
    {
        all_instances.Remove(this);
    }
    public override void _Ready()
    {
        // Builds the material once at start, so it exists even if no color channel ever changes.
        updateShowBonusesMaterial();
    }
    
    
    public void shiftVisuals(Godot.Vector3 _shift)
    {
        printWarning("unimplemented...", this);
        // An empty string means there are no borders; returning here avoids turning it into one
        // empty border.
        if(borders_string.value == "")
        {
            return;
        }
        string new_borders_string = "";
        string[] bordersStringSplited = borders_string.value.Split("|");
        foreach (string boarder in bordersStringSplited)
        {
            print(boarder, this);
            List<float> boarderpointsSplited = new List<float>();
            string[] boarderpointsSplitedString = boarder.Split(",");
            foreach(string boarderpointsSplitedString_i in boarderpointsSplitedString)
            {
                float coordinate;
                // Numbers are read with a dot decimal, as addBorder writes them. A number that fails
                // to parse becomes 0, so the point count per border stays the same.
                bool result = float.TryParse(boarderpointsSplitedString_i, NumberStyles.Float, CultureInfo.InvariantCulture, out coordinate);
                if(result)
                {
                    boarderpointsSplited.Add(coordinate);
                }
                else
                {
                    boarderpointsSplited.Add(0);
                }
                
            }
            string boarder_new = "";
            // Reads the coordinates in steps of three, so each border must hold a multiple of
            // three numbers. For example, "1,2,3" shifted by (0,1,0) becomes "1,3,3".
            for(int j = 0; j<boarderpointsSplited.Count; j+=3)
            {
                Vector3 point = new Vector3(boarderpointsSplited[j], boarderpointsSplited[j+1], boarderpointsSplited[j+2]);
                point = point + _shift;
                // The first point goes in without a leading comma, and later points are appended
                // with one.
                if(boarder_new == "")
                {
                    boarder_new = point.X.ToString(CultureInfo.InvariantCulture) + "," + point.Y.ToString(CultureInfo.InvariantCulture) + "," + point.Z.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    boarder_new = boarder_new + "," + point.X.ToString(CultureInfo.InvariantCulture) + "," + point.Y.ToString(CultureInfo.InvariantCulture) + "," + point.Z.ToString(CultureInfo.InvariantCulture);
                }
                    
            }
            // Rejoins the borders with "|" in their original order, so the segment count stays the
            // same.
            if(new_borders_string == "")
            {
                new_borders_string = boarder_new;
            }
            else
            {
                new_borders_string = new_borders_string + "|" + boarder_new;
            }
        }
        borders_string.value = new_borders_string;
    }
    #endregion



    private void updateShowBonusesMaterial()
    {
        show_bonuses_Material = new StandardMaterial3D();
        Color showBonusesColor = new Color((int)PRIVATE_show_bonuses_color_r/255.0f, (int)PRIVATE_show_bonuses_color_g/255.0f, (int)PRIVATE_show_bonuses_color_b/255.0f, 1.0f);
        show_bonuses_Material.AlbedoColor = showBonusesColor;
    }



    #region Godot Events
    /// <summary>
    /// The static event fires before the node is destroyed, so listeners still receive a live
    /// instance.
    /// </summary>
    public void OnselfDestructButtonPressed()
    {
        OnselfDestructFromLevelEditorUI?.Invoke(this);
        GlobalFunctions.destroyNode(this);
    }
    public static event Action<SBMFR_Bonus> OnselfDestructFromLevelEditorUI;
    public void EventReceiver_OnresetBordersButtonPressed()
    {
        // After this reset, addBorder starts a fresh string and shiftVisuals returns at once.
        borders_string.value = "";
    }
    #endregion



    /// <summary>
    /// An empty array returns early, so no empty segment ever appears between "|" separators.
    /// </summary>
    public void addBorder(Vector3[] _positions)
    {
        if(_positions.Length == 0)
        {
            return;
        }
        // 1. create a string that represents _positions
        string _positions_string = "";
        for(int i = 0; i<_positions.Length; i++)
        {
            if(i==0)
            {
                _positions_string = _positions_string+ _positions[i].X.ToString(CultureInfo.InvariantCulture) + "," + _positions[i].Y.ToString(CultureInfo.InvariantCulture) + "," + _positions[i].Z.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                _positions_string = _positions_string+ "," + _positions[i].X.ToString(CultureInfo.InvariantCulture) + "," + _positions[i].Y.ToString(CultureInfo.InvariantCulture) + "," + _positions[i].Z.ToString(CultureInfo.InvariantCulture);
            }
            
        }
        // 2. add this string to borders
            // 2.1 if borders is empty
            if(PRIVATE_borders_string.Count == 0)
            {
                // A count of zero is treated as having no borders yet, so the first border is
                // stored without a leading separator.
                PRIVATE_borders_string.value = _positions_string;
            }
            // 2.2 else
            else
            {
                // Each later border is joined with "|"; for example, "0,0,0" followed by "1,1,1"
                // gives "0,0,0|1,1,1".
                PRIVATE_borders_string.value = PRIVATE_borders_string.value + "|" + _positions_string;
            }
    }
}
