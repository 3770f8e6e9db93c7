using Godot;
using System;
using System.Globalization;

/*
	A Vector3 that tells its listeners when it changes.
*/

public partial class ObservableVector3 : Node
{
	/// <summary>
	/// Raised whenever the value changes (setting the value it already holds raises nothing).
	/// </summary>
	public event Action<ObservableVector3> OnUpdate;

	/// <summary>
	/// Raised when the value has to be sent to the other peers: the ObservableClassesBridge sends it
	/// by RPC to all peers, which apply it through SET_valueFromMultiplayerBridge.
	/// </summary>
	public event Action<ObservableVector3> Onsynchronize;

	[Export] private bool debugging = false;
	[Export] private Vector3 PRIVATE_value = Vector3.Zero;
	[Export] private ObservableClasses_VariableSettings PRIVATE_my_VariableSettings;
	[Export] private string player_prefs_string = "";
	[Export] private bool write_player_prefs = false;

	public Vector3 value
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
	public void SET_valueFromMultiplayerBridge(Vector3 _value)
	{
		if (PRIVATE_value == _value)
		{
			return;
		}
		PRIVATE_value = _value;
		OnUpdate?.Invoke(this);
	}

	/// <summary>
	/// Lets an ObservableVector3 stand where a Vector3 is read: `GlobalPosition = tile.ui_position`,
	/// `(Vector3)grid_snapping_size`.
	/// </summary>
	public static implicit operator Vector3(ObservableVector3 _ObservableVector3)
	{
		return _ObservableVector3.value;
	}

	/// <summary>
	/// "x,y,z" with "." as decimal point, as stored in PlayerPrefs, e.g. "1,0.5,-2".
	/// </summary>
	public override string ToString()
	{
		return PRIVATE_value.X.ToString(CultureInfo.InvariantCulture) + "," +
			PRIVATE_value.Y.ToString(CultureInfo.InvariantCulture) + "," +
			PRIVATE_value.Z.ToString(CultureInfo.InvariantCulture);
	}

	private ObservableClasses_VariableSettings findVariableSettings()
	{
		return GlobalFunctions.GetComponentInChildren<ObservableClasses_VariableSettings>(this);
	}

	public override void _EnterTree()
	{
		// The stored value is loaded before the write-back handler is attached, so loading it
		// does not write it straight back. A stored text that is not three numbers is skipped.
		if (player_prefs_string != "" && PlayerPrefs.HasKey("ObservableVector3", player_prefs_string))
		{
			string[] parts = PlayerPrefs.GetValue("ObservableVector3", player_prefs_string).Split(',');
			float x, y, z;
			if (parts.Length == 3 &&
				float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) &&
				float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y) &&
				float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z))
			{
				value = new Vector3(x, y, z);
			}
			else
			{
				GlobalFunctions.printWarning("the stored value of '" + player_prefs_string + "' is not three numbers... skipping it", this);
			}
		}

		if (write_player_prefs)
		{
			OnUpdate += (sender) =>
			{
				PlayerPrefs.SetValue("ObservableVector3", player_prefs_string, ToString());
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
