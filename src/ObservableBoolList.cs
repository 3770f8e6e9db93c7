/*
 * A Godot node that keeps a list of bools behind IList<bool>. Each mutating call changes the list,
 * then calls synchronize() to raise Onsynchronize when the settings ask for immediate sync, and
 * then raises OnUpdate. The settings are looked up lazily among the node's children. On entering
 * the tree the node can load its content from PlayerPrefs, write it back on every update, and
 * start a repeating timer that resyncs. exportToString and importFromString give the delimited
 * text form used for that storage.
 */
using Godot;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class ObservableBoolList : Node, IList<bool>
{
    /// <summary>
    /// paste replaces this list object outright, so outside code should not keep a reference to it.
    /// </summary>
    private List<bool> items = new List<bool>();

    public event Action<ObservableBoolList> OnUpdate;
    public event Action<ObservableBoolList> Onsynchronize;

    [Export]
    bool debugging = false;

    [Export]
    private ObservableClasses_VariableSettings PRIVATE_my_VariableSettings;

    public ObservableClasses_VariableSettings my_VariableSettings
    {
        get
        {
            // While nothing is found, the child lookup runs again on every access.
            if (PRIVATE_my_VariableSettings == null)
                PRIVATE_my_VariableSettings = findVariableSettings();
            return PRIVATE_my_VariableSettings;
        }
    }

    [Export]
    string player_prefs_string = "";

    [Export]
    bool write_player_prefs = false;

    public void Add(bool item)
    {
        items.Add(item);
        if (my_VariableSettings.synchronise_immediately)
            synchronize();
        // Subscribers to Onsynchronize are notified before OnUpdate listeners.
        OnUpdate?.Invoke(this);
    }

    public void Clear()
    {
        items.Clear();
        if (my_VariableSettings.synchronise_immediately) synchronize();
        OnUpdate?.Invoke(this);
    }

    public bool Contains(bool item)
    {
        return items.Contains(item);
    }

    public void CopyTo(bool[] array, int arrayIndex)
    {
        items.CopyTo(array, arrayIndex);
    }

    /// <summary>
    /// For [true, false, true] with the default delimiter this returns "true,false,true", and an
    /// empty list gives "".
    /// </summary>
    public string exportToString(string _delimiter = ",")
    {
        string return_string = "";
        foreach (bool item in items)
        {
            // An empty result means no item has been written yet, since "true" and "false" are
            // never empty.
            if (return_string == "")
            {
                if (item)
                    return_string = "true";
                else
                    return_string = "false";
            }
            else if (item)
                return_string += _delimiter + "true";
            else
                return_string += _delimiter + "false";
        }
        return return_string;
    }

    public IEnumerator<bool> GetEnumerator()
    {
        return items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return items.GetEnumerator();
    }

    public void importFromString(string _string, string _delimiter = ",")
    {
        List<bool> result = new List<bool>();
        // Splitting "" would give one empty entry and so one false item, so an empty string yields
        // an empty list instead.
        string[] entries = _string == "" ? new string[0] : _string.Split(_delimiter);
        foreach (string item in entries)
        {
            // Only the exact text "true" counts as true, so "True" or " true" become false.
            if (item == "true")
                result.Add(true);
            else
                result.Add(false);
        }
        // Going through SET_items means an import also triggers sync and OnUpdate.
        SET_items(result);
    }

    public int IndexOf(bool item)
    {
        return items.IndexOf(item);
    }

    public void Insert(int index, bool item)
    {
        items.Insert(index, item);
        if (my_VariableSettings.synchronise_immediately) synchronize();
        OnUpdate?.Invoke(this);
    }

    public bool this[int index]
    {
        get
        {
            return items[index];
        }
        set
        {
            items[index] = value;
            if (my_VariableSettings.synchronise_immediately) synchronize();
            OnUpdate?.Invoke(this);
        }
    }

    public int Count => items.Count;

    public bool IsReadOnly => false;

    /// <summary>
    /// pastes the items of each source to the destination at the same position, nothing is pasted if count is not equal
    /// </summary>
    public static void paste(IEnumerable<ObservableBoolList> _sources, IEnumerable<ObservableBoolList> _destinations)
    {
        List<ObservableBoolList> sources = new List<ObservableBoolList>(_sources);
        List<ObservableBoolList> destinations = new List<ObservableBoolList>(_destinations);

        // When the counts differ, nothing is pasted and only a message is printed.
        if (sources.Count != destinations.Count)
        {
            GlobalFunctions.print("_sources.Count() != _destinations.Count()");
            return;
        }

        for (int i = 0; i < sources.Count; i++)
        {
            paste(sources[i], destinations[i]);
        }
    }

    /// <summary>
    /// pastes the items from source to destination
    /// </summary>
    public static void paste(ObservableBoolList _source, ObservableBoolList _destination)
    {
        // Copying keeps source and destination from sharing one list, so later edits to one do not
        // show in the other.
        _destination.items = new List<bool>(_source.items);
        if (_destination.my_VariableSettings.synchronise_immediately)
            _destination.synchronize();
        _destination.OnUpdate?.Invoke(_destination);
    }

    public bool Remove(bool item)
    {
        bool return_bool = items.Remove(item);
        // Sync and OnUpdate fire only when an item was actually removed.
        if (return_bool)
        {
            if (my_VariableSettings.synchronise_immediately)
                synchronize();
            OnUpdate?.Invoke(this);
        }
        return return_bool;
    }

    public void RemoveAt(int index)
    {
        items.RemoveAt(index);
        if (my_VariableSettings.synchronise_immediately) synchronize();
        OnUpdate?.Invoke(this);
    }

    public void SET_items(IEnumerable<bool> _content)
    {

        // Copying first means passing this list's own items still works, because Clear would
        // otherwise empty the source before it is read.
        List<bool> content = new List<bool>(_content);

        items.Clear();
        items.AddRange(content);
        if (my_VariableSettings.synchronise_immediately) synchronize();
        OnUpdate?.Invoke(this);
    }

    /// <summary>
    /// Unlike SET_items, this skips synchronize(), so applying content from this path raises only
    /// OnUpdate.
    /// </summary>
    public void SET_itemsFromMultiplayerBridge(IEnumerable<bool> _content)
    {
        items.Clear();
        items.AddRange(_content);
        OnUpdate?.Invoke(this);
    }

    /// <summary>
    /// call this function to signal that this has to be synchronized over the network
    /// basically go syncing time bois
    /// </summary>
    public void synchronize()
    {
        if (debugging) GlobalFunctions.print("called synchronize!", this);
        Onsynchronize?.Invoke(this);
    }

    ObservableClasses_VariableSettings findVariableSettings()
    {
        return GlobalFunctions.GetComponentInChildren<ObservableClasses_VariableSettings>(this);

    }

    public override void _EnterTree()
    {
        // Without settings, none of the setup below runs: no PlayerPrefs load, no writer and no
        // timer.
        if (my_VariableSettings == null)
        {
            GlobalFunctions.printError("my_VariableSettings is null!", this);
            return;
        }

        // Content is loaded before the writer below is attached, so the OnUpdate raised by the
        // load does not write the same value straight back.
        if (player_prefs_string != "" && PlayerPrefs.HasKey("ObservableBoolList", player_prefs_string))
        {
            importFromString(PlayerPrefs.GetValue("ObservableBoolList", player_prefs_string));
        }

        if (write_player_prefs)
        {
            OnUpdate += (sender) =>
            {
                PlayerPrefs.SetValue("ObservableBoolList", player_prefs_string, exportToString());
            };
        }

        // Timer.WaitTime is in seconds, so a rate of 2 calls synchronize() every 2 seconds whether
        // or not anything changed, and 0 or less disables the timer.
        if (my_VariableSettings.auto_resync_rate > 0)
        {
            Timer autoResyncTimer = new Timer();
            autoResyncTimer.WaitTime = my_VariableSettings.auto_resync_rate;
            autoResyncTimer.Autostart = true;
            autoResyncTimer.OneShot = false;
            // The timer only counts down once it is in the scene tree, so it is added as a child
            // of this node.
            AddChild(autoResyncTimer);
            autoResyncTimer.Timeout += () =>
            {
                synchronize();
            };
        }
    }
}
