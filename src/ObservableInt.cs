using Godot;
using System;

/*
	An int that tells its listeners when it changes, kept between min_value and max_value.
*/

public partial class ObservableInt : Node
{
	/// <summary>
	/// Raised whenever the value changes (setting the value it already holds raises nothing).
	/// </summary>
	public event Action<ObservableInt> OnUpdate;

	/// <summary>
	/// Raised when the value has to be sent to the other peers: the ObservableClassesBridge sends it
	/// by RPC to all peers, which apply it through SET_valueFromMultiplayerBridge.
	/// </summary>
	public event Action<ObservableInt> Onsynchronize;

	/// <summary>
	/// The bounds apply when the value is set; changing them leaves the current value as it is.
	/// If min_value is above max_value, min_value wins.
	/// </summary>
	[Export] public int min_value = int.MinValue;
	[Export] public int max_value = int.MaxValue;

	[Export] private bool debugging = false;
	[Export] private int PRIVATE_value = 0;
	[Export] private ObservableClasses_VariableSettings PRIVATE_my_VariableSettings;
	[Export] private string player_prefs_string = "";
	[Export] private bool write_player_prefs = false;

	public int value
	{
		get { return PRIVATE_value; }
		set
		{
			int new_value = Math.Max(min_value, Math.Min(max_value, value));
			if (PRIVATE_value == new_value)
			{
				return;
			}
			PRIVATE_value = new_value;
			if (debugging)
			{
				GlobalFunctions.print("value = " + ToString(), this);
			}
			// With immediate sync on, peers are sent the value before local OnUpdate listeners run.
			if (my_VariableSettings != null && my_VariableSettings.synchronise_immediately)
				synchronize();
			OnUpdate?.Invoke(this);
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
	/// value is not sent back to peers. It is the sender's value, so the bounds are not applied.
	/// </summary>
	public void SET_valueFromMultiplayerBridge(int _value)
	{
		if (PRIVATE_value == _value)
		{
			return;
		}
		PRIVATE_value = _value;
		OnUpdate?.Invoke(this);
	}

	/// <summary>
	/// Lets an ObservableInt stand where an int is read: `(int)tile.n_troops`, `i < dice_generation_n`.
	/// </summary>
	public static implicit operator int(ObservableInt _ObservableInt)
	{
		return _ObservableInt.value;
	}

	public override string ToString()
	{
		return PRIVATE_value.ToString();
	}

	private ObservableClasses_VariableSettings findVariableSettings()
	{
		return GlobalFunctions.GetComponentInChildren<ObservableClasses_VariableSettings>(this);
	}

	public override void _EnterTree()
	{
		// The stored value is loaded before the write-back handler is attached, so loading it
		// does not write it straight back. A stored text that is not a whole number is skipped.
		if (player_prefs_string != "" && PlayerPrefs.HasKey("ObservableInt", player_prefs_string))
		{
			int stored_value;
			if (int.TryParse(PlayerPrefs.GetValue("ObservableInt", player_prefs_string), out stored_value))
			{
				value = stored_value;
			}
			else
			{
				GlobalFunctions.printWarning("the stored value of '" + player_prefs_string + "' is not a whole number... skipping it", this);
			}
		}

		if (write_player_prefs)
		{
			OnUpdate += (sender) =>
			{
				PlayerPrefs.SetValue("ObservableInt", player_prefs_string, ToString());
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
