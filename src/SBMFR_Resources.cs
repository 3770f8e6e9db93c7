/*
 * Every static getter goes through instance, so none can be read before this node has entered the
 * tree. If a second node of this type enters later, its prefabs replace the first one's.
 */
using Godot;

/// <summary>
/// The prefabs that code instantiates, set on the one node of the scene and read through static
/// getters.
/// </summary>
public partial class SBMFR_Resources : Node
{
	public static SBMFR_Resources instance {get; private set;}

	[Export] private PackedScene PRIVATE_team_prefab;
	[Export] private PackedScene PRIVATE_tile_prefab;
	[Export] private PackedScene PRIVATE_bonus_prefab;
	[Export] private PackedScene PRIVATE_permanent_line_prefab;
	[Export] private PackedScene PRIVATE_arrow_prefab;
	[Export] private PackedScene PRIVATE_nuke_prefab;
	[Export] private PackedScene PRIVATE_text_emitter_text;
	[Export] private PackedScene PRIVATE_battle_log_text_prefab;
	[Export] private PackedScene PRIVATE_disease_prefab;
	[Export] private PackedScene PRIVATE_disease_case_prefab;
	[Export] private PackedScene PRIVATE_level_editor_handle_prefab;

	/// <summary>
	/// Returns the scene as set in the inspector; an unset one comes back null, and instantiating
	/// it throws a NullReferenceException.
	/// </summary>
	public static PackedScene team_prefab { get => instance.PRIVATE_team_prefab; }
	public static PackedScene tile_prefab { get => instance.PRIVATE_tile_prefab; }
	public static PackedScene bonus_prefab { get => instance.PRIVATE_bonus_prefab; }
	public static PackedScene permanent_line_prefab { get => instance.PRIVATE_permanent_line_prefab; }
	public static PackedScene arrow_prefab { get => instance.PRIVATE_arrow_prefab; }
	public static PackedScene nuke_prefab { get => instance.PRIVATE_nuke_prefab; }
	public static PackedScene text_emitter_text { get => instance.PRIVATE_text_emitter_text; }
	public static PackedScene battle_log_text_prefab { get => instance.PRIVATE_battle_log_text_prefab; }
	public static PackedScene disease_prefab { get => instance.PRIVATE_disease_prefab; }
	public static PackedScene disease_case_prefab { get => instance.PRIVATE_disease_case_prefab; }
	public static PackedScene level_editor_handle_prefab { get => instance.PRIVATE_level_editor_handle_prefab; }

	public override void _EnterTree()
	{
		// Godot enters a parent before its children, and earlier siblings' subtrees first, so
		// nodes below or after this one can use the getters in their own _EnterTree.
		instance = this;
	}
}
