/*
 * Holds a scene-wide registry of shared game assets that are all assigned through exported fields
 * in the inspector: team, neutral, blizard and fow materials, the mobile_mode observable,
 * technology and item data, input key codes and player avatars. When the node enters the tree it
 * makes itself the static instance, makes sure the user data directory exists on disk, and
 * registers UI translation strings with PrototypingAssets. Other code reaches the data through
 * SBMFR.instance and looks up item and technology records by passing the static name strings to
 * GET_ItemData and GET_TechnologyData. Because instance is only set in _EnterTree, reads made
 * before this node enters the tree find it null.
 */
using Godot;
using System;
using Godot.Collections;

public partial class SBMFR : Node
{
	/// <summary>
	/// Assigned in _EnterTree; if more than one SBMFR enters the tree, the last one to enter
	/// replaces the earlier one. The private setter keeps other classes from changing it.
	/// </summary>
	public static SBMFR instance { get; private set; }
	/// <summary>
	/// Exported list filled in the inspector; being a public field, any code can also replace or
	/// edit it at run time.
	/// </summary>
	[Export] public Godot.Collections.Array<StandardMaterial3D> team_materials = new Godot.Collections.Array<StandardMaterial3D>();
	/// <summary>
	/// Read-only views of the exported PRIVATE_ fields below: the inspector sets the values, and
	/// other code can read but not reassign them through these properties.
	/// </summary>
	public StandardMaterial3D neutral_Team_Material{get{return PRIVATE_neutral_Team_Material;}}
	public StandardMaterial3D blizard_Material{get{return PRIVATE_blizard_Material;}}
	public ShaderMaterial fow_Material{get{return PRIVATE_fow_Material;}}
	public ObservableBool mobile_mode{get{return PRIVATE_mobile_mode;}}
	
	/// <summary>
	/// Backing fields for the properties above; if one is left unset in the inspector it stays
	/// null, and so does the matching property.
	/// </summary>
	[Export] ObservableBool PRIVATE_mobile_mode;
	[Export] StandardMaterial3D PRIVATE_neutral_Team_Material;
	[Export] StandardMaterial3D PRIVATE_blizard_Material;
	[Export] ShaderMaterial PRIVATE_fow_Material;
	
	/// <summary>
	/// Searched in array order by GET_TechnologyData, so when two entries share a tech_name the
	/// earlier one wins.
	/// </summary>
	[Export] public Godot.Collections.Array<SBMFR_TechnologyData> all_TechnologyData = new Godot.Collections.Array<SBMFR_TechnologyData>();
	[GlobalClass]
	public partial class TechnologyData : Resource
	{
		/// <summary>
		/// Exported so each field's value is set on the resource in the inspector rather than in
		/// code.
		/// </summary>
		[Export] public string tech_name;
		[Export] public Texture2D icon;
		[Export] public string description;
		[Export] public int cost;
	}

	/// <summary>
	/// Searched in array order by GET_ItemData; null slots are skipped by that lookup's
	/// null-conditional check.
	/// </summary>
	[Export] public Godot.Collections.Array<SBMFR_ItemData> all_ItemData = new Godot.Collections.Array<SBMFR_ItemData>();
	
	/// <summary>
	/// Every key getter reads through the static instance rather than this, so any SBMFR object
	/// returns the values of whichever one last entered the tree, and reading one before any SBMFR
	/// has entered throws a NullReferenceException.
	/// </summary>
	public PrototypingAssets_KeyCode confirm_action_KeyCode{get{return instance.PRIVATE_confirm_action_KeyCode;}}
	public PrototypingAssets_KeyCode show_player_list_KeyCode{get{return instance.PRIVATE_show_player_list_KeyCode;}}
	public PrototypingAssets_KeyCode escape_KeyCode{get{return instance.PRIVATE_escape_KeyCode;}}
	public PrototypingAssets_KeyCode space_KeyCode{get{return instance.PRIVATE_space_KeyCode;}}
	public PrototypingAssets_KeyCode left_arrow_KeyCode{get{return instance.PRIVATE_left_arrow_KeyCode;}}
	public PrototypingAssets_KeyCode right_arrow_KeyCode{get{return instance.PRIVATE_right_arrow_KeyCode;}}
	public PrototypingAssets_KeyCode up_arrow_KeyCode{get{return instance.PRIVATE_up_arrow_KeyCode;}}
	public PrototypingAssets_KeyCode down_arrow_KeyCode{get{return instance.PRIVATE_down_arrow_KeyCode;}}
	public PrototypingAssets_KeyCode g_KeyCode{get{return instance.PRIVATE_g_KeyCode;}}
	public PrototypingAssets_KeyCode c_KeyCode{get{return instance.PRIVATE_c_KeyCode;}}
	public PrototypingAssets_KeyCode left_shift_KeyCode{get{return instance.PRIVATE_left_shift_KeyCode;}}
	public PrototypingAssets_KeyCode tab_KeyCode{get{return instance.PRIVATE_tab_KeyCode;}}

	/// <summary>
	/// Exported backing fields for the key-code getters above; nothing in this class assigns them,
	/// so their values come only from the inspector.
	/// </summary>
	[Export] PrototypingAssets_KeyCode PRIVATE_confirm_action_KeyCode;
	[Export] PrototypingAssets_KeyCode PRIVATE_show_player_list_KeyCode;
	[Export] PrototypingAssets_KeyCode PRIVATE_escape_KeyCode;
	[Export] PrototypingAssets_KeyCode PRIVATE_space_KeyCode;
	[Export] PrototypingAssets_KeyCode PRIVATE_left_arrow_KeyCode;
	[Export] PrototypingAssets_KeyCode PRIVATE_right_arrow_KeyCode;
	[Export] PrototypingAssets_KeyCode PRIVATE_up_arrow_KeyCode;
	[Export] PrototypingAssets_KeyCode PRIVATE_down_arrow_KeyCode;
	[Export] PrototypingAssets_KeyCode PRIVATE_g_KeyCode;
	[Export] PrototypingAssets_KeyCode PRIVATE_c_KeyCode;
	[Export] PrototypingAssets_KeyCode PRIVATE_left_shift_KeyCode;
	[Export] PrototypingAssets_KeyCode PRIVATE_tab_KeyCode;
	
	[Export] Godot.Collections.Array<Texture2D> PRIVATE_player_avatars = new Godot.Collections.Array<Texture2D>();
	/// <summary>
	/// Like the key getters, goes through SBMFR.instance and hands back that instance's array
	/// object itself, so edits made through it change the array every other reader sees.
	/// </summary>
	public Godot.Collections.Array<Texture2D> player_avatars{get{return SBMFR.instance.PRIVATE_player_avatars;}}
	
	public override void _EnterTree()
	{
		// Set first so that the rest of this method, and any node that enters the tree afterwards,
		// can reach the registry through SBMFR.instance.
		instance = this;
		
		//user data
		string user_data_dir_path = OS.GetUserDataDir();
		if(!System.IO.Directory.Exists(user_data_dir_path))
		{
			GlobalFunctions.print("creating user data directory... "+user_data_dir_path,this);
			System.IO.Directory.CreateDirectory(user_data_dir_path);
		}
		else{GlobalFunctions.print("user data directory alread exists... "+user_data_dir_path,this);}
		GlobalFunctions.printWarning("need to work out exactly how to use this for now its fine but later could be an issue",this);
		
		//translations
		PrototypingAssets.translations.Add("Account System",new string[]{"Account System","Sistema de Cuentas","Système de compte","Kontosystem"});
		// Each entry maps a lookup key to four strings whose order must be the same in every entry
		// (English, Spanish, French, German here), because one language index picks the same
		// column for all keys.
		PrototypingAssets.translations.Add("Server Browser",new string[]{"Server Browser","Navegador de servidores","Navigateur de serveurs","Server-Browser"});
		PrototypingAssets.translations.Add("Hello",new string[]{"Hello","Hola","Bonjour","Hallo"});
		PrototypingAssets.translations.Add("Deploy",new string[]{"Deploy","Desplegar","Déployer","Aufstellen"});
		PrototypingAssets.translations.Add("Attack",new string[]{"Attack","Atacar","Attaquer","Angreifen"});
		PrototypingAssets.translations.Add("Fortify",new string[]{"Fortify","Fortalecer","Fortifier","Befestigen"});
		PrototypingAssets.translations.Add("Capture",new string[]{"Capture","Capturar","Capturer","Gefangennahme"});
		// The key is what code looks up, not the displayed English text: looking up "Capital
		// Placement" yields "Place Capital" in English.
		PrototypingAssets.translations.Add("Capital Placement",new string[]{"Place Capital","Capital de Colocación","Capital de placement","Platzierungskapital"});
		PrototypingAssets.translations.Add("Waiting",new string[]{"Waiting","espera","attente","Warten"});
		PrototypingAssets.translations.Add("Force Trade In",new string[]{"Force Trade In","Forzar el intercambio","Forcer l'échange","Inzahlungnahme erzwingen"});
		PrototypingAssets.translations.Add("Language",new string[]{"Language","Idioma","Langue","Sprache"});
		PrototypingAssets.translations.Add("Graphics",new string[]{"Graphics","Grafismo","Graphisme","Graphik"});
		PrototypingAssets.translations.Add("Audio",new string[]{"Audio","Audio","Audio","Audio"});
		PrototypingAssets.translations.Add("Input",new string[]{"Input","Entrada","Entrée","Eingabe"});
		PrototypingAssets.translations.Add("Other",new string[]{"Other","Otro","autre","andere"});
		PrototypingAssets.translations.Add("Quit",new string[]{"Quit","renunciar","démissionner","verlassen"});
		PrototypingAssets.translations.Add("Credits",new string[]{"Credits","Créditos","Crédits","Kredite"});
		PrototypingAssets.translations.Add("Replay System",new string[]{"Replay System","Sistema de repetición","Système de relecture","Wiederholungssystem"});
		PrototypingAssets.translations.Add("Level Editor",new string[]{"Level Editor","Editor de niveles","Éditeur de niveau","Level-Editor"});
		PrototypingAssets.translations.Add("Create",new string[]{"Create","crear","créer","schaffen"});
		PrototypingAssets.translations.Add("Join",new string[]{"Join","Juntar","Unir","Verbinden"});
		PrototypingAssets.translations.Add("Settings",new string[]{"Settings","Ajustes","Décors","Kulissen"});
		PrototypingAssets.translations.Add("Community",new string[]{"Community","Comunidad","Communauté","Gemeinschaft"});
		PrototypingAssets.translations.Add("Find Game",new string[]{"Find Game","Buscar juego","Trouver le jeu","Spiel finden"});
		PrototypingAssets.translations.Add("Join Team",new string[]{"Join Team","Únete al equipo","Rejoindre l'équipe","Treten Sie dem Team bei"});
		PrototypingAssets.translations.Add("Copy",new string[]{"Copy","copiar","copier","kopieren"});
		PrototypingAssets.translations.Add("Paste",new string[]{"Paste","pegar","pâte","Kleister"});
		PrototypingAssets.translations.Add("Return To Main Menu",new string[]{"Return To Main Menu","Volver al menú principal","Retour au menu principal","Zurück zum Hauptmenü"});
		PrototypingAssets.translations.Add("Instructions",new string[]{"Instructions","Instrucciones","Instructions","Anweisungen"});
		PrototypingAssets.translations.Add("Save Map",new string[]{"Save Map","Guardar mapa","Enregistrer la carte","Karte speichern"});
		PrototypingAssets.translations.Add("Load Map",new string[]{"Load Map","Cargar mapa","Carte de charge","Karte laden"});
		PrototypingAssets.translations.Add("Handles Width",new string[]{"Handles Width","Ancho de los mangos","Largeur des poignées","Breite der Griffe"});
		PrototypingAssets.translations.Add("Grid Size",new string[]{"Grid Size","Tamaño de la cuadrícula","Taille de la grille","Rastergröße"});
		PrototypingAssets.translations.Add("Show Mesh",new string[]{"Show Mesh","Mostrar malla","Afficher le maillage","Mesh anzeigen"});
		PrototypingAssets.translations.Add("Show Line",new string[]{"Show Line","Mostrar línea","Afficher la ligne","Linie anzeigen"});
		PrototypingAssets.translations.Add("Start Game",new string[]{"Start Game","Iniciar juego","Démarrer le jeu","Spiel starten"});
		PrototypingAssets.translations.Add("Close",new string[]{"Close","Cerrar","Fermer","Schließen"});
		PrototypingAssets.translations.Add("Import",new string[]{"Import","Importación","Importation","Importieren"});
		PrototypingAssets.translations.Add("Trade (Fixed)",new string[]{"Trade (Fixed)","Comercio (fijo)","Commerce (fixe)","Handel (Fest)"});
		PrototypingAssets.translations.Add("Trade (Progressive)",new string[]{"Trade (Progressive)","Comercio (Progresivo)","Commerce (progressif)","Handel (progressiv)"});
		PrototypingAssets.translations.Add("Trade (Geometric)",new string[]{"Trade (Geometric)","Comercio (Geométrico)","Commerce (géométrique)","Handel (geometrisch)"});
		PrototypingAssets.translations.Add("End Turn",new string[]{"End Turn","Fin de turno","Fin de tour","Ende der Kurve"});
		PrototypingAssets.translations.Add("Go To Fortify State",new string[]{"Go To Fortify State","Ir a Fortificar Estado","Aller à Fortifier l'État","Gehe zu Fortify State"});
		PrototypingAssets.translations.Add("Show Bonuses",new string[]{"Show Bonuses","Mostrar bonificaciones","Afficher les bonus","Boni anzeigen"});
		PrototypingAssets.translations.Add("Turn",new string[]{"Turn","Giro","Tourner","Drehen"});
		PrototypingAssets.translations.Add("Make Alliance",new string[]{"Make Alliance","Hacer alianza","Faire alliance","Allianz schließen"});
		PrototypingAssets.translations.Add("Break Alliance",new string[]{"Break Alliance","Romper alianza","Briser l'alliance","Allianz brechen"});
		PrototypingAssets.translations.Add("Bonus Mode",new string[]{"Bonus Mode","Modo de bonificación","Bonus Mode","Bonus-Modus"});
		PrototypingAssets.translations.Add("Create Tile Mode",new string[]{"Create Tile Mode","Modo Crear mosaico","Créer un mode de mosaïque","Kachelmodus erstellen"});
		PrototypingAssets.translations.Add("Edit Tile Mode",new string[]{"Edit Tile Mode","Editar modo de mosaico","Modifier le mode de mosaïque","Kachelmodus bearbeiten"});
		PrototypingAssets.translations.Add("Graph Mode",new string[]{"Graph Mode","Modo gráfico","Mode graphique","Diagramm-Modus"});
		PrototypingAssets.translations.Add("Line Mode",new string[]{"Line Mode","Modo de línea","Mode ligne","Linien-Modus"});
		PrototypingAssets.translations.Add("Import Mode",new string[]{"Import Mode","Modo de importación","Mode d'importation","Import-Modus"});
		PrototypingAssets.translations.Add("Join Server",new string[]{"Join Server","Unirse al servidor","Rejoindre le serveur","Server beitreten"});
		PrototypingAssets.translations.Add("Go To Lobby",new string[]{"Go To Lobby","Ir al vestíbulo","Aller dans le hall","Geh in die Lobby"});
	}

	/// <summary>
	/// Constant names that must equal an SBMFR_ItemData.item_name exactly; string == is ordinal and
	/// case-sensitive, so "LandMine" would not match an asset named "Landmine".
	/// </summary>
	public static string item_type_nuke{get{return "Nuke";}}
	public static string item_type_landmine{get{return "LandMine";}}
	public static string item_type_airstrike{get{return "AirStrike";}}
	public static string item_type_stable_portal_gun{get{return "Stable Portal Gun";}}
	public static string item_type_blizard_bomb{get{return "Blizard Bomb";}}
	public static string item_type_capital{get{return "Capital";}}
	public static string item_type_mercenary{get{return "Mercenary";}}
	public SBMFR_ItemData GET_ItemData(string _item_type)
	{
		// Linear scan that returns the first entry whose item_name equals _item_type, or null when
		// none does. Because ?. turns a null slot into a null name, a null _item_type stops at the
		// first null slot or nameless entry; for example with all_ItemData = [null, nuke],
		// GET_ItemData(null) returns the null first slot.
		foreach(SBMFR_ItemData _data in all_ItemData)
		{
			if(_data?.item_name == _item_type)
			{
				return _data;
			}
		}
		return null;
	}

	/// <summary>
	/// Names compared with SBMFR_TechnologyData.tech_name by GET_TechnologyData, using the same
	/// exact, case-sensitive match as the item names.
	/// </summary>
	public static string technology_spy_satellite{get{return "Spy Satellite";}}
	public static string technology_hydrogen_bomb{get{return "Hydrogen Bomb";}}
	public static string technology_national_unity{get{return "National Unity";}}
	public static string technology_elite_troops{get{return "Elite Troops";}}
	public SBMFR_TechnologyData GET_TechnologyData(string _tech_name)
	{
		// Same first-match scan as GET_ItemData, but each element is dereferenced without a null
		// check, so the array must hold no null slot before the match. It returns null when
		// nothing matches, including when the list is empty.
		foreach(SBMFR_TechnologyData _data in all_TechnologyData)
		{
			if(_data.tech_name == _tech_name)
			{
				return _data;
			}
		}
		return null;
	}
}
