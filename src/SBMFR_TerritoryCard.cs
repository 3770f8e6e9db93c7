/*
 * Shows one territory card as a clickable button that tracks its own selection. Cards join a
 * shared static list while in the tree, so the static helpers and selection event cover every live
 * card. A left click while hovering toggles is_selected, which lifts or lowers the card and
 * notifies listeners. Setting my_Tile_ID redraws the card from its tile.
 */
using Godot;
using System;
using System.Linq;
using System.Collections.Generic;

public partial class SBMFR_TerritoryCard:TextureButton{
	public static List<SBMFR_TerritoryCard> all_instances = new();
	public static event Action<SBMFR_TerritoryCard> OnVariableUpdate_is_selected_STATIC;
	/// <summary>
	/// Yields selected cards' tile IDs in all_instances order, or an empty list when none are
	/// selected.
	/// </summary>
	public static List<int> selected_card_IDs {get=> all_instances.Where(x=>x.is_selected==true).ToList() is var selected && selected.Count==0 ? new() : selected.Select(x=> x.my_Tile_ID).ToList(); }
	public static Vector2 start_position {get => new(100f,500f); }
	
	bool is_hovering;
	/// <summary>
	/// Each assignment redraws the card, so the exported nodes must be set first.
	/// </summary>
	int PRIVATE_my_Tile_ID; public int my_Tile_ID {get=> PRIVATE_my_Tile_ID; set{ PRIVATE_my_Tile_ID=value; updateUI(); } }
	public static int GET_n_wilds(int[] _card_IDs) => _card_IDs.Where(x => x == PrototypingAssets_Tile.null_ID).Count();
	/// <summary>
	/// Card type is the ID modulo 3: remainder 1 infantry, 2 cavalry, 0 artillery, as in updateUI.
	/// </summary>
	public static int GET_n_infantry(int[] _card_IDs) => _card_IDs.Where(x => x%3==1).Count();
	public static int GET_n_cavalry(int[] _card_IDs) => _card_IDs.Where(x => x%3==2).Count();
	public static int GET_n_artillary(int[] _card_IDs) => _card_IDs.Where(x => x%3==0).Count();

	[Export] ObservableBool      is_selected;
	[Export] TextureRect         boxcast_Image;
	[Export] Label               tile_name_Text;
	[Export] Texture2D           wildcard_Texture;
	[Export] Texture2D           infantry_Texture;
	[Export] Texture2D           cavalry_Texture;
	[Export] Texture2D           artillary_Texture;


	public override void _EnterTree() {
		all_instances.Add(this);
		is_selected.OnUpdate              += EventReceiver_OnVariableUpdate_is_selected;
		// Static listeners receive the card itself, not the bool.
		is_selected.OnUpdate              += (_)=>OnVariableUpdate_is_selected_STATIC?.Invoke(this);
		MouseEntered                      += OnMouseEntered;
		MouseExited                       += OnMouseExited;
		PrototypingAssets.Onframe         += EventReceiver_Onframe;
	}
	public override void _ExitTree() {
		all_instances.Remove(this);
		PrototypingAssets.Onframe -= EventReceiver_Onframe;
	}
	void EventReceiver_Onframe(PrototypingAssets.EventInfo_Onframe _EventInfo) {
		// Toggles once per click, only while the pointer is over this card.
		if (Input.IsActionJustPressed("mouse_left") && is_hovering)
			is_selected.toggle();
	}
	
	void EventReceiver_OnVariableUpdate_is_selected(ObservableBool _is_selected) {
		var position=Position;
		// Selected cards rise 60 units to Y 440; unselected sit at Y 500; X is kept.
		if(is_selected)
			Position=new(position.X, start_position.Y-60f);
		else
			Position=new(position.X, start_position.Y);
	}
	
	void updateUI() {
		var tile=PrototypingAssets_Tile.GET_Tile(PRIVATE_my_Tile_ID);
		// Without a tile the card shows as a wildcard, image and name hidden.
		if (tile==null) {
			boxcast_Image.Visible = false;
			tile_name_Text.Visible = false;
			TextureNormal = wildcard_Texture;
			return;
		}

		boxcast_Image.Visible = true;
		tile_name_Text.Visible = true;
		// For example ID 7 gives infantry, 8 cavalry, 9 artillery.
		int territory_type=PRIVATE_my_Tile_ID%3;
		if (territory_type==1)
			TextureNormal = infantry_Texture;
		if (territory_type==2)
			TextureNormal = cavalry_Texture;
		if (territory_type==0)
			TextureNormal = artillary_Texture;

		tile_name_Text.Text = tile.tile_name.value;
		boxcast_Image.Texture = tile.shape_preview_Texture2D;
		var team = ((SBMFR_Tile)tile).my_Team;
		if (team == null)
			boxcast_Image.Modulate = SBMFR.instance.neutral_Team_Material.AlbedoColor;
		else
			boxcast_Image.Modulate = team.my_Material.AlbedoColor;
	}

	public void OnMouseEntered() => is_hovering=true;
	public void OnMouseExited() => is_hovering=false;
}
