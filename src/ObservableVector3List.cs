/*
 * Keeps an ordered list of Vector3 values on a Godot node and raises OnUpdate after each change to
 * it. Most mutating calls first call synchronize, which only raises Onsynchronize, when the
 * settings found through my_VariableSettings ask for immediate sync. On entering the tree the node
 * loads saved values from PlayerPrefs, can save on every later update, and can start a repeating
 * timer that calls synchronize. Saved values are a flat comma-separated list of floats, three per
 * vector.
 */
using Godot;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public partial class ObservableVector3List : Node, IList<Vector3>
{
	// Updated whenever any values are changed.
	public event Action<ObservableVector3List> OnUpdate;

	// Notifies anything connected to this instance of ObservableVector3List when it is synchronized.
	public event Action<ObservableVector3List> Onsynchronize;

	[Export] private bool debugging;

	private List<Vector3> items = new List<Vector3>();

	[Export] private ObservableClasses_VariableSettings PRIVATE_my_VariableSettings;
	/// <summary>
	/// The exported value is used when set; otherwise a child settings component is looked up and
	/// cached. A null lookup result is not cached, so the search repeats on each access. Mutating
	/// methods dereference this, so they need it to resolve to an object.
	/// </summary>
	public ObservableClasses_VariableSettings my_VariableSettings
	{
		get
		{
			if (PRIVATE_my_VariableSettings is null)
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
			GlobalFunctions.print(
			   "called synchronize!",
			   this);
		}

		Onsynchronize?.Invoke(this);
	}

	private ObservableClasses_VariableSettings findVariableSettings()
	{
		return GlobalFunctions.GetComponentInChildren<ObservableClasses_VariableSettings>(this);
	}

	[Export] private string player_prefs_string = "";
	[Export] private bool write_player_prefs;
	public override void _EnterTree()
	{
		if (my_VariableSettings is null)
		{
			GlobalFunctions.printError(
			   "my_VariableSettings is null!",
			   this);

			// Do not initialize this instance of ObservableVector3List any further.
			return;
		}

		// Loading happens before the save handler is attached, so the OnUpdate raised by the
		// import does not write the same value straight back. An empty key skips loading.
		if (player_prefs_string != "" && PlayerPrefs.HasKey("ObservableVector3List", player_prefs_string))
		{
			importFromString(
				PlayerPrefs.GetValue("ObservableVector3List", player_prefs_string)
			);
		}

		if (write_player_prefs == true)
		{
			OnUpdate += delegate
			{
				PlayerPrefs.SetValue(
					"ObservableVector3List",
					player_prefs_string,
					exportToString()
					);
			};
		}

		// Check `auto_resync_rate` in `VariableSettings`.
		if (my_VariableSettings.auto_resync_rate > 0f)
		{
			// The timer is a child of this node, so it runs only while the node is in the tree; a
			// rate of zero or less means no periodic synchronize.
			var new_Timer = new Timer();
			new_Timer.WaitTime = my_VariableSettings.auto_resync_rate;
			new_Timer.Autostart = true;
			new_Timer.OneShot = false;
			AddChild(new_Timer);

			new_Timer.Timeout += () => synchronize();
		}
	}

	public void importFromString(string _string)
	{
		// Entries are parsed with float.Parse under the invariant culture, as exportToString writes
		// them, and any non-numeric entry throws. Empty entries, as from ",," or a trailing comma,
		// are dropped before parsing.
		var new_float_arr = new float[] { };
		new_float_arr =
				_string.
				Split(',', StringSplitOptions.RemoveEmptyEntries).
				Select(x => { return float.Parse(x, CultureInfo.InvariantCulture); })
				.ToArray();

		var new_List = new List<Vector3>();
		// Integer division drops a trailing partial vector: "1,2,3,4" parses to four floats, 4 / 3
		// = 1 vector (1,2,3), and the 4 is lost. An empty string yields no vectors, so the list is
		// cleared.
		for (int i = 0; i < new_float_arr.Length / 3; i++)
		{
			var new_x = new_float_arr[i * 3 + 0];
			var new_y = new_float_arr[i * 3 + 1];
			var new_z = new_float_arr[i * 3 + 2];
			var new_Vector3 = new Vector3(new_x, new_y, new_z);
			new_List.Add(new_Vector3);
		}

		// Going through SET_items makes an import notify like any other replacement.
		SET_items(new_List);
	}
	public String exportToString()
	{
		// Each vector is written as X,Y,Z under the invariant culture so importFromString can read
		// it back: (1,2,3) and (4,5,6) give "1,2,3,4,5,6", and an empty list gives an empty
		// string.
		var returned_string = "";
		foreach (var item in items)
		{
			// The first vector's text always contains commas, so every later vector takes the else
			// branch and is prefixed with a separator.
			if (returned_string.Length == 0)
			{
				returned_string = String.Format(
					CultureInfo.InvariantCulture,
					"{0},{1},{2}",
					item.X,
					item.Y,
					item.Z
				);
			}
			else
			{
				returned_string += String.Format(
					CultureInfo.InvariantCulture,
					",{0},{1},{2}",
					item.X,
					item.Y,
					item.Z
				);
			}
		}
		return returned_string;
	}

	#region IList stuffs

	#region Enumerator stuffs

	public IEnumerator<Vector3> GetEnumerator()
	{
		return items.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return items.GetEnumerator();
	}

	#endregion

	public Vector3 this[int index]
	{
		get
		{
			return items[index];
		}
		set
		{
			// An out-of-range index throws here, before any notification; assigning an equal value
			// still notifies.
			items[index] = value;

			if (my_VariableSettings.synchronise_immediately == true)
			{
				synchronize();
			}
			OnUpdate?.Invoke(this);
		}
	}

	public int Count
	{
		get
		{
			return items.Count;
		}
	}

	public bool IsReadOnly
	{
		get
		{
			return false;
		}
	}

	public int IndexOf(Vector3 _Vector3)
	{
		return items.IndexOf(_Vector3);
	}

	public void Insert(int _index, Vector3 _Vector3)
	{
		items.Insert(_index, _Vector3);

		if (my_VariableSettings.synchronise_immediately == true)
		{
			synchronize();
		}
		OnUpdate?.Invoke(this);
	}

	public void RemoveAt(int _index)
	{
		items.RemoveAt(_index);

		if (my_VariableSettings.synchronise_immediately == true)
		{
			synchronize();
		}
		OnUpdate?.Invoke(this);
	}

	public void Add(Vector3 _item)
	{
		items.Add(_item);

		if (my_VariableSettings.synchronise_immediately == true)
		{
			synchronize();
		}
		OnUpdate?.Invoke(this);
	}

	public void Clear()
	{
		items.Clear();

		if (my_VariableSettings.synchronise_immediately == true)
		{
			synchronize();
		}
		OnUpdate?.Invoke(this);
	}

	public bool Contains(Vector3 _Vector3)
	{
		return items.Contains(_Vector3);
	}

	public bool Remove(Vector3 item)
	{
		var removed = items.Remove(item);

		// Only a successful removal notifies; a value not found returns false with no events.
		if (removed == true)
		{
			if (my_VariableSettings.synchronise_immediately == true)
			{
				synchronize();
			}
			OnUpdate?.Invoke(this);
		}

		return removed;
	}

	public void AddRange(IEnumerable<Vector3> _items)
	{
		// Notifies even when _items is empty.
		items.AddRange(_items);

		if (my_VariableSettings.synchronise_immediately == true)
		{
			synchronize();
		}
		OnUpdate?.Invoke(this);
	}

	public void CopyTo(Vector3[] array, int arrayIndex)
	{
		items.CopyTo(array, arrayIndex);
	}

	#endregion

	public void SET_items(IEnumerable<Vector3> _content)
	{
		items.Clear();
		items.AddRange(_content);

		if (my_VariableSettings.synchronise_immediately == true)
		{
			synchronize();
		}

		OnUpdate?.Invoke(this);
	}

	/// <summary>
	/// Replaces the content like SET_items but never calls synchronize, so Onsynchronize is not
	/// raised; OnUpdate still fires, and with it any PlayerPrefs save.
	/// </summary>
	public void SET_itemsFromMultiplayerBridge(IEnumerable<Vector3> _content)
	{
		items.Clear();
		items.AddRange(_content);

		OnUpdate?.Invoke(this);
	}

	/*  == Static stuffs  */

	public static void paste(IEnumerable<ObservableVector3List> _sources, IEnumerable<ObservableVector3List> _destinations)
	{
		// Sources and destinations are paired by position; on a count mismatch nothing is pasted.
		var source_Collection = new List<ObservableVector3List>(_sources);
		var destination_Collection = new List<ObservableVector3List>(_destinations);

		if (source_Collection.Count != destination_Collection.Count)
		{
			GlobalFunctions.print(
				"_sources.Count() != _destinations.Count()",
				null
			);
			return;
		}

		for (int i = 0; i < source_Collection.Count; i++)
		{
			paste(
				source_Collection[i],
				destination_Collection[i]
			);
		}
	}

	public static void paste(ObservableVector3List _source, ObservableVector3List _destination)
	{
		// The destination gets its own copy of the list, so later changes to either do not show in
		// the other; only the destination is notified.
		_destination.items = new List<Vector3>(_source.items);

		if (_destination.my_VariableSettings.synchronise_immediately == true)
		{
			_destination.synchronize();
		}

		_destination.OnUpdate?.Invoke(_destination);
	}
}
