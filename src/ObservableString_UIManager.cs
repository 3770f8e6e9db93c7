/*
 * Keeps Godot labels, text fields and dropdowns in step with one ObservableString, in both
 * directions. On entering the tree it finds the string (exported or from a parent), copies its
 * value into every control, subscribes to OnUpdate, and hooks text submits and dropdown picks so
 * user input is written back to the string. Each OnUpdate refreshes all controls, and _ExitTree
 * removes every handler that _EnterTree added.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class ObservableString_UIManager : Node
{
    // Reference to the ObservableString
    [Export]
    private ObservableString my_ObservableString;

    // References to UI elements
    [Export]
    private Godot.Collections.Array<Label> my_Labels = new();

    [Export]
    private Godot.Collections.Array<LineEdit> my_LineEdits = new();

    [Export]
    private Godot.Collections.Array<OptionButton> my_OptionButtons = new();

    /// <summary>
    /// Dropdown entries: position i in this list is item i in every OptionButton, so a selected
    /// index maps straight back to a string here.
    /// </summary>
    [Export]
    private Godot.Collections.Array<string> my_OptionButton_values = new();


    public override void _EnterTree()
    {
        // link to existing string if one is not set
        if (my_ObservableString == null)
        {
            my_ObservableString = GlobalFunctions.GetComponentInParent<ObservableString>(this);

            if (my_ObservableString == null)
            {
                GlobalFunctions.printError("unable to find my_ObservableString...", this);
                // Returning here leaves both the string and the controls unhooked, so nothing
                // stays subscribed.
                return;
            }
        }

        // do the self-update
        updateUIElements();


        // subscribe to future changes
        my_ObservableString.OnUpdate += EventReceiver_OnUpdate;


        // link up all UI elements
        foreach (LineEdit this_LineEdit in my_LineEdits)
        {
            if (this_LineEdit != null)
            {
                // TextSubmitted fires on Enter, so typed text reaches the string only when
                // submitted, not on each keystroke.
                this_LineEdit.TextSubmitted += updateFromLineEdit;
            }
        }

        foreach (OptionButton this_OptionButton in my_OptionButtons)
        {
            if (this_OptionButton != null)
            {
                this_OptionButton.ItemSelected += updateFromOptionButton;
            }
        }

    }

    public override void _ExitTree()
    {
        if (my_ObservableString != null)
        {
            my_ObservableString.OnUpdate -= EventReceiver_OnUpdate;
        }

        // The controls are linked up again on the next entry, so each submit sets the value once.
        foreach (LineEdit this_LineEdit in my_LineEdits)
        {
            if (this_LineEdit != null)
            {
                this_LineEdit.TextSubmitted -= updateFromLineEdit;
            }
        }

        foreach (OptionButton this_OptionButton in my_OptionButtons)
        {
            if (this_OptionButton != null)
            {
                this_OptionButton.ItemSelected -= updateFromOptionButton;
            }
        }
    }

    public override void _Ready()
    {
        // If the current value is not one of the entries, the first entry is written. For example,
        // with entries {"low","high"} and value "x", the value becomes "low". An empty list leaves
        // the value unchanged.
        if (my_OptionButton_values.Count() > 0 && !(my_OptionButton_values.Contains(my_ObservableString.value)))
        {
            my_ObservableString.value = my_OptionButton_values[0];
        }
    }




    //███████████ EVENT RECEIVERS ███████████
    private void EventReceiver_OnUpdate(ObservableString _my_ObservableString)
    {
        // The argument is ignored; the refresh reads the field, which holds the same string this
        // handler was subscribed to.
        updateUIElements();
    }





    //███████████ UI METHODS ███████████

    // data entry
    private void updateFromLineEdit(string _incoming_value)
    {
        my_ObservableString.value = _incoming_value;
    }

    //  data entry
    private void updateFromOptionButton(long _index)
    {
        // The index is valid here because updateUIElements adds the items in list order.
        my_ObservableString.value = my_OptionButton_values[(int)_index];
    }




    // updating UI elements with string contents
    private void updateUIElements()
    {
        // update Label elements
        foreach (Label this_label in my_Labels)
        {
            if (this_label != null)
            {
                this_label.Text = my_ObservableString.value;
            }
        }

        // update LineEdit elements
        foreach (LineEdit this_LineEdit in my_LineEdits)
        {
            if (this_LineEdit != null)
            {
                this_LineEdit.Text = my_ObservableString.value;
            }
        }

        foreach (OptionButton this_OptionButton in my_OptionButtons)
        {
            if (this_OptionButton != null)
            {
                // clear and repopulate the OptionButton (if values are added or removed)
                this_OptionButton.Clear();
                // num serves as both the item id and the list position.
                int num = 0;
                foreach (string value in my_OptionButton_values)
                {
                    this_OptionButton.AddItem(value, num);
                    num++;
                }

                // change the selection (if the string value has changed)
                if (my_OptionButton_values.Contains(my_ObservableString.value))
                {
                    // A value not in the list leaves the selection as the refill left it.
                    int index = my_OptionButton_values.IndexOf(my_ObservableString.value);
                    this_OptionButton.Selected = index;
                }
            }
        }

    }




    public void SET_dropdownOptions(IEnumerable<string> _options)
    {
        // The new list replaces the old one. The controls are refreshed either through the value
        // write and its OnUpdate, or directly when the value already matches an entry.
        my_OptionButton_values = new Godot.Collections.Array<string>(_options);

        if (_options.Count() > 0)
        {
            if (!(my_OptionButton_values.Contains(my_ObservableString.value)))
            {
                my_ObservableString.value = my_OptionButton_values[0];
            }
            else
            {
                updateUIElements();
            }
        }

        else GlobalFunctions.printWarning("unimplemented...", this);
    }



    // retrieve the ObservableString_UIManager i'm linked to (static)
    public static ObservableString_UIManager GET_UIManager(ObservableString _ObservableString)
    {
        // Searches under the string node, the counterpart of the parent lookup in _EnterTree.
        return GlobalFunctions.GetComponentInChildren<ObservableString_UIManager>(_ObservableString);
    }
}
