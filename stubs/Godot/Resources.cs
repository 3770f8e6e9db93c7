// Stand-in for the Godot engine's C# API: a plain replacement, not the engine (see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Godot
{
	/// <summary>
	/// A resource: loaded by path (GD.Load), where a missing file gives a blank placeholder.
	/// </summary>
	public partial class Resource : GodotObject
	{
		static readonly Dictionary<string, Resource> cache = new Dictionary<string, Resource>();

		public string ResourcePath { get; set; } = "";
		public string ResourceName { get; set; } = "";

		internal static object load(string path, Type type)
		{
			if (string.IsNullOrEmpty(path))
			{
				GD.PushError("Load: the path is empty.");
				return null;
			}
			if (typeof(PackedScene).IsAssignableFrom(type) || path.EndsWith(".tscn") || path.EndsWith(".scn"))
			{
				PackedScene scene = PackedScene.find(path);
				if (scene == null) GD.PrintErr("Resource file not found: " + path + " (no scene is registered under this path).");
				return scene;
			}
			if (type.IsAbstract || type.IsInterface || type.GetConstructor(Type.EmptyTypes) == null)
			{
				GD.PrintErr("Resource file not found: " + path + " (no placeholder for " + type.Name + ").");
				return null;
			}
			lock (cache)
			{
				if (cache.TryGetValue(path, out Resource cached) && type.IsInstanceOfType(cached)) return cached;
				// A missing file gives a new blank instance of the asked type, cached under the
				// path, unlike Godot, which gives null with an error.
				object placeholder = Activator.CreateInstance(type);
				if (placeholder is Resource resource)
				{
					resource.ResourcePath = path;
					cache[path] = resource;
				}
				return placeholder;
			}
		}
	}

	/// <summary>
	/// A scene built in code: registered under its path, it builds a fresh node tree at each
	/// Instantiate.
	/// </summary>
	public partial class PackedScene : Resource
	{
		static readonly Dictionary<string, PackedScene> registry = new Dictionary<string, PackedScene>();

		readonly Func<Node> builder;

		public PackedScene()
		{
		}

		/// <summary>
		/// Stand-in only: the scene under path (registered for GD.Load) that builder makes.
		/// </summary>
		public PackedScene(string path, Func<Node> builder)
		{
			this.builder = builder;
			if (!string.IsNullOrEmpty(path))
			{
				ResourcePath = path;
				lock (registry) registry[path] = this;
			}
		}

		internal static PackedScene find(string path)
		{
			lock (registry) return registry.TryGetValue(path, out PackedScene scene) ? scene : null;
		}

		public bool CanInstantiate() => builder != null;

		public Node Instantiate()
		{
			if (builder == null)
			{
				GD.PushError("PackedScene.Instantiate: the scene '" + ResourcePath + "' has nothing to build.");
				return null;
			}
			Node root = builder();
			if (root != null) root.SceneFilePath = ResourcePath;
			return root;
		}

		public T Instantiate<T>() where T : class => (T)(object)Instantiate();
	}

	public partial class AudioStream : Resource
	{
		/// <summary>
		/// The length in seconds: the placeholder sound lasts one second.
		/// </summary>
		public virtual double GetLength() => 1.0;
	}

	public partial class Texture2D : Resource
	{
		/// <summary>
		/// The placeholder texture is one pixel.
		/// </summary>
		public virtual int GetWidth() => 1;
		public virtual int GetHeight() => 1;
		public Vector2 GetSize() => new Vector2(GetWidth(), GetHeight());
		public virtual Image GetImage() => Image.blank(GetWidth(), GetHeight());
	}

	public partial class ImageTexture : Texture2D
	{
		Image image;

		public static ImageTexture CreateFromImage(Image image)
		{
			if (image == null || image.GetWidth() == 0)
			{
				GD.PushError("ImageTexture.CreateFromImage: the image is empty.");
				return null;
			}
			return new ImageTexture { image = image.copy() };
		}

		public void SetImage(Image image) => this.image = image?.copy();

		public override int GetWidth() => image?.GetWidth() ?? 0;
		public override int GetHeight() => image?.GetHeight() ?? 0;
		public override Image GetImage() => image?.copy();
	}

	/// <summary>
	/// An image kept as PNG bytes: its size is read from the PNG header; no pixels are decoded.
	/// </summary>
	public partial class Image : Resource
	{
		int width;
		int height;
		byte[] png;

		public int GetWidth() => width;
		public int GetHeight() => height;
		public Vector2I GetSize() => new Vector2I(width, height);
		public bool IsEmpty() => width == 0 || height == 0;

		public Error LoadPngFromBuffer(byte[] buffer)
		{
			if (buffer == null || buffer.Length == 0) return Error.InvalidParameter;
			byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
			if (buffer.Length < 24) return Error.FileCorrupt;
			for (int i = 0; i < 8; i++)
				if (buffer[i] != signature[i]) return Error.FileCorrupt;
			// Only the signature and the IHDR header are checked, unlike Godot, which decodes the
			// whole file and fails on a corrupt one.
			if (buffer[12] != 'I' || buffer[13] != 'H' || buffer[14] != 'D' || buffer[15] != 'R') return Error.FileCorrupt;
			int w = bigEndian(buffer, 16), h = bigEndian(buffer, 20);
			if (w <= 0 || h <= 0) return Error.FileCorrupt;
			width = w;
			height = h;
			png = (byte[])buffer.Clone();
			return Error.Ok;
		}

		public byte[] SavePngToBuffer()
		{
			if (width == 0 || height == 0) return Array.Empty<byte>();
			if (png == null) png = encodeBlank(width, height);
			return (byte[])png.Clone();
		}

		internal Image copy() => new Image { width = width, height = height, png = png };

		internal static Image blank(int width, int height) => new Image { width = width, height = height };

		static int bigEndian(byte[] data, int at) => (data[at] << 24) | (data[at + 1] << 16) | (data[at + 2] << 8) | data[at + 3];

		/// <summary>
		/// A valid PNG of the size, every pixel white and opaque.
		/// </summary>
		static byte[] encodeBlank(int width, int height)
		{
			MemoryStream output = new MemoryStream();
			output.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
			byte[] header = new byte[13];
			putBigEndian(header, 0, width);
			putBigEndian(header, 4, height);
			header[8] = 8;
			header[9] = 6;
			writeChunk(output, "IHDR", header);
			MemoryStream compressed = new MemoryStream();
			using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
			{
				byte[] row = new byte[1 + width * 4];
				for (int i = 1; i < row.Length; i++) row[i] = 255;
				for (int y = 0; y < height; y++) zlib.Write(row, 0, row.Length);
			}
			writeChunk(output, "IDAT", compressed.ToArray());
			writeChunk(output, "IEND", Array.Empty<byte>());
			return output.ToArray();
		}

		static void putBigEndian(byte[] data, int at, int value)
		{
			data[at] = (byte)(value >> 24);
			data[at + 1] = (byte)(value >> 16);
			data[at + 2] = (byte)(value >> 8);
			data[at + 3] = (byte)value;
		}

		static void writeChunk(Stream output, string type, byte[] data)
		{
			byte[] length = new byte[4];
			putBigEndian(length, 0, data.Length);
			output.Write(length);
			byte[] body = new byte[4 + data.Length];
			for (int i = 0; i < 4; i++) body[i] = (byte)type[i];
			Buffer.BlockCopy(data, 0, body, 4, data.Length);
			output.Write(body);
			byte[] crc = new byte[4];
			putBigEndian(crc, 0, (int)crc32(body));
			output.Write(crc);
		}

		static uint crc32(byte[] data)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in data)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			return ~crc;
		}
	}

	public partial class Material : Resource
	{
	}

	public partial class BaseMaterial3D : Material
	{
		public Color AlbedoColor { get; set; } = new Color(1, 1, 1);
	}

	public partial class StandardMaterial3D : BaseMaterial3D
	{
	}

	/// <summary>
	/// Keeps the shader parameters that are set, for reading back.
	/// </summary>
	public partial class ShaderMaterial : Material
	{
		readonly Dictionary<string, Variant> parameters = new Dictionary<string, Variant>();

		public void SetShaderParameter(string param, Variant value) => parameters[param] = value;

		public Variant GetShaderParameter(string param) => parameters.TryGetValue(param, out Variant value) ? value : new Variant(null);
	}

	public partial class Mesh : Resource
	{
		public enum ArrayType
		{
			Vertex = 0, Normal = 1, Tangent = 2, Color = 3, TexUV = 4, TexUV2 = 5,
			Custom0 = 6, Custom1 = 7, Custom2 = 8, Custom3 = 9, Bones = 10, Weights = 11, Index = 12, Max = 13,
		}

		public enum PrimitiveType { Points = 0, Lines = 1, LineStrip = 2, Triangles = 3, TriangleStrip = 4 }

		public virtual int GetSurfaceCount() => 0;

		public virtual Godot.Collections.Array SurfaceGetArrays(int surfIdx) => null;
	}

	/// <summary>
	/// A mesh made of surfaces from arrays (one slot per Mesh.ArrayType), kept for reading back.
	/// </summary>
	public partial class ArrayMesh : Mesh
	{
		readonly List<(PrimitiveType primitive, Godot.Collections.Array arrays)> surfaces = new List<(PrimitiveType, Godot.Collections.Array)>();

		public void AddSurfaceFromArrays(PrimitiveType primitive, Godot.Collections.Array arrays)
		{
			if (arrays == null || arrays.Count != (int)ArrayType.Max)
			{
				GD.PushError("AddSurfaceFromArrays: the arrays must have " + (int)ArrayType.Max + " slots.");
				return;
			}
			if (arrays[(int)ArrayType.Vertex] == null)
			{
				GD.PushError("AddSurfaceFromArrays: the vertex array is missing.");
				return;
			}
			surfaces.Add((primitive, new Godot.Collections.Array(arrays)));
		}

		public void ClearSurfaces() => surfaces.Clear();

		public override int GetSurfaceCount() => surfaces.Count;

		public PrimitiveType SurfaceGetPrimitiveType(int surfIdx) => surfaces[surfIdx].primitive;

		public override Godot.Collections.Array SurfaceGetArrays(int surfIdx)
		{
			if (surfIdx < 0 || surfIdx >= surfaces.Count)
			{
				GD.PushError("SurfaceGetArrays: no surface " + surfIdx + ".");
				return new Godot.Collections.Array();
			}
			return new Godot.Collections.Array(surfaces[surfIdx].arrays);
		}
	}

	public partial class AudioStreamPlayer : Node
	{
		public AudioStream Stream { get; set; }
		public float VolumeDb { get; set; }
		public bool Playing { get; set; }

		/// <summary>
		/// Only a flag: nothing plays, and Playing stays true until Stop, unlike Godot, where it
		/// turns false when a stream that does not loop ends.
		/// </summary>
		public void Play(float fromPosition = 0f) => Playing = Stream != null;

		public void Stop() => Playing = false;
	}

	public partial class AudioStreamPlayer2D : Node2D
	{
		public AudioStream Stream { get; set; }
		public float VolumeDb { get; set; }
		public bool Playing { get; set; }

		public void Play(float fromPosition = 0f) => Playing = Stream != null;

		public void Stop() => Playing = false;
	}

	public partial class AudioStreamPlayer3D : Node3D
	{
		public AudioStream Stream { get; set; }
		public float VolumeDb { get; set; }
		public bool Playing { get; set; }

		public void Play(float fromPosition = 0f) => Playing = Stream != null;

		public void Stop() => Playing = false;
	}
}
