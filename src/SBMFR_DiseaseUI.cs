using Godot;
using System;
using System.Collections.Generic;

#if TOOLS
using System.Runtime.CompilerServices;
#endif

#pragma warning disable CS0169
#pragma warning disable CS0414
#pragma warning disable CS0114
#pragma warning disable CS1591

public partial class SBMFR_DiseaseUI : Node
{
	#region DEPENDENCIES
	
	[Export] private bool debugging = false;
	[Export] SBMFR_Disease my_Disease;
	[Export] ObservableBool PRIVATE_root_state;
	[Export] Label lethality_Text;
	[Export] Label duration_Text;
	[Export] Label infectivity_Text;
	[Export] Label start_chance_Text;
	[Export] CanvasGroup root;
	[Export] Vector2 disease_case_start_position; // relative starting position. all other positions are based off this one

	private List<Node> instantiated_case_uis = new List<Node>();

	#endregion

	#region CHEAP GETTERS AND SETTERS
	#endregion

	#region INITIALIZATION AND TIDYING

    public override void _EnterTree()
    {
        // set up listeners
        my_Disease.remaining_durations.OnUpdate += (_) => refreshUI();
        PRIVATE_root_state.OnUpdate_true += (_) => refreshUI();
        my_Disease.lethality.OnUpdate += (_) => refreshUI();
        my_Disease.infectivity.OnUpdate += (_) => refreshUI();
        my_Disease.duration.OnUpdate += (_) => refreshUI();
		SBMFR_DiseaseManagerUI.OnVariableUpdate_current_disease_index += EventReceiver_OnVariableUpdate_current_disease_index;
		SBMFR_DiseaseManagerUI.OnVariableUpdate_root_state += DiseaseManagerUIEventReceiver_OnVariableUpdate_root_state;
    }

    public override void _ExitTree()
    {
		// tidy up listeners
        SBMFR_DiseaseManagerUI.OnVariableUpdate_current_disease_index -= EventReceiver_OnVariableUpdate_current_disease_index;
		SBMFR_DiseaseManagerUI.OnVariableUpdate_root_state -= DiseaseManagerUIEventReceiver_OnVariableUpdate_root_state;
    }
    public override void _Ready()
    {
        recalculateRootState();
    }

    #endregion
	
	#region EVENT RECEIVERS

    private void EventReceiver_OnVariableUpdate_current_disease_index()
    {
        recalculateRootState();
    }

    private void DiseaseManagerUIEventReceiver_OnVariableUpdate_root_state()
    {
        recalculateRootState();
    }

    #endregion

    #region GAMEPLAY
    
    private void refreshUI()
    {
        lethality_Text.Text = "Lethality: " + my_Disease.lethality.value.ToString();
        duration_Text.Text = "Duration: " + my_Disease.duration.value.ToString();
        infectivity_Text.Text = "Infectivity: " + my_Disease.infectivity.value.ToString();
        start_chance_Text.Text = "Outbreak Chance: " + my_Disease.start_chance.value.ToString();

        // destroy of all existing case UIs
        foreach (Node x in instantiated_case_uis)
        {
            GlobalFunctions.destroyNode(x);
        }

        instantiated_case_uis.Clear();

        // setup all case UIs
        int n = 0;
        foreach (SBMFR_Tile x in my_Disease.my_Tiles)
        {
            Node c = SBMFR_Resources.disease_case_prefab.Instantiate();
            root.AddChild(c);
            c.GetComponent<SBMFR_DiseaseCaseUI>().SET_content(x.tile_name, my_Disease.GET_remainingDuration(x), x.my_Team);
            
            // find positions
            (c as Control).GlobalPosition = disease_case_start_position + new Vector2(0,-30*n);

            instantiated_case_uis.Add(c);
            n++;
        }
    }

    private void recalculateRootState()
    {
        PRIVATE_root_state.value = (SBMFR_DiseaseManagerUI.instance.root_state.value && SBMFR_DiseaseManagerUI.instance.current_disease_index.value == SBMFR_Disease.all_instances.IndexOf(my_Disease));
    }

    #endregion

    #region SAVING AND LOADING
    #endregion

    #region UTILITIES
    #endregion
}
