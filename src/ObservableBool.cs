using Godot;
using System;

/*
	A bool that tells its listeners when it changes.
	OnUpdate is raised on every change; OnUpdate_true / OnUpdate_false as well, for the new value.
*/

public partial class ObservableBool : Node
{
	/// <summary>
	/// Raised whenever the value changes (setting the value it already holds raises nothing).
	/// </summary>
	public event Action<ObservableBool> OnUpdate;

	/// <summary>
	/// Raised after OnUpdate when the value changes to true.
	/// </summary>
	public event Action<ObservableBool> OnUpdate_true;

	/// <summary>
	/// Raised after OnUpdate when the value changes to false.
	/// </summary>
	public event Action<ObservableBool> OnUpdate_false;

	[Export] private bool debugging = false;
	[Export] private bool PRIVATE_value = false;
	[Export] private ObservableClasses_VariableSettings PRIVATE_my_VariableSettings;
	[Export] private string player_prefs_string = "";
	[Export] private bool write_player_prefs = false;

	public bool value
	{
		get { return PRIVATE_value; }
		set
		{
			if (PRIVATE_value == value)
			{
				return;
			}
			PRIVATE_value = value;
			if (debugging)
			{
				GlobalFunctions.print("value = " + ToString(), this);
			}
			OnUpdate?.Invoke(this);
			if (PRIVATE_value)
			{
				OnUpdate_true?.Invoke(this);
			}
			else
			{
				OnUpdate_false?.Invoke(this);
			}
		}
	}

	public ObservableClasses_VariableSettings my_VariableSettings
	{
		get
		{
			// Looked up once among the children on first access, then cached.
			if (PRIVATE_my_VariableSettings == null)
			{
				PRIVATE_my_VariableSettings = findVariableSettings();
			}
			return PRIVATE_my_VariableSettings;
		}
	}

	public void toggle()
	{
		value = !value;
	}

	/// <summary>
	/// Lets an ObservableBool stand where a bool is read: `if (is_selected)`, `(bool)flag`,
	/// `flag == true`.
	/// </summary>
	public static implicit operator bool(ObservableBool _ObservableBool)
	{
		return _ObservableBool.value;
	}

	/// <summary>
	/// "true" or "false", as stored in PlayerPrefs.
	/// </summary>
	public override string ToString()
	{
		return PRIVATE_value ? "true" : "false";
	}

	private ObservableClasses_VariableSettings findVariableSettings()
	{
		return GlobalFunctions.GetComponentInChildren<ObservableClasses_VariableSettings>(this);
	}

	public override void _EnterTree()
	{
		// The stored value is loaded before the write-back handler is attached, so loading it
		// does not write it straight back. Only the exact text "true" is true.
		if (player_prefs_string != "" && PlayerPrefs.HasKey("ObservableBool", player_prefs_string))
		{
			value = PlayerPrefs.GetValue("ObservableBool", player_prefs_string) == "true";
		}

		if (write_player_prefs)
		{
			OnUpdate += (sender) =>
			{
				PlayerPrefs.SetValue("ObservableBool", player_prefs_string, ToString());
			};
		}
	}
}
