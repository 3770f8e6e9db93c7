// Stand-in for the Godot engine's C# API: a plain replacement, not the engine (see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Godot
{
	public static class OS
	{
		/// <summary>
		/// The user data folder: GODOT_USER_DATA_DIR when set (tests use their own), else
		/// ~/.local/share/godot/app_userdata/SBMFR; made when missing.
		/// </summary>
		public static string GetUserDataDir()
		{
			// The engine reads no such variable. It names the folder after the project and uses
			// each platform's own place, while this stub uses the Linux path on every platform.
			string dir = Environment.GetEnvironmentVariable("GODOT_USER_DATA_DIR");
			if (string.IsNullOrEmpty(dir))
				dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "godot", "app_userdata", "SBMFR");
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>
		/// The browser's stand-in: prints "ShellOpen: uri".
		/// </summary>
		public static Error ShellOpen(string uri)
		{
			// Nothing is opened here, whereas the engine hands the URI to the system's default
			// handler, such as the browser.
			Console.Out.WriteLine("ShellOpen: " + uri);
			return Error.Ok;
		}
	}

	public static class ProjectSettings
	{
		/// <summary>
		/// user:// is the user data folder, res:// the current folder; other paths stay.
		/// </summary>
		public static string GlobalizePath(string path)
		{
			if (path == null) return null;
			if (path.StartsWith("user://")) return Path.Combine(OS.GetUserDataDir(), path.Substring("user://".Length));
			if (path.StartsWith("res://")) return Path.Combine(Directory.GetCurrentDirectory(), path.Substring("res://".Length));
			return path;
		}
	}

	/// <summary>
	/// A file opened for reading or writing (user://, res:// or a plain path).
	/// </summary>
	public partial class FileAccess : GodotObject
	{
		[Flags]
		public enum ModeFlags { Read = 1, Write = 2, ReadWrite = 3, WriteRead = 7 }

		static Error open_error;
		FileStream stream;

		public static Error GetOpenError() => open_error;

		public static bool FileExists(string path) => !string.IsNullOrEmpty(path) && File.Exists(ProjectSettings.GlobalizePath(path));

		/// <summary>
		/// The open file, or null when it can't be opened (a missing file for Read or ReadWrite).
		/// </summary>
		public static FileAccess Open(string path, ModeFlags flags)
		{
			string full = ProjectSettings.GlobalizePath(path);
			try
			{
				FileStream stream = flags switch
				{
					ModeFlags.Read => new FileStream(full, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite),
					ModeFlags.Write => new FileStream(full, FileMode.Create, System.IO.FileAccess.Write, FileShare.Read),
					ModeFlags.ReadWrite => new FileStream(full, FileMode.Open, System.IO.FileAccess.ReadWrite, FileShare.Read),
					_ => new FileStream(full, FileMode.Create, System.IO.FileAccess.ReadWrite, FileShare.Read),
				};
				open_error = Error.Ok;
				return new FileAccess { stream = stream };
			}
			catch (FileNotFoundException) { open_error = Error.FileNotFound; }
			catch (DirectoryNotFoundException) { open_error = Error.FileBadPath; }
			catch (UnauthorizedAccessException) { open_error = Error.FileNoPermission; }
			catch (IOException) { open_error = Error.FileCantOpen; }
			return null;
		}

		public ulong GetLength() => stream == null ? 0 : (ulong)stream.Length;

		public byte[] GetBuffer(long length)
		{
			if (stream == null || length <= 0) return Array.Empty<byte>();
			byte[] buffer = new byte[Math.Min(length, stream.Length - stream.Position)];
			int read = 0;
			while (read < buffer.Length)
			{
				int n = stream.Read(buffer, read, buffer.Length - read);
				if (n <= 0) break;
				read += n;
			}
			if (read < buffer.Length) Array.Resize(ref buffer, read);
			return buffer;
		}

		/// <summary>
		/// The whole file as UTF-8 text.
		/// </summary>
		public string GetAsText()
		{
			if (stream == null) return "";
			stream.Seek(0, SeekOrigin.Begin);
			byte[] all = GetBuffer(stream.Length);
			return new UTF8Encoding(false).GetString(all).TrimStart('\uFEFF');
		}

		public void StoreString(string value)
		{
			if (stream == null || value == null) return;
			byte[] bytes = new UTF8Encoding(false).GetBytes(value);
			stream.Write(bytes, 0, bytes.Length);
		}

		public void StoreBuffer(byte[] buffer)
		{
			if (stream == null || buffer == null) return;
			stream.Write(buffer, 0, buffer.Length);
		}

		public void Close()
		{
			stream?.Dispose();
			stream = null;
		}

		protected override void Dispose(bool disposing) => Close();
	}

	/// <summary>
	/// Sections of keys and values in a text file, the engine's format: [section] then key=value,
	/// strings quoted, ints, floats (with a point) and bools read back as the same types.
	/// </summary>
	public partial class ConfigFile : GodotObject
	{
		readonly List<(string name, List<(string key, object value)> keys)> sections = new List<(string, List<(string, object)>)>();

		List<(string key, object value)> section(string name, bool create)
		{
			foreach (var s in sections)
				if (s.name == name) return s.keys;
			if (!create) return null;
			List<(string key, object value)> keys = new List<(string, object)>();
			sections.Add((name, keys));
			return keys;
		}

		public void SetValue(string section, string key, object value)
		{
			List<(string key, object value)> keys = this.section(section, value != null);
			if (keys == null) return;
			int at = keys.FindIndex(k => k.key == key);
			if (value == null)
			{
				if (at >= 0) keys.RemoveAt(at);
				if (keys.Count == 0) sections.RemoveAll(s => s.name == section);
				return;
			}
			if (value is Variant v) value = v.Obj;
			if (at >= 0) keys[at] = (key, value);
			else keys.Add((key, value));
		}

		/// <summary>
		/// The value, or the default when the section or key is missing.
		/// </summary>
		public object GetValue(string section, string key, object @default = null)
		{
			List<(string key, object value)> keys = this.section(section, false);
			if (keys != null)
				foreach (var k in keys)
					if (k.key == key) return k.value;
			if (@default == null) GD.PushError("ConfigFile.GetValue: couldn't find the key '" + key + "' in section '" + section + "', and no default was given.");
			return @default;
		}

		public bool HasSection(string section) => this.section(section, false) != null;

		public bool HasSectionKey(string section, string key) => this.section(section, false)?.Exists(k => k.key == key) ?? false;

		public void EraseSectionKey(string section, string key)
		{
			List<(string key, object value)> keys = this.section(section, false);
			if (keys == null || keys.RemoveAll(k => k.key == key) == 0)
			{
				GD.PushError("ConfigFile.EraseSectionKey: no key '" + key + "' in section '" + section + "'.");
				return;
			}
			if (keys.Count == 0) sections.RemoveAll(s => s.name == section);
		}

		public string[] GetSections() => sections.ConvertAll(s => s.name).ToArray();

		public string[] GetSectionKeys(string section) => this.section(section, false)?.ConvertAll(k => k.key).ToArray() ?? Array.Empty<string>();

		public Error Load(string path)
		{
			string full = ProjectSettings.GlobalizePath(path);
			if (!File.Exists(full)) return Error.FileNotFound;
			string text;
			try { text = File.ReadAllText(full); }
			catch (Exception) { return Error.FileCantOpen; }
			return parse(text);
		}

		Error parse(string text)
		{
			sections.Clear();
			string current = "";
			foreach (string raw in text.Split('\n'))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#")) continue;
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					current = line.Substring(1, line.Length - 2);
					section(current, true);
					continue;
				}
				int equals = line.IndexOf('=');
				if (equals <= 0) return Error.ParseError;
				string key = line.Substring(0, equals).Trim();
				// Only one-line strings, bools, numbers, null, nan and inf are recognised. Arrays,
				// dictionaries and constructors such as Vector2(1, 2), which the engine's format
				// holds, come back as plain strings.
				object value = parseValue(line.Substring(equals + 1).Trim());
				SetValue(current, key, value);
			}
			return Error.Ok;
		}

		public Error Save(string path)
		{
			string full = ProjectSettings.GlobalizePath(path);
			StringBuilder text = new StringBuilder();
			bool first = true;
			foreach (var s in sections)
			{
				if (s.name != "")
				{
					if (!first) text.Append('\n');
					text.Append('[').Append(s.name).Append("]\n\n");
				}
				foreach (var k in s.keys) text.Append(k.key).Append('=').Append(writeValue(k.value)).Append('\n');
				first = false;
			}
			try
			{
				string dir = Path.GetDirectoryName(full);
				if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
				File.WriteAllText(full, text.ToString());
				return Error.Ok;
			}
			catch (Exception)
			{
				return Error.FileCantWrite;
			}
		}

		static string writeValue(object value)
		{
			switch (value)
			{
				case bool b: return b ? "true" : "false";
				case int or long or short or byte or sbyte or ushort or uint or ulong:
					return Convert.ToString(value, CultureInfo.InvariantCulture);
				case float f: return writeFloat(f, f.ToString("R", CultureInfo.InvariantCulture));
				case double d: return writeFloat(d, d.ToString("R", CultureInfo.InvariantCulture));
				case Enum e: return Convert.ToInt64(e, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
				// Any other value, such as a Vector2, is saved as its ToString in quotes, so it
				// reads back as a string. The engine writes each type's own text form and reads
				// that type back.
				default: return quote(Convert.ToString(value, CultureInfo.InvariantCulture) ?? "");
			}
		}

		static string writeFloat(double value, string text)
		{
			if (double.IsNaN(value)) return "nan";
			if (double.IsPositiveInfinity(value)) return "inf";
			if (double.IsNegativeInfinity(value)) return "inf_neg";
			return text.Contains('.') || text.Contains('E') ? text : text + ".0";
		}

		static string quote(string s)
		{
			StringBuilder text = new StringBuilder("\"");
			foreach (char c in s)
			{
				switch (c)
				{
					case '\\': text.Append("\\\\"); break;
					case '"': text.Append("\\\""); break;
					case '\n': text.Append("\\n"); break;
					case '\r': text.Append("\\r"); break;
					case '\t': text.Append("\\t"); break;
					default: text.Append(c); break;
				}
			}
			return text.Append('"').ToString();
		}

		static object parseValue(string text)
		{
			if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
			{
				StringBuilder s = new StringBuilder();
				for (int i = 1; i < text.Length - 1; i++)
				{
					char c = text[i];
					if (c == '\\' && i + 1 < text.Length - 1)
					{
						char n = text[++i];
						s.Append(n switch { 'n' => '\n', 'r' => '\r', 't' => '\t', _ => n });
					}
					else s.Append(c);
				}
				return s.ToString();
			}
			if (text == "true") return true;
			if (text == "false") return false;
			if (text == "null") return null;
			if (text == "nan") return float.NaN;
			if (text == "inf") return float.PositiveInfinity;
			if (text == "inf_neg") return float.NegativeInfinity;
			// Whole numbers that fit come back as 32-bit ints and decimals as floats, whereas the
			// engine's Variant holds a 64-bit int or a double.
			if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i32)) return i32;
			if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long i64)) return i64;
			if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) return f;
			return text;
		}
	}
}
