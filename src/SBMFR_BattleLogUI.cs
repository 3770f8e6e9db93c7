/*
 * Shows one of three string logs as a stack of labels and rebuilds that stack when the open state,
 * the selected mode, the scroll shift or the shown log changes. _EnterTree wires those observables
 * to updateUI. updateUI destroys the old labels, makes one label per log line, then places them
 * and hides them by the shift.
 */
using System;
using Godot;

public partial class SBMFR_BattleLogUI : Node
{
	public static SBMFR_BattleLogUI instance { get; private set; }
/////////////////
// Node Access //
/////////////////

	[Export] ObservableBool PRIVATE_root_state;
	public ObservableBool root_state => PRIVATE_root_state;

	[Export] Godot.Collections.Array<Label> instantiated_Texts = new(); // used to keep track of which texts are instantiated
	[Export] private CanvasGroup root;

	[Export] private ObservableBool server_mode;
	[Export] private ObservableBool human_mode;
	[Export] private ObservableBool debug_mode;
	[Export] private ObservableInt PRIVATE_log_shift;
	[Export] private ObservableStringList server_log;
	[Export] private ObservableStringList human_log;
	[Export] private ObservableStringList debug_log;

	public override void _EnterTree()
	{
		instance = this;
		// Opening the log rebuilds, and mode or shift changes always rebuild. A log change
		// rebuilds only while its own mode is on and the log is open, so a hidden log can grow
		// without creating labels.
		PRIVATE_root_state.OnUpdate_true +=_ => {updateUI();};
		PRIVATE_log_shift.OnUpdate += _ => {updateUI();};

		server_mode.OnUpdate += _ => {updateUI();};
		human_mode.OnUpdate += _ => {updateUI();};
		debug_mode.OnUpdate += _ => {updateUI();};

		server_log.OnUpdate += _ => {if (server_mode.value && PRIVATE_root_state.value){updateUI();}};
		human_log.OnUpdate += _ => {if (human_mode.value && PRIVATE_root_state.value){updateUI();}};
		debug_log.OnUpdate += _ => {if (debug_mode.value && PRIVATE_root_state.value){updateUI();}};
	}
	public override void _ExitTree()
	{

	}

/////////////////
// External Scripts //
/////////////////


	public void enableUI()
    {
		PRIVATE_root_state.value = true;
    }
    public void disableUI()
    {
		PRIVATE_root_state.value = false;
    }

/////////////////
// Event Handler //
/////////////////

	public void EventReceiver_OnCloseBattleLogButtonPressed()
	{
		// Allows the battle log ui to be closed when the parent ui container is closed
		PRIVATE_root_state.value = false;
		// The open state is cleared first, so log updates stop rebuilding before the main game UI
		// learns of the close.
		SBMFR_MainGameUI.instance.EventReceiver_OnCloseBattleLogButtonPressed();
	}

/////////////////
// Local Reusable Functions //
/////////////////

	private Label instantiatedText(string _text)
	{
		Node text_obj = SBMFR_Resources.battle_log_text_prefab.Instantiate();
		root.AddChild(text_obj);
		Label Text = text_obj.GetComponent<Label>();
		instantiated_Texts.Add(Text);
		Text.Text = _text; 
		return Text;
	}
	private void updateUI()
	{
		// Labels already freed elsewhere are skipped, and the list is emptied so it holds only
		// this rebuild's labels.
		foreach (Label Text in instantiated_Texts)
		{
			if (Text != null)
			{
				GlobalFunctions.destroyNode(Text);
			}
		}
		instantiated_Texts.Clear();

		// Modes are checked server, then human, then debug, so only the first enabled one shows;
		// with none enabled no labels are made.
		if (server_mode)
		{
			foreach (string _text in server_log)
			{
				instantiatedText(_text);
			}
		}
		else if (human_mode)
		{
			foreach (string _text in human_log)
			{
				instantiatedText(_text);
			}
		}
		else if (debug_mode)
		{
			foreach (string _text in debug_log)
			{
				instantiatedText(_text);
			}
		}

		updateTextPositions();
		updateTextStates();
		return;
	}
	private void updateTextStates()
	{
		for (int i=0; i < instantiated_Texts.Count; i++)
		{
			bool visible = true;
			// Only rows whose shifted index is 0 to 11 stay visible, twelve at most; with a shift
			// of -3, rows 3 to 14 show.
			int shifted_count = i + PRIVATE_log_shift.value;
			if (shifted_count < 0)
			{
				visible = false;
			}
			if (shifted_count > 11)
			{
				visible = false;
			}
			instantiated_Texts[i].Visible = visible;
		}
	}
	private void updateTextPositions()
	{
		for (int i=0; i < instantiated_Texts.Count; i++)
		{
			// Row 0 at shift 0 sits at y 60 and each next row 30 lower; a shift of -3 moves row 3
			// up to y 60.
			float y = 60 + 30 * (i + PRIVATE_log_shift);
			Vector2 pos = new(0, y);
			instantiated_Texts[i].Position = pos;
		}
		return;
	}
}
