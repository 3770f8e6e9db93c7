/*
 * Loads disease definitions from text files in the user data folder and advances every loaded
 * disease at the end of each round. In _EnterTree the manager subscribes to the shared
 * run_server_code flag, and in _ExitTree it unsubscribes. When that flag becomes true and no
 * diseases exist yet, loadDiseases reads each file's lines and passes them to createDisease.
 * createDisease builds a disease node and fills in its values. EventReceiver_OnEndRound calls step
 * on every instance, unless the replay system is on or diseases are turned off.
 */
using Godot;
using System;
using System.IO;
using System.Collections.Generic;

public partial class SBMFR_DiseaseManager : Node {

	[Export] private bool debugging;

	public static SBMFR_DiseaseManager instance { get; private set; }
	public override void _EnterTree() {
		instance = this;
		PrototypingAssets.run_server_code.OnUpdate += EventReceiver_OnVariableUpdate_run_server_code;
	}// _EnterTree
	public override void _ExitTree() {
		PrototypingAssets.run_server_code.OnUpdate -= EventReceiver_OnVariableUpdate_run_server_code;
	}// _ExitTree

	private void EventReceiver_OnVariableUpdate_run_server_code(ObservableBool _run_server_code) {
		if(_run_server_code.value == false)
			return;
		// Loading only when the list is empty keeps a repeated true update from creating duplicate
		// diseases.
		if(SBMFR_Disease.all_instances.Count <= 0) {
			loadDiseases();
		}
	}// EventReceiver_OnVariableUpdate_run_server_code


	public void EventReceiver_OnEndRound() {
		if(SBMFR_ReplaySystem.instance.is_enabled.value) {
			if(debugging)
				GlobalFunctions.print("replay system is enabled... returning", this);
			return;
		}
		if(SBMFR_MainGameVariables.instance.enable_diseases.value == false) {
			GlobalFunctions.print("MainGameVariables.enable_diseases.value == false... returning", this);
			return;
		}
		foreach(var disease in SBMFR_Disease.all_instances) {
			disease.step();
		}
	}// EventReceiver_OnEndRound

	public SBMFR_Disease createDisease(string[] _lines) {
		var disease = SBMFR_Resources.disease_prefab.Instantiate();
		AddChild(disease);
		var disease_script = GlobalFunctions.GetComponent<SBMFR_Disease>(disease);
		Dictionary<string, string> setup_dict = new();
		foreach(var l in _lines) {
			// Each "key:value" line, such as "duration:5", maps "duration" to "5". A later
			// duplicate key overwrites the earlier one, and text after a second colon is dropped.
			setup_dict[l.Split(":")[0]] = l.Split(":")[1];
		}
		// All six keys must be present and the five numeric ones must parse as integers, or this
		// throws after the node has already been added as a child.
		disease_script.infectivity.value = int.Parse(setup_dict["infectivity"]);
		disease_script.duration.value = int.Parse(setup_dict["duration"]);
		disease_script.lethality.value = int.Parse(setup_dict["lethality"]);
		disease_script.start_chance.value = int.Parse(setup_dict["start_chance"]);
		disease_script.start_n_Tiles.value = int.Parse(setup_dict["start_n_Tiles"]);
		disease_script.disease_name.value = setup_dict["disease_name"];

		return disease_script;
	}// createDisease

	public void loadDiseases() {
		var _dir = Path.Combine(OS.GetUserDataDir(), "Diseases");
		// Creating the folder first means the first run finds zero files instead of failing.
		if(Path.Exists(_dir) == false) {
			Directory.CreateDirectory(_dir);
		}
		foreach(string _file in Directory.GetFiles(_dir, "*.txt", SearchOption.TopDirectoryOnly)) {
			GlobalFunctions.print("loading the disease at: " + _file, this);
			createDisease(File.ReadAllLines(_file));
		}
	}// loadDiseases
}
