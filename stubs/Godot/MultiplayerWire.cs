// Stand-in for the Godot engine's C# API: a plain replacement, not the engine (see README).
using System;
using System.Buffers.Binary;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Godot
{
	/// <summary>
	/// The messages between peers: a type byte, then the fields (BinaryWriter). Each travels in a
	/// frame of a 4-byte length and the message. Values carry a tag byte before them.
	/// </summary>
	internal static class MultiplayerWire
	{
		// messages of the peer
		public const byte HELLO = 10, WELCOME = 11, JOINED = 12, LEFT = 13;
		// messages of the MultiplayerApi
		public const byte RPC = 1, SPAWN = 2, DESPAWN = 3;

		static byte[] Build(byte type, Action<BinaryWriter> fill)
		{
			using MemoryStream ms = new MemoryStream();
			using (BinaryWriter w = new BinaryWriter(ms)) { w.Write(type); fill(w); }
			return ms.ToArray();
		}

		static BinaryReader Reader(byte[] data) { BinaryReader r = new BinaryReader(new MemoryStream(data)); r.ReadByte(); return r; }

		public static byte[] Ids(byte type, IEnumerable<int> ids) => Build(type, w => { int[] a = ids.ToArray(); w.Write(a.Length); foreach (int i in a) w.Write(i); });
		public static int[] ReadIds(byte[] data) { BinaryReader r = Reader(data); int[] a = new int[r.ReadInt32()]; for (int i = 0; i < a.Length; i++) a[i] = r.ReadInt32(); return a; }

		public static byte[] Rpc(int from, int to, string path, string method, object[] args) => Build(RPC, w =>
		{
			w.Write(from); w.Write(to); w.Write(path); w.Write(method);
			w.Write(args.Length);
			foreach (object a in args) Write(w, a);
		});

		public static (int from, int to, string path, string method, object[] args) ReadRpc(byte[] data)
		{
			BinaryReader r = Reader(data);
			int from = r.ReadInt32(), to = r.ReadInt32();
			string path = r.ReadString(), method = r.ReadString();
			object[] args = new object[r.ReadInt32()];
			for (int i = 0; i < args.Length; i++) args[i] = Read(r);
			return (from, to, path, method, args);
		}

		/// <summary>The same RPC message with the sender set (the server vouches for who sent it).</summary>
		public static byte[] WithSender(byte[] data, int from)
		{
			byte[] copy = (byte[])data.Clone();
			BinaryPrimitives.WriteInt32LittleEndian(new Span<byte>(copy, 1, 4), from);
			return copy;
		}

		public static byte[] Spawn(string spawner, string name, string scene, byte type = SPAWN) => Build(type, w => { w.Write(spawner); w.Write(name); w.Write(scene ?? ""); });
		public static (string spawner, string name, string scene) ReadSpawn(byte[] data) { BinaryReader r = Reader(data); return (r.ReadString(), r.ReadString(), r.ReadString()); }

		/// <summary>
		/// Each value gets one tag byte followed by BinaryWriter's own encoding, such as
		/// length-prefixed strings. Godot's encode_variant instead puts a 4-byte type header before
		/// each value, so a real Godot peer could not read these messages.
		/// </summary>
		static void Write(BinaryWriter w, object v)
		{
			switch (v)
			{
				case null: w.Write((byte)0); break;
				case bool b: w.Write((byte)1); w.Write(b); break;
				case int i: w.Write((byte)2); w.Write(i); break;
				case long l: w.Write((byte)3); w.Write(l); break;
				case float f: w.Write((byte)4); w.Write(f); break;
				case double d: w.Write((byte)5); w.Write(d); break;
				case string s: w.Write((byte)6); w.Write(s); break;
				case byte[] a: w.Write((byte)7); w.Write(a.Length); w.Write(a); break;
				case int[] a: w.Write((byte)8); w.Write(a.Length); foreach (int x in a) w.Write(x); break;
				case long[] a: w.Write((byte)9); w.Write(a.Length); foreach (long x in a) w.Write(x); break;
				case string[] a: w.Write((byte)10); w.Write(a.Length); foreach (string x in a) w.Write(x ?? ""); break;
				case float[] a: w.Write((byte)11); w.Write(a.Length); foreach (float x in a) w.Write(x); break;
				case double[] a: w.Write((byte)12); w.Write(a.Length); foreach (double x in a) w.Write(x); break;
				case Vector2 p: w.Write((byte)13); w.Write(p.X); w.Write(p.Y); break;
				case Vector3 p: w.Write((byte)14); w.Write(p.X); w.Write(p.Y); w.Write(p.Z); break;
				case Color c: w.Write((byte)15); w.Write(c.R); w.Write(c.G); w.Write(c.B); w.Write(c.A); break;
				case Variant x: Write(w, x.Obj); break;
				case Enum e: w.Write((byte)3); w.Write(Convert.ToInt64(e)); break;
				case short or ushort or byte or sbyte or uint: w.Write((byte)3); w.Write(Convert.ToInt64(v)); break;
				case IEnumerable list:
					object[] items = list.Cast<object>().ToArray();
					w.Write((byte)16); w.Write(items.Length);
					foreach (object x in items) Write(w, x);
					break;
				// Only the tagged types above can be sent, plus enums, the small integer types and
				// other enumerables, which go as tag-16 lists. Anything else throws here, while
				// Godot's own RPCs accept any Variant type, including Dictionary and Transform3D.
				default: throw new NotSupportedException("cannot send a " + v.GetType() + " over the network");
			}
		}

		static object Read(BinaryReader r)
		{
			int n;
			switch (r.ReadByte())
			{
				case 0: return null;
				case 1: return r.ReadBoolean();
				case 2: return r.ReadInt32();
				case 3: return r.ReadInt64();
				case 4: return r.ReadSingle();
				case 5: return r.ReadDouble();
				case 6: return r.ReadString();
				case 7: return r.ReadBytes(r.ReadInt32());
				case 8: n = r.ReadInt32(); int[] ia = new int[n]; for (int i = 0; i < n; i++) ia[i] = r.ReadInt32(); return ia;
				case 9: n = r.ReadInt32(); long[] la = new long[n]; for (int i = 0; i < n; i++) la[i] = r.ReadInt64(); return la;
				case 10: n = r.ReadInt32(); string[] sa = new string[n]; for (int i = 0; i < n; i++) sa[i] = r.ReadString(); return sa;
				case 11: n = r.ReadInt32(); float[] fa = new float[n]; for (int i = 0; i < n; i++) fa[i] = r.ReadSingle(); return fa;
				case 12: n = r.ReadInt32(); double[] da = new double[n]; for (int i = 0; i < n; i++) da[i] = r.ReadDouble(); return da;
				case 13: return new Vector2(r.ReadSingle(), r.ReadSingle());
				case 14: return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
				case 15: return new Color(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
				case 16: n = r.ReadInt32(); object[] oa = new object[n]; for (int i = 0; i < n; i++) oa[i] = Read(r); return oa;
				default: throw new InvalidDataException("unknown value tag");
			}
		}

		/// <summary>A received value as the parameter's type: int/long, float/double, arrays and lists element by element.</summary>
		public static object Coerce(object v, Type t)
		{
			if (t == typeof(object) || t.IsInstanceOfType(v)) return v;
			if (v == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t.IsEnum) return Enum.ToObject(t, Convert.ToInt64(v, CultureInfo.InvariantCulture));
			if (v is Array a)
			{
				if (t.IsArray)
				{
					Type e = t.GetElementType();
					Array result = Array.CreateInstance(e, a.Length);
					for (int i = 0; i < a.Length; i++) result.SetValue(Coerce(a.GetValue(i), e), i);
					return result;
				}
				MethodInfo add = t.GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1);
				if (add != null && t.GetConstructor(Type.EmptyTypes) != null)
				{
					object list = Activator.CreateInstance(t);
					Type e = add.GetParameters()[0].ParameterType;
					foreach (object x in a) add.Invoke(list, new[] { Coerce(x, e) });
					return list;
				}
			}
			MethodInfo implicit_op = t.GetMethods(BindingFlags.Public | BindingFlags.Static)
				.FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == t && m.GetParameters()[0].ParameterType.IsInstanceOfType(v));
			if (implicit_op != null) return implicit_op.Invoke(null, new[] { v });
			return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
		}
	}
}
