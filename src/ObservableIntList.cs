using Godot;
using System;
using System.Collections;
using System.Collections.Generic;

/*
	An int list that tells its listeners when it changes, and can be synchronised over a
	multiplayer match like the other observable lists.
*/

public partial class ObservableIntList : Node, IList<int>
{
	private List<int> items = new List<int>();

	/// <summary>
	/// Raised after every change of the items.
	/// </summary>
	public event Action<ObservableIntList> OnUpdate;

	/// <summary>
	/// Raised when the list has to be sent to the other peers.
	/// </summary>
	public event Action<ObservableIntList> Onsynchronize;

	[Export] private bool debugging = false;
	[Export] private ObservableClasses_VariableSettings PRIVATE_my_VariableSettings;
	[Export] private string player_prefs_string = "";
	[Export] private bool write_player_prefs = false;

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

	public int this[int index]
	{
		get { return items[index]; }
		set
		{
			items[index] = value;
			// With immediate sync on, peers are sent the list before local OnUpdate listeners run.
			if (my_VariableSettings.synchronise_immediately)
				synchronize();
			OnUpdate?.Invoke(this);
		}
	}

	public int Count
	{
		get { return items.Count; }
	}

	public bool IsReadOnly
	{
		get { return false; }
	}

	public void Add(int item)
	{
		items.Add(item);
		if (my_VariableSettings.synchronise_immediately)
			synchronize();
		OnUpdate?.Invoke(this);
	}

	public void AddRange(IEnumerable<int> _items)
	{
		items.AddRange(_items);
		if (my_VariableSettings.synchronise_immediately)
			synchronize();
		OnUpdate?.Invoke(this);
	}

	public void Clear()
	{
		items.Clear();
		if (my_VariableSettings.synchronise_immediately)
			synchronize();
		OnUpdate?.Invoke(this);
	}

	public bool Contains(int item)
	{
		return items.Contains(item);
	}

	public void CopyTo(int[] array, int arrayIndex)
	{
		items.CopyTo(array, arrayIndex);
	}

	public IEnumerator<int> GetEnumerator()
	{
		return items.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return items.GetEnumerator();
	}

	public int IndexOf(int item)
	{
		return items.IndexOf(item);
	}

	public void Insert(int index, int item)
	{
		items.Insert(index, item);
		if (my_VariableSettings.synchronise_immediately)
			synchronize();
		OnUpdate?.Invoke(this);
	}

	public bool Remove(int item)
	{
		// Listeners are told only when an item was actually removed.
		bool removed = items.Remove(item);
		if (removed)
		{
			if (my_VariableSettings.synchronise_immediately)
				synchronize();
			OnUpdate?.Invoke(this);
		}
		return removed;
	}

	public void RemoveAt(int index)
	{
		items.RemoveAt(index);
		if (my_VariableSettings.synchronise_immediately)
			synchronize();
		OnUpdate?.Invoke(this);
	}

	public void SET_items(IEnumerable<int> _content)
	{
		// The content is copied before clearing, so passing this list's own items does not empty
		// it while reading.
		List<int> content = new List<int>(_content);

		items.Clear();
		items.AddRange(content);
		if (my_VariableSettings.synchronise_immediately)
			synchronize();
		OnUpdate?.Invoke(this);
	}

	/// <summary>
	/// Joins the items with the delimiter, e.g. [3, -1, 12] gives "3,-1,12"; an empty list gives "".
	/// </summary>
	public string exportToString(string _delimiter = ",")
	{
		return string.Join(_delimiter, items);
	}

	/// <summary>
	/// Reads a text written by exportToString. Empty text gives an empty list; entries that are
	/// not whole numbers (including empty ones, as from ",,") are skipped.
	/// </summary>
	public void importFromString(string _string, string _delimiter = ",")
	{
		List<int> result = new List<int>();
		foreach (string entry in _string.Split(_delimiter, StringSplitOptions.RemoveEmptyEntries))
		{
			int item;
			if (int.TryParse(entry, out item))
			{
				result.Add(item);
			}
			else if (debugging)
			{
				GlobalFunctions.print("skipping '" + entry + "', not a whole number", this);
			}
		}
		SET_items(result);
	}

	/// <summary>
	/// Incoming bridge data raises only OnUpdate and never synchronize, so a received list is not
	/// sent back to peers.
	/// </summary>
	public void SET_itemsFromMultiplayerBridge(IEnumerable<int> _content)
	{
		items.Clear();
		items.AddRange(_content);
		OnUpdate?.Invoke(this);
	}

	/// <summary>
	/// Signals that this list has to be sent over the network.
	/// </summary>
	public void synchronize()
	{
		if (debugging)
		{
			GlobalFunctions.print("called synchronize!", this);
		}
		Onsynchronize?.Invoke(this);
	}

	private ObservableClasses_VariableSettings findVariableSettings()
	{
		return GlobalFunctions.GetComponentInChildren<ObservableClasses_VariableSettings>(this);
	}

	public override void _EnterTree()
	{
		// Every edit reads my_VariableSettings.synchronise_immediately, so setup stops here
		// without settings.
		if (my_VariableSettings == null)
		{
			GlobalFunctions.printError("my_VariableSettings is null!", this);
			return;
		}

		// The stored list is loaded before the write-back handler is attached, so loading it does
		// not write it straight back.
		if (player_prefs_string != "" && PlayerPrefs.HasKey("ObservableIntList", player_prefs_string))
		{
			importFromString(PlayerPrefs.GetValue("ObservableIntList", player_prefs_string));
		}

		if (write_player_prefs)
		{
			OnUpdate += (sender) =>
			{
				PlayerPrefs.SetValue("ObservableIntList", player_prefs_string, exportToString());
			};
		}

		// A rate of zero or less turns off periodic resending; otherwise the whole list is sent
		// every auto_resync_rate seconds whether or not it changed.
		if (my_VariableSettings.auto_resync_rate > 0)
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
