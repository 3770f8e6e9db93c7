/*
 * A Godot node wrapping a string list behind IList<string>, where every mutating call raises
 * OnUpdate and, when the settings node's synchronise_immediately is set, first raises
 * Onsynchronize so a listener can broadcast the list. The settings node is looked up lazily among
 * the node's children and is required before _EnterTree does any setup. On entering the tree the
 * node can load its contents from PlayerPrefs as a comma-joined string, write them back after each
 * update, and start a repeating timer that resynchronises. SET_itemsFromMultiplayerBridge replaces
 * the contents without raising Onsynchronize, so applying received values does not trigger another
 * send.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

/*
	A string list that can automatically synchronise itself with a Multiplayer Match.
	Multiple ObservableStringLists can be synchronised within a Multiplayer Match simultaneously.
*/

public partial class ObservableStringList : Node, IList<string>
{

		/// <summary>
		/// Joins items with the delimiter and no trailing separator, e.g. ["a","b"] gives "a,b" and
		/// an empty list gives ""; items containing the delimiter are not escaped, so they split
		/// into several entries on import.
		/// </summary>
		public string exportToString(string _delimiter = ",")
	{
		string result = "";
		bool first = true;
		foreach (string item in items)
		{
			if (first)
			{
				result = item;
				first = false;
			}
			else
			{
				result = result + _delimiter + item;
			}
		}
		return result;
	}

	public void importFromString(string _string, string _delimeter = ",")
	{
		List<string> result = new List<string>();
		// Split always yields at least one entry, so importing "" produces a list holding one
		// empty string rather than an empty list.
		foreach (string entry in _string.Split(_delimeter))
		{
			result.Add(entry);
		}
		// Going through SET_items means an import raises OnUpdate and may synchronize like any
		// other edit.
		SET_items(result);
	}

	/// <summary>
	/// Sends the newly updated list to the ObservableClassesBridge. Subsequently, this is sent (via RPC) to all peers.
	/// </summary>
	public event Action<ObservableStringList> Onsynchronize;

	/// <summary>
	/// Whether the variable has been updated. Differs from synchronise, which just sends the current values.
	/// </summary>
	public event Action<ObservableStringList> OnUpdate;

	private List<string> items = new List<string>();

	[Export] private bool debugging = false;
	[Export] private ObservableClasses_VariableSettings PRIVATE_my_VariableSettings;
	[Export] private string player_prefs_string = "";
	[Export] private bool write_player_prefs = false;
	public ObservableClasses_VariableSettings my_VariableSettings
	{
		get
		{
			// The lookup result is cached, but a null result is searched for again on each access.
			if (PRIVATE_my_VariableSettings == null)
			{
				PRIVATE_my_VariableSettings = findVariableSettings();
			}
			return PRIVATE_my_VariableSettings;
		}
	}

	public void synchronize()
	{
		if (debugging)
		{
			GlobalFunctions.print("called synchronize", this);
		}
		Onsynchronize?.Invoke(this);
	}

	public void SET_itemsFromMultiplayerBridge(IEnumerable<string> _content)
	{
		items.Clear();
		items.AddRange(_content);
		OnUpdate?.Invoke(this);
	}
	public string this[int index] //index operator (eg. thing[2] would get value in position 2 of thing.items)
	{
		get { return items[index]; }
		set
		{
			items[index] = value;
			if (my_VariableSettings.synchronise_immediately)
				synchronize();
			OnUpdate?.Invoke(this);
		}
	}
	public int Count { get { return items.Count(); } } //get amount of items 

	public int CountOf(string _item)
	{
		int count = 0;
		foreach (string item in items)
		{
			if (item == _item)
			{
				count++;
			}
		}

		return count;
	}

	public bool IsReadOnly { get { return false; } } // read only is false - you can modify this list and its contents
	public void Add(string item)
	{
		items.Add(item);
		if (my_VariableSettings.synchronise_immediately)
			synchronize();
		OnUpdate?.Invoke(this);
	}
	public void AddRange(IEnumerable<string> _items)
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
	public bool Contains(string item)
	{
		return items.Contains(item);
	}
	public void CopyTo(string[] array, int arrayIndex)
	{
		items.CopyTo(array, arrayIndex);
	}
	public IEnumerator<string> GetEnumerator()
	{
		return items.GetEnumerator();
	}
	public int IndexOf(string item)
	{
		return items.IndexOf(item);
	}
	public void Insert(int index, string item)
	{
		items.Insert(index, item);
		if (my_VariableSettings.synchronise_immediately)
			synchronize();
		OnUpdate?.Invoke(this);
	}
	public bool Remove(string item)
	{
		// Only the first matching entry is removed, and no event fires when nothing matched.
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

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return items.GetEnumerator();
	}

	public static void paste(IEnumerable<ObservableStringList> _sources, IEnumerable<ObservableStringList> _destinations)
	{
		List<ObservableStringList> sources = new List<ObservableStringList>(_sources);
		List<ObservableStringList> destinations = new List<ObservableStringList>(_destinations);
		// With mismatched counts the method prints a message and copies nothing.
		if (sources.Count != destinations.Count)
		{
			GlobalFunctions.print(
			"_sources.Count() != _destinations.Count()"
			);
			return;
		}
		for (int i = 0; i < sources.Count; i++)
		{
			paste(sources[i], destinations[i]);
		}
	}
	public static void paste(ObservableStringList _source, ObservableStringList _destination)
	{
		// The destination gets its own copy, so later edits to the source do not reach it.
		_destination.items = new List<string>(_source.items);
		if (_destination.my_VariableSettings.synchronise_immediately)
			_destination.synchronize();
		_destination.OnUpdate?.Invoke(_destination);
	}
	public void SET_items(IEnumerable<string> _content)
	{
		// The input is copied before Clear, so passing this list's own items, or a lazy sequence
		// over them, still yields the original contents.
		List<string> content = new List<string>(_content);

		items.Clear();
		items.AddRange(content);

		if (my_VariableSettings.synchronise_immediately)
			synchronize();
		OnUpdate?.Invoke(this);
	}

	private ObservableClasses_VariableSettings findVariableSettings()
	{
        return GlobalFunctions.GetComponentInChildren<ObservableClasses_VariableSettings>(this);
    }
	
	public override void _EnterTree()
	{
		if (my_VariableSettings == null)
		{
			GlobalFunctions.printError("my_VariableSettings is null!", this);
			return;
		}
		// Loading runs before the write-back handler is attached, so the import does not
		// immediately write the same value back.
		if (player_prefs_string != "" && PlayerPrefs.HasKey("ObservableStringList", player_prefs_string))
		{
			importFromString(
				PlayerPrefs.GetValue("ObservableStringList", player_prefs_string) as string
			);
		}
		if (write_player_prefs)
		{
			// Each later update stores the list comma-joined under the same key it is loaded from,
			// regardless of the delimiter used elsewhere.
			OnUpdate += (x) => PlayerPrefs.SetValue("ObservableStringList", player_prefs_string, exportToString(","));
		}
		if (my_VariableSettings.auto_resync_rate > 0)
		{
			// The timer is added as a child, so it is freed along with this node; it repeats every
			// auto_resync_rate seconds and calls synchronize whether or not anything changed.
			Timer t = new Timer();
			t.WaitTime = my_VariableSettings.auto_resync_rate;
			t.Autostart = true;
			t.OneShot = false;
			AddChild(t);
			t.Timeout += 
				() => synchronize()
				;
		}
	}
}
