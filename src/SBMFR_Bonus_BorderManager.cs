using Godot;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;


public partial class SBMFR_Bonus_BorderManager:Node {
	[Export]
	bool debugging;

	[Export]
	SBMFR_Bonus my_Bonus;

	[Export]
	Godot.Collections.Array<PrototypingAssets_LineRenderer> my_LineRenderers = new Godot.Collections.Array<PrototypingAssets_LineRenderer>();

	[Export]
	PackedScene line_renderer_prefab; 

	public override void _EnterTree() {
		// subscribe to the events we care about
		my_Bonus.borders_string.OnUpdate+=(ObservableString a)=>{refreshBorders();};
		my_Bonus.border_width.OnUpdate+=(ObservableFloat a)=>{refreshBorders();};
		// Any tile changing team may change who holds the bonus, so the colour is recomputed.
		SBMFR_Tile.OnVariableUpdate_my_Team_ID_STATIC+=TileEventReceiver_OnVariableUpdate_my_Team_ID_STATIC;
		SBMFR_LevelEditor_BonusMode.OnVariableUpdate_selected_bonus+=EventReceiver_OnVariableUpdate_selected_bonus;
	}

	public override void _ExitTree() {
		// Lines are freed and static handlers detached so the shared events don't keep calling a
		// removed node.
		destroyLineRenderers();
		SBMFR_Tile.OnVariableUpdate_my_Team_ID_STATIC-=TileEventReceiver_OnVariableUpdate_my_Team_ID_STATIC;
		SBMFR_LevelEditor_BonusMode.OnVariableUpdate_selected_bonus-=EventReceiver_OnVariableUpdate_selected_bonus;
	}

	void destroyLineRenderers() {
		foreach (var liner in my_LineRenderers.Where((x)=>x is not null)) {
			GlobalFunctions.destroyNode(liner);
		}
		my_LineRenderers.Clear();
	}

	void TileEventReceiver_OnVariableUpdate_my_Team_ID_STATIC(SBMFR_Tile _Tile) {
		refreshMaterial();
	}

	void EventReceiver_OnVariableUpdate_selected_bonus(SBMFR_Bonus _new_value) {
		// refreshes the material whenever the selected thing changes, since this also affects the material
		refreshMaterial();
	}

	void refreshMaterial() {
		// sets the material of the line renderers based upon the State of the game.
		var new_material = CALCULATE_material();
		foreach (var liner in my_LineRenderers) {
			liner.material = new_material;
		}
	}

	StandardMaterial3D CALCULATE_material() {
		// go through each team, if any of them have the bonus, set it to their color.
		// The magic of our game happens because only one Team object will try to draw the bonus,
		// since only one team has the bonus
		var the_material=PrototypingAssets_Materials.black;
		foreach (var team in SBMFR_Team.all_instances) {
			if (team.hasBonus(my_Bonus)) {
				var local_team=SBMFR_Team.local_Team;
				// The colour shows only if the local team sees every tile. With no local team it
				// always shows.
				if (local_team!=null) {
					// check if the local team has sight of all the tiles of the bonus
					var has_sight=true;
					foreach (var tile in my_Bonus.my_Tiles) {
						if (local_team.hasSight(tile)==false) {
							has_sight=false;
							break;
						}
					}
					if (has_sight) {
						the_material=team.my_Material;
					}
				}
				// if we don't have a local team, skip the sight check
				else {
					if (debugging) {
						GlobalFunctions.print("returning the Material for the Team with ID = "+team.team_ID.value,this);
					}
					the_material=team.my_Material;
				}
			}
		}
		return the_material;
	}

	void refreshBorders() {
		// Old renderers are freed first so repeated updates replace lines rather than stacking
		// them.
		destroyLineRenderers();
		if (my_Bonus.borders_string.Count<=0) {return;}
		// Each "|"-separated chunk becomes its own line renderer, with comma-separated x,y,z
		// triples inside it.
		var chunks=my_Bonus.borders_string.value.Split("|");
		foreach (var chunk in chunks) {
			var liner=line_renderer_prefab.Instantiate() as PrototypingAssets_LineRenderer;
			AddChild(liner);
			var positions=new List<Vector3>();
			// Invariant culture keeps "." as the decimal separator on every locale. Malformed
			// numbers throw here.
			var temp_floats=chunk.Split(",").Select((x)=>float.Parse(x,CultureInfo.InvariantCulture)).ToArray();
			// Integer division drops leftover values, so 7 floats give 2 points and the 7th is
			// ignored.
			for (var i=0;i<temp_floats.Length/3;i++) {
				var x=temp_floats[i*3];
				var y=temp_floats[(i*3)+1];
				// Every point is drawn at height 0.01 whatever y is stored, keeping borders just
				// above the map.
				y=0.01f;
				var z=temp_floats[(i*3)+2];
				positions.Add(new Vector3(x,y,z));
			}
			liner.setPositions(positions.ToArray());
			liner.line_width=my_Bonus.border_width;
			my_LineRenderers.Add(liner);
		}
		// New renderers start without the team material, so it must be applied after they are
		// built.
		refreshMaterial();
	}
}
