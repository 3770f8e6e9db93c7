/*
 * Holds the disease browser's visible state and selected disease index, and re-raises their
 * changes as static events so listeners need no instance reference. The index moves one step at a
 * time and is clamped to the range of loaded diseases. Closing hands control back to the main game
 * UI.
 */
using Godot;
using System;

public partial class SBMFR_DiseaseManagerUI : Node {

	[Export] private bool debugging;

	[Export] private ObservableBool PRIVATE_root_state;
	public ObservableBool root_state => PRIVATE_root_state;
	[Export] private ObservableInt PRIVATE_current_disease_index;
	public ObservableInt current_disease_index => PRIVATE_current_disease_index;

	public static SBMFR_DiseaseManagerUI instance { get; private set; }
	public static event Action OnVariableUpdate_current_disease_index;
	public static event Action OnVariableUpdate_root_state;
	public override void _EnterTree() {
		instance = this;
		// The updated value is discarded, because listeners read current_disease_index from the
		// instance.
		current_disease_index.OnUpdate += (_) => OnVariableUpdate_current_disease_index?.Invoke();
		root_state.OnUpdate += (_) => OnVariableUpdate_root_state?.Invoke();
	}// _EnterTree

	public void enableUI() => PRIVATE_root_state.value = true;
	public void disableUI() => PRIVATE_root_state.value = false;

	public void EventReceiver_OnnextDiseaseButtonPressed() {
		// The index stops at the last disease: with three diseases, pressing next at index 2 keeps
		// it at 2.
		current_disease_index.value = Math.Min(SBMFR_Disease.all_instances.Count-1, current_disease_index.value + 1);
	}// EventReceiver_OnnextDiseaseButtonPressed
	public void EventReceiver_OnpreviousDiseaseButtonPressed() {
		// Going back never moves the index below the first disease.
		current_disease_index.value = Math.Max(0, current_disease_index.value - 1);
	}// EventReceiver_OnpreviousDiseaseButtonPressed

	public void EventReceiver_OnCloseButtonPressed() {
		disableUI();
		SBMFR_MainGameUI.instance.enableUI();
	}// EventReceiver_OnCloseButtonPressed
}
