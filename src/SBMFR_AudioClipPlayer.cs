/*
 * Plays sound effects in response to static game events raised by teams, nukes and territory
 * cards. The handlers are subscribed in _EnterTree and removed in _ExitTree, so they only fire
 * while this node is in the scene tree. Most action handlers stay silent while the replay system
 * is stepping backward. When a local team exists, they also play only if that team can see the
 * tiles involved. AI deploy sounds are throttled through one shared timestamp, and a dedicated
 * player carries the nuke flight sound while any nukes exist.
 */
using Godot;
using System.Collections.Generic;
using System.Linq;

public partial class SBMFR_AudioClipPlayer : Node
{
	[Export]	private ResourceLoader_AudioStream deploy_AudioClip;
	[Export]	private ResourceLoader_AudioStream attack_AudioClip;
	[Export]	private ResourceLoader_AudioStream fortify_AudioClip;
    [Export]    private ResourceLoader_AudioStream capture_AudioClip;
	[Export]	private ResourceLoader_AudioStream placeCapital_AudioClip;
	[Export]	private ResourceLoader_AudioStream landmine_AudioClip;
	[Export]	private ResourceLoader_AudioStream nuke_explode_AudioClip;
	[Export]	private ResourceLoader_AudioStream airstrike_AudioClip;
	[Export]	private ResourceLoader_AudioStream select_territory_card_AudioClip;
	[Export]	private ResourceLoader_AudioStream start_local_Teams_turn_AudioClip;
    [Export]	private AudioStreamPlayer PRIVATE_nuke_flying_AudioSource;



    /// <summary>
    /// True only when a replay system instance exists and its backward-step flag is set; action
    /// handlers return early on it so that rewinding does not replay their sounds.
    /// </summary>
    bool stepping_back => SBMFR_ReplaySystem.instance != null && SBMFR_ReplaySystem.instance.step_backward_flag.value;

    /// <summary>
    /// Game time before which further AI deploy sounds are dropped; starting at 0 means it blocks
    /// nothing at a non-negative game time.
    /// </summary>
    float ai_spam_prevention_deploy_time = 0;



    public override void _EnterTree()
    {
        SBMFR_Team.Ondeploy += EventReceiver_Ondeploy;
        SBMFR_Team.Onattack += EventReceiver_Onattack;
		SBMFR_Team.Onfortify += EventReceiver_Onfortify;
		SBMFR_Team.Oncapture += EventReceiver_Oncapture;
		SBMFR_Team.OnplaceCapital += EventReceiver_OnplaceCapital;
		SBMFR_Team.OndetonateLandMines += EventReceiver_OndetonateLandMines;
		SBMFR_Team.OnuseItem += EventReceiver_OnuseItem;
		SBMFR_Team.OnstartTurn += EventReceiver_OnstartTurn;
        SBMFR_NukePrefab.all_instances.OnUpdate += EventReceiver_OnnukePrefabListUpdate;
        SBMFR_NukePrefab.Onexplode += EventReceiver_Onexplode;
        SBMFR_TerritoryCard.OnVariableUpdate_is_selected_STATIC += SBMFR_TerritoryCardEventReceiver_OnVariableUpdate_is_selected_STATIC;
    } // EnterTree
    /// <summary>
    /// Removes exactly the handlers added in _EnterTree; without this the static events would keep
    /// calling into a node that has left the tree.
    /// </summary>
    public override void _ExitTree()
    {
        SBMFR_Team.Ondeploy -= EventReceiver_Ondeploy;
        SBMFR_Team.Onattack -= EventReceiver_Onattack;
		SBMFR_Team.Onfortify -= EventReceiver_Onfortify;
		SBMFR_Team.Oncapture -= EventReceiver_Oncapture;
		SBMFR_Team.OnplaceCapital -= EventReceiver_OnplaceCapital;
		SBMFR_Team.OndetonateLandMines -= EventReceiver_OndetonateLandMines;
		SBMFR_Team.OnuseItem -= EventReceiver_OnuseItem;
		SBMFR_Team.OnstartTurn -= EventReceiver_OnstartTurn;
        SBMFR_NukePrefab.all_instances.OnUpdate -= EventReceiver_OnnukePrefabListUpdate;
        SBMFR_NukePrefab.Onexplode -= EventReceiver_Onexplode;
        SBMFR_TerritoryCard.OnVariableUpdate_is_selected_STATIC -= SBMFR_TerritoryCardEventReceiver_OnVariableUpdate_is_selected_STATIC;
    } // ExitTree


    /// <summary>
    /// The card's new value is never read, so any update of the flag plays the click, with no
    /// replay or sight check.
    /// </summary>
    private void SBMFR_TerritoryCardEventReceiver_OnVariableUpdate_is_selected_STATIC(SBMFR_TerritoryCard _TerritoryCard)
    {
        GlobalFunctions.PlayOneShot(this, select_territory_card_AudioClip.loaded_AudioStream);
    }
	private void EventReceiver_OnuseItem(SBMFR_Team.EventInfo_OnuseItem _EventInfo)
	{
        if (stepping_back) return;
        // With no local team the sight check is skipped, and every item use goes on to the type
        // test.
        if (SBMFR_Team.local_Team != null){
			if (!SBMFR_Team.local_Team.hasSight(_EventInfo.Tile))	return;
		}
		
		// Only airstrike items have a sound here; every other item type stays silent.
		if (_EventInfo.item_type == SBMFR.item_type_airstrike){
			GlobalFunctions.PlayOneShot(this, airstrike_AudioClip.loaded_AudioStream);
		}
	}
	
	/// <summary>
	/// Not gated by replay or sight; it plays only when the team whose turn starts is the local
	/// one.
	/// </summary>
	private void EventReceiver_OnstartTurn(SBMFR_Team _Team)
	{
		if (_Team.is_local_Team.value){
			GlobalFunctions.PlayOneShot(this, start_local_Teams_turn_AudioClip.loaded_AudioStream);
		}
	}
	
	private void EventReceiver_Onexplode(SBMFR_NukePrefab _NukePrefab)
	{
		GlobalFunctions.PlayOneShot(this, nuke_explode_AudioClip.loaded_AudioStream);
	}
	
	/// <summary>
	/// Runs on every change to the nuke list; AudioStreamPlayer.Play starts from the beginning, so
	/// each change that leaves nukes in flight restarts the flight sound rather than layering it.
	/// </summary>
	private void EventReceiver_OnnukePrefabListUpdate()
	{
		if (SBMFR_NukePrefab.all_instances.Count > 0){
			PRIVATE_nuke_flying_AudioSource.Play();
		}
		else {
			PRIVATE_nuke_flying_AudioSource.Stop();
		}
	}
	
    private void EventReceiver_Ondeploy(SBMFR_Team.EventInfo_Ondeploy _EventInfo)
    {
        if (stepping_back) return;
        // A null result means no human player controls the deploying team, and only those deploys
        // are throttled.
        SBMFR_HumanPlayer HumanPlayer = SBMFR_HumanPlayer.GET_HumanPlayer(_EventInfo.team);
		if (HumanPlayer == null){
			// Example: with a 0.5 s clip, an AI deploy at t=10 plays and sets the window to 10.5,
			// so a deploy at 10.2 is dropped and one at 10.5 plays. The window is set before the
			// sight check, so an unseen AI deploy still mutes visible ones until it would have
			// ended.
			if ((float)SBMFR_MainGameVariables.instance.current_time < ai_spam_prevention_deploy_time){
				return; // ignore repeat deploy sounds from AI while the previous one is still playing
			}
			else {
				ai_spam_prevention_deploy_time = (float)SBMFR_MainGameVariables.instance.current_time + deploy_AudioClip.length;
			}
		}

		if (SBMFR_Team.local_Team != null){
			if (!SBMFR_Team.local_Team.hasSight(_EventInfo.tile))	return;
		}
		
		GlobalFunctions.PlayOneShot(this, deploy_AudioClip.loaded_AudioStream);
    } // EventReceiver_Ondeploy

    private void EventReceiver_Onattack(SBMFR_Team.EventInfo_Onattack _EventInfo)
    {
        if (stepping_back) return;
		GlobalFunctions.printWarning("need to prevent ai spam...", this);
		if (SBMFR_Team.local_Team != null){
			// only do this sound if we can see both the tile where the attack originated AND the tile where the attack terminates.
			if (!(SBMFR_Team.local_Team.hasSight(_EventInfo.attack_start) && SBMFR_Team.local_Team.hasSight(_EventInfo.attack_target)))	return;
		}
        GlobalFunctions.PlayOneShot(this, attack_AudioClip.loaded_AudioStream);
    } // EventReceiver_Onattack
    private void EventReceiver_Onfortify(SBMFR_Team.EventInfo_Onfortify _EventInfo)
    {
        if (stepping_back) return;
		GlobalFunctions.printWarning("need to prevent ai spam...", this);
		if (SBMFR_Team.local_Team != null){
			bool has_sight = false;
			// The path comes from the fortifying team's own pathfinding; the sound plays if the
			// local team sees at least one tile on it, and an empty path counts as unseen.
			List<SBMFR_Tile> TilePath = _EventInfo.fortify_start.my_Team.findPath(_EventInfo.fortify_start, _EventInfo.fortify_target);
			foreach (SBMFR_Tile TilePath_element in TilePath){
				if (SBMFR_Team.local_Team.hasSight(TilePath_element)){
					has_sight = true;
					break;
				}
			}
			if (!has_sight)	return;
		}
        GlobalFunctions.PlayOneShot(this, fortify_AudioClip.loaded_AudioStream);
    } // EventReceiver_Onfortify
    private void EventReceiver_Oncapture(SBMFR_Team.EventInfo_Oncapture _EventInfo)
    {
        if (stepping_back) return;
		GlobalFunctions.printWarning("need to prevent ai spam...", this);
		if (SBMFR_Team.local_Team != null){
			if (!SBMFR_Team.local_Team.hasSight(_EventInfo.Tile))	return;
		}
        GlobalFunctions.PlayOneShot(this, capture_AudioClip.loaded_AudioStream);
    } // EventReceiver_Oncapture
    
	private void EventReceiver_OnplaceCapital(SBMFR_Team.EventInfo_OnplaceCapital _EventInfo)
    {
        if (stepping_back) return;
		GlobalFunctions.printWarning("need to prevent ai spam...", this);
		if (SBMFR_Team.local_Team != null){
			if (!SBMFR_Team.local_Team.hasSight(_EventInfo.Tile))	return;
		}
        GlobalFunctions.PlayOneShot(this, placeCapital_AudioClip.loaded_AudioStream);
    } // EventReceiver_OnplaceCapital
	
	/// <summary>
	/// Uses the same single-tile sight rule as capture and capital placement.
	/// </summary>
	private void EventReceiver_OndetonateLandMines(SBMFR_Team.EventInfo_OndetonateLandMines _EventInfo)
	{
        if (stepping_back) return;
		GlobalFunctions.printWarning("need to prevent spam...", this);
		if (SBMFR_Team.local_Team != null){
			if (!SBMFR_Team.local_Team.hasSight(_EventInfo.Tile))	return;
		}
        GlobalFunctions.PlayOneShot(this, landmine_AudioClip.loaded_AudioStream);
	} // EventReceiver_OndetonateLandMines
}
