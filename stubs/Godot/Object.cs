// Stand-in for the Godot engine's C# API: a plain replacement, not the engine (see README).
using System;
using System.Globalization;
using System.Reflection;
using System.Threading;

namespace Godot
{
	/// <summary>
	/// Base of every engine object: an instance id, Free and IsInstanceValid, and Get of a field or
	/// property by name (reflection, where the engine reads the script's members).
	/// </summary>
	public partial class GodotObject : IDisposable
	{
		static long next_instance_id = 1;
		readonly ulong instance_id = (ulong)Interlocked.Increment(ref next_instance_id);
		internal bool is_freed;

		public ulong GetInstanceId() => instance_id;

		public static bool IsInstanceValid(GodotObject instance) => instance != null && !instance.is_freed;

		public virtual void Free()
		{
			is_freed = true;
		}

		/// <summary>
		/// The value of a field or property (public or not) of this object's class or its bases; a
		/// missing one gives a nil Variant, which converts to the type's default value.
		/// </summary>
		public Variant Get(string property)
		{
			const BindingFlags FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type type = GetType(); type != null; type = type.BaseType)
			{
				PropertyInfo info = type.GetProperty(property, FLAGS);
				if (info != null && info.GetIndexParameters().Length == 0 && info.CanRead) return new Variant(info.GetValue(this));
				FieldInfo field = type.GetField(property, FLAGS);
				if (field != null) return new Variant(field.GetValue(this));
			}
			return new Variant(null);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		public override string ToString() => "<" + GetType().Name + "#" + instance_id + ">";
	}

	/// <summary>
	/// A value of any type, as the engine hands values back (Get, shader parameters). Converts
	/// explicitly to the usual types; nil gives the type's default.
	/// </summary>
	public readonly struct Variant
	{
		public readonly object Obj;

		public Variant(object obj)
		{
			Obj = obj is Variant v ? v.Obj : obj;
		}

		public bool IsNil => Obj == null;

		public T As<T>()
		{
			if (Obj == null) return default;
			if (Obj is T t) return t;
			if (Obj is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)) && !typeof(T).IsEnum)
				return (T)Convert.ChangeType(Obj, typeof(T), CultureInfo.InvariantCulture);
			if (typeof(T).IsEnum && Obj is IConvertible) return (T)Enum.ToObject(typeof(T), Convert.ToInt64(Obj, CultureInfo.InvariantCulture));
			return (T)Obj;
		}

		public GodotObject AsGodotObject() => Obj as GodotObject;

		public static implicit operator Variant(bool value) => new Variant(value);
		public static implicit operator Variant(int value) => new Variant(value);
		public static implicit operator Variant(long value) => new Variant(value);
		public static implicit operator Variant(float value) => new Variant(value);
		public static implicit operator Variant(double value) => new Variant(value);
		public static implicit operator Variant(string value) => new Variant(value);
		public static implicit operator Variant(Vector2 value) => new Variant(value);
		public static implicit operator Variant(Vector3 value) => new Variant(value);
		public static implicit operator Variant(Color value) => new Variant(value);
		public static implicit operator Variant(GodotObject value) => new Variant(value);
		public static implicit operator Variant(byte[] value) => new Variant(value);

		public static explicit operator bool(Variant v) => v.As<bool>();
		public static explicit operator int(Variant v) => v.As<int>();
		public static explicit operator long(Variant v) => v.As<long>();
		public static explicit operator float(Variant v) => v.As<float>();
		public static explicit operator double(Variant v) => v.As<double>();
		public static explicit operator string(Variant v) => v.Obj == null ? "" : v.Obj as string ?? v.Obj.ToString();
		public static explicit operator Vector2(Variant v) => v.As<Vector2>();
		public static explicit operator Vector3(Variant v) => v.As<Vector3>();
		public static explicit operator Color(Variant v) => v.As<Color>();
		public static explicit operator GodotObject(Variant v) => v.Obj as GodotObject;
		public static explicit operator byte[](Variant v) => v.Obj as byte[];

		public override string ToString() => Obj == null ? "<null>" : Obj.ToString();
	}

	/// <summary>
	/// The engine's error codes, with the engine's numbers.
	/// </summary>
	public enum Error
	{
		Ok = 0, Failed, Unavailable, Unconfigured, Unauthorized, ParameterRangeError, OutOfMemory, FileNotFound,
		FileBadDrive, FileBadPath, FileNoPermission, FileAlreadyInUse, FileCantOpen, FileCantWrite, FileCantRead,
		FileUnrecognized, FileCorrupt, FileMissingDependencies, FileEof, CantOpen, CantCreate, QueryFailed,
		AlreadyInUse, Locked, Timeout, CantConnect, CantResolve, ConnectionError, CantAcquireResource, CantFork,
		InvalidData, InvalidParameter, AlreadyExists, DoesNotExist, DatabaseCantRead, DatabaseCantWrite,
		CompilationFailed, MethodNotFound, LinkFailed, ScriptFailed, CyclicLink, InvalidDeclaration,
		DuplicateSymbol, ParseError, Busy, Skip, Help, Bug, PrinterOnFire,
	}

	public enum PropertyHint
	{
		None = 0, Range, Enum, EnumSuggestion, ExpEasing, Link, Flags, Layers2DRender, Layers2DPhysics,
		Layers2DNavigation, Layers3DRender, Layers3DPhysics, Layers3DNavigation, File, Dir, GlobalFile,
		GlobalDir, ResourceType, MultilineText, Expression, PlaceholderText, ColorNoAlpha,
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class ExportAttribute : Attribute
	{
		public PropertyHint Hint { get; }
		public string HintString { get; }

		public ExportAttribute(PropertyHint hint = PropertyHint.None, string hintString = "")
		{
			Hint = hint;
			HintString = hintString;
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
	public sealed class ExportCategoryAttribute : Attribute
	{
		public string Name { get; }

		public ExportCategoryAttribute(string name)
		{
			Name = name;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class GlobalClassAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ScriptPathAttribute : Attribute
	{
		public string Path { get; }

		public ScriptPathAttribute(string path)
		{
			Path = path;
		}
	}

	/// <summary>
	/// Printing and loading.
	/// </summary>
	public static class GD
	{
		static string join(object[] what)
		{
			if (what == null) return "null";
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			foreach (object item in what) text.Append(item is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : item?.ToString() ?? "<null>");
			return text.ToString();
		}

		public static void Print(params object[] what) => Console.Out.WriteLine(join(what));

		public static void PrintErr(params object[] what) => Console.Error.WriteLine(join(what));

		public static void PushWarning(params object[] what) => Console.Error.WriteLine("WARNING: " + join(what));

		public static void PushError(params object[] what) => Console.Error.WriteLine("ERROR: " + join(what));

		/// <summary>
		/// A registered PackedScene by its path (null and an error when none); any other resource
		/// gives a blank placeholder of the asked type (the art is missing), the same object for the
		/// same path, as the engine's cache does.
		/// </summary>
		public static T Load<T>(string path) where T : class
		{
			return Resource.load(path, typeof(T)) as T;
		}

		public static Resource Load(string path) => Resource.load(path, typeof(Resource)) as Resource;
	}

	/// <summary>
	/// Time since the program started.
	/// </summary>
	public static class Time
	{
		static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();

		public static ulong GetTicksMsec() => (ulong)clock.ElapsedMilliseconds;
	}
}
