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
	/// Raised when the value has to be sent to the other peers: the ObservableClassesBridge sends it
	/// by RPC to all peers, which apply it through SET_valueFromMultiplayerBridge.
	/// </summary>
	public event Action<ObservableBool> Onsynchronize;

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
			// With immediate sync on, peers are sent the value before local OnUpdate listeners run.
			if (my_VariableSettings != null && my_VariableSettings.synchronise_immediately)
				synchronize();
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

	/// <summary>
	/// Signals that this value has to be sent over the network.
	/// </summary>
	public void synchronize()
	{
		if (debugging)
		{
			GlobalFunctions.print("called synchronize!", this);
		}
		Onsynchronize?.Invoke(this);
	}

	/// <summary>
	/// Incoming bridge data raises only the update events and never synchronize, so a received
	/// value is not sent back to peers.
	/// </summary>
	public void SET_valueFromMultiplayerBridge(bool _value)
	{
		if (PRIVATE_value == _value)
		{
			return;
		}
		PRIVATE_value = _value;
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

		// A rate of zero or less turns off periodic resending; otherwise the value is sent every
		// auto_resync_rate seconds whether or not it changed.
		if (my_VariableSettings != null && my_VariableSettings.auto_resync_rate > 0)
		{
			Timer autoResyncTimer = new Timer();
			autoResyncTimer.WaitTime = my_VariableSettings.auto_resync_rate;
			autoResyncTimer.Autostart = true;
			autoResyncTimer.OneShot = false;
			AddChild(autoResyncTimer);
			autoResyncTimer.Timeout += () =>
			{
				synchronize();
			};
		}
	}
}
