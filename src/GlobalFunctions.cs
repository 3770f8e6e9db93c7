using Godot;
using System;
using System.Collections.Generic;

/*
	Helpers that every script uses: logging, finding nodes by type, random picks and a few small
	maths and list functions. A static class, so scripts may also write `using static GlobalFunctions;`
	and call print(...) directly. GlobalFunctionsExtensions offers GetComponent and snapToGrid as
	`node.GetComponent<T>()` and `position.snapToGrid(size)`.
*/

public static class GlobalFunctions
{
	/// <summary>
	/// The one random source of the game, shared by every random helper below.
	/// </summary>
	private static Random random = new Random();



	//███████████ LOGGING ███████████

	/// <summary>
	/// Prints the text prefixed with the caller's name, e.g. "[SBMFR] text". Any extra arguments
	/// are appended to the text, as GD.Print joins its arguments.
	/// </summary>
	public static void print(string _text, Node _caller = null, params object[] _args)
	{
		GD.Print(formatMessage(_text, _caller, _args));
	}

	public static void printWarning(string _text, Node _caller = null, params object[] _args)
	{
		GD.PushWarning(formatMessage(_text, _caller, _args));
	}

	public static void printError(string _text, Node _caller = null, params object[] _args)
	{
		GD.PrintErr(formatMessage(_text, _caller, _args));
	}

	private static string formatMessage(string _text, Node _caller, object[] _args)
	{
		string message = _text;
		if (_args != null && _args.Length > 0)
		{
			message += string.Concat(_args);
		}
		if (_caller == null)
		{
			return message;
		}
		return "[" + _caller.Name + "] " + message;
	}



	//███████████ FINDING NODES ███████████

	/// <summary>
	/// The node itself if it is a T, else its first direct child that is a T, else null.
	/// </summary>
	public static T GetComponent<T>(Node _node) where T : class
	{
		if (_node == null)
		{
			return null;
		}
		if (_node is T self)
		{
			return self;
		}
		for (int i = 0; i < _node.GetChildCount(); i++)
		{
			if (_node.GetChild(i) is T child)
			{
				return child;
			}
		}
		return null;
	}

	/// <summary>
	/// The node itself if it is a T, else the first T among its descendants, searched depth first
	/// in child order, else null.
	/// </summary>
	public static T GetComponentInChildren<T>(Node _node) where T : class
	{
		if (_node == null)
		{
			return null;
		}
		if (_node is T self)
		{
			return self;
		}
		for (int i = 0; i < _node.GetChildCount(); i++)
		{
			T found = GetComponentInChildren<T>(_node.GetChild(i));
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>
	/// The node itself if it is a T, else its nearest ancestor that is a T, else null.
	/// </summary>
	public static T GetComponentInParent<T>(Node _node) where T : class
	{
		for (Node current = _node; current != null; current = current.GetParent())
		{
			if (current is T found)
			{
				return found;
			}
		}
		return null;
	}



	//███████████ NODES ███████████

	/// <summary>
	/// Frees the node at the end of the frame, or once the delay in seconds has passed. The delay
	/// runs on a Timer added under the node, so it counts only while the node is in the tree.
	/// </summary>
	public static void destroyNode(Node _node, float _delay = 0f)
	{
		if (_node == null)
		{
			return;
		}
		if (_delay <= 0f)
		{
			_node.QueueFree();
			return;
		}
		Timer delay_Timer = new Timer();
		delay_Timer.WaitTime = _delay;
		delay_Timer.OneShot = true;
		delay_Timer.Autostart = true;
		delay_Timer.Timeout += () => _node.QueueFree();
		_node.AddChild(delay_Timer);
	}

	/// <summary>
	/// Plays the stream once on a new AudioStreamPlayer added under the caller; the player frees
	/// itself when the stream's length has passed.
	/// </summary>
	public static void PlayOneShot(Node _caller, AudioStream _AudioStream)
	{
		if (_AudioStream == null)
		{
			printWarning("PlayOneShot was given no AudioStream... returning", _caller);
			return;
		}
		AudioStreamPlayer player = new AudioStreamPlayer();
		player.Stream = _AudioStream;
		_caller.AddChild(player);
		player.Play();
		destroyNode(player, (float)_AudioStream.GetLength());
	}



	//███████████ RANDOM ███████████

	/// <summary>
	/// A random whole number from _min to _max, both included: randomInt(1, 6) is a die roll.
	/// </summary>
	public static int randomInt(int _min, int _max)
	{
		if (_max < _min)
		{
			return _min;
		}
		return random.Next(_min, _max + 1);
	}

	/// <summary>
	/// A random number from _min up to _max.
	/// </summary>
	public static float randomFloat(float _min, float _max)
	{
		return _min + (float)random.NextDouble() * (_max - _min);
	}

	/// <summary>
	/// One item picked with equal chances; the default value (null for nodes) when there are none.
	/// </summary>
	public static T GetRandomItem<T>(IEnumerable<T> _items)
	{
		List<T> items = new List<T>(_items);
		if (items.Count == 0)
		{
			printWarning("GetRandomItem was given no items... returning default");
			return default(T);
		}
		return items[random.Next(items.Count)];
	}

	/// <summary>
	/// One item picked with chances in proportion to its weight: the weight at the same position.
	/// Items without a weight, or with a weight of zero or less, are never picked; when no weight
	/// is above zero every item has the same chance.
	/// </summary>
	public static T GetRandomItem<T>(IEnumerable<T> _items, IEnumerable<float> _weights)
	{
		List<T> items = new List<T>(_items);
		List<float> weights = new List<float>(_weights);
		float total = 0f;
		for (int i = 0; i < items.Count && i < weights.Count; i++)
		{
			if (weights[i] > 0f)
			{
				total += weights[i];
			}
		}
		if (total <= 0f)
		{
			return GetRandomItem(items);
		}
		float roll = (float)random.NextDouble() * total;
		int last_weighted = 0;
		for (int i = 0; i < items.Count && i < weights.Count; i++)
		{
			if (weights[i] <= 0f)
			{
				continue;
			}
			last_weighted = i;
			if (roll < weights[i])
			{
				return items[i];
			}
			roll -= weights[i];
		}
		// Rounding can leave a sliver of the roll after the last weight.
		return items[last_weighted];
	}



	//███████████ MATHS AND LISTS ███████████

	/// <summary>
	/// Each axis rounded to the nearest multiple of the grid size on that axis (halves round up),
	/// e.g. (1.2, 0, 2.6) on a grid of (1, 1, 0.5) gives (1, 0, 2.5). An axis whose grid size is 0
	/// is left as it is.
	/// </summary>
	public static Vector3 snapToGrid(Vector3 _position, Vector3 _grid_size)
	{
		return new Vector3(
			snapToGrid(_position.X, _grid_size.X),
			snapToGrid(_position.Y, _grid_size.Y),
			snapToGrid(_position.Z, _grid_size.Z)
		);
	}

	private static float snapToGrid(float _value, float _grid_size)
	{
		if (_grid_size == 0f)
		{
			return _value;
		}
		return (float)Math.Floor(_value / _grid_size + 0.5f) * _grid_size;
	}

	/// <summary>
	/// Whether any item appears more than once.
	/// </summary>
	public static bool hasDuplicates<T>(IEnumerable<T> _items)
	{
		HashSet<T> seen = new HashSet<T>();
		foreach (T item in _items)
		{
			if (!seen.Add(item))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Every choice of `length` items by position, in order, e.g. [a, b, c] with length 2 gives
	/// [a, b], [a, c], [b, c]. Equal items at different positions count as different items.
	/// </summary>
	public static List<List<T>> GetCombinations<T>(IEnumerable<T> _items, int length)
	{
		List<T> items = new List<T>(_items);
		List<List<T>> combinations = new List<List<T>>();
		if (length < 0 || length > items.Count)
		{
			return combinations;
		}
		addCombinations(items, length, 0, new List<T>(), combinations);
		return combinations;
	}

	private static void addCombinations<T>(List<T> _items, int _length, int _start, List<T> _current, List<List<T>> _combinations)
	{
		if (_current.Count == _length)
		{
			_combinations.Add(new List<T>(_current));
			return;
		}
		for (int i = _start; i <= _items.Count - (_length - _current.Count); i++)
		{
			_current.Add(_items[i]);
			addCombinations(_items, _length, i + 1, _current, _combinations);
			_current.RemoveAt(_current.Count - 1);
		}
	}
}
