using Godot;
using System;

/*
	A string that tells its listeners when it changes.
*/

public partial class ObservableString : Node
{
	/// <summary>
	/// Raised whenever the value changes (setting the value it already holds raises nothing).
	/// </summary>
	public event Action<ObservableString> OnUpdate;

	/// <summary>
	/// Raised when the value has to be sent to the other peers: the ObservableClassesBridge sends it
	/// by RPC to all peers, which apply it through SET_valueFromMultiplayerBridge.
	/// </summary>
	public event Action<ObservableString> Onsynchronize;

	[Export] private bool debugging = false;
	[Export] private string PRIVATE_value = "";
	[Export] private ObservableClasses_VariableSettings PRIVATE_my_VariableSettings;
	[Export] private string player_prefs_string = "";
	[Export] private bool write_player_prefs = false;

	/// <summary>
	/// Never null: setting null stores "".
	/// </summary>
	public string value
	{
		get { return PRIVATE_value ?? ""; }
		set
		{
			string new_value = value ?? "";
			if (this.value == new_value)
			{
				return;
			}
			PRIVATE_value = new_value;
			if (debugging)
			{
				GlobalFunctions.print("value = '" + new_value + "'", this);
			}
			// With immediate sync on, peers are sent the value before local OnUpdate listeners run.
			if (my_VariableSettings != null && my_VariableSettings.synchronise_immediately)
				synchronize();
			OnUpdate?.Invoke(this);
		}
	}

	/// <summary>
	/// The number of characters in the value; Count and Length are the same.
	/// </summary>
	public int Length
	{
		get { return value.Length; }
	}

	public int Count
	{
		get { return value.Length; }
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
	public void SET_valueFromMultiplayerBridge(string _value)
	{
		if (this.value == (_value ?? ""))
		{
			return;
		}
		PRIVATE_value = _value ?? "";
		OnUpdate?.Invoke(this);
	}

	/// <summary>
	/// Sets the value to _length random letters and digits, e.g. randomize(6) might give "a8Kq2Z".
	/// </summary>
	public void randomize(int _length)
	{
		const string characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
		char[] new_value = new char[Math.Max(0, _length)];
		for (int i = 0; i < new_value.Length; i++)
		{
			new_value[i] = characters[GlobalFunctions.randomInt(0, characters.Length - 1)];
		}
		value = new string(new_value);
	}

	/// <summary>
	/// Lets an ObservableString stand where a string is read: `(string)current_turn_state`,
	/// `current_turn_state == turn_state_capture`. A null ObservableString gives null.
	/// </summary>
	public static implicit operator string(ObservableString _ObservableString)
	{
		return _ObservableString?.value;
	}

	/// <summary>
	/// Lets a field be given a string where it is declared, e.g.
	/// `private ObservableString PRIVATE_secret_mission_0_data_string = "";`: a new ObservableString,
	/// outside the tree, holding that value.
	/// </summary>
	public static implicit operator ObservableString(string _string)
	{
		ObservableString new_ObservableString = new ObservableString();
		new_ObservableString.PRIVATE_value = _string ?? "";
		return new_ObservableString;
	}

	public override string ToString()
	{
		return value;
	}

	private ObservableClasses_VariableSettings findVariableSettings()
	{
		return GlobalFunctions.GetComponentInChildren<ObservableClasses_VariableSettings>(this);
	}

	public override void _EnterTree()
	{
		// The stored value is loaded before the write-back handler is attached, so loading it
		// does not write it straight back.
		if (player_prefs_string != "" && PlayerPrefs.HasKey("ObservableString", player_prefs_string))
		{
			value = PlayerPrefs.GetValue("ObservableString", player_prefs_string);
		}

		if (write_player_prefs)
		{
			OnUpdate += (sender) =>
			{
				PlayerPrefs.SetValue("ObservableString", player_prefs_string, value);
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
