// Stand-in for the Godot engine's C# API: a plain replacement, not the engine (see README).
using System;
using System.Globalization;

namespace Godot
{
	public struct Vector2 : IEquatable<Vector2>
	{
		public float X;
		public float Y;

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}

		public static Vector2 Zero => new Vector2(0, 0);
		public static Vector2 One => new Vector2(1, 1);
		public static Vector2 Up => new Vector2(0, -1);
		public static Vector2 Down => new Vector2(0, 1);
		public static Vector2 Left => new Vector2(-1, 0);
		public static Vector2 Right => new Vector2(1, 0);

		public float this[int index]
		{
			readonly get => index == 0 ? X : index == 1 ? Y : throw new ArgumentOutOfRangeException(nameof(index));
			set { if (index == 0) X = value; else if (index == 1) Y = value; else throw new ArgumentOutOfRangeException(nameof(index)); }
		}

		public readonly float Length() => MathF.Sqrt(X * X + Y * Y);
		public readonly float LengthSquared() => X * X + Y * Y;

		public readonly Vector2 Normalized()
		{
			float length_squared = LengthSquared();
			if (length_squared == 0) return Zero;
			float length = MathF.Sqrt(length_squared);
			return new Vector2(X / length, Y / length);
		}

		public readonly float Dot(Vector2 with) => X * with.X + Y * with.Y;
		public readonly float Cross(Vector2 with) => X * with.Y - Y * with.X;
		public readonly float DistanceTo(Vector2 to) => (to - this).Length();
		public readonly float DistanceSquaredTo(Vector2 to) => (to - this).LengthSquared();
		public readonly float Angle() => MathF.Atan2(Y, X);
		public readonly Vector2 Abs() => new Vector2(MathF.Abs(X), MathF.Abs(Y));
		public readonly Vector2 Lerp(Vector2 to, float weight) => new Vector2(X + (to.X - X) * weight, Y + (to.Y - Y) * weight);
		public readonly bool IsEqualApprox(Vector2 other) => Mathf.IsEqualApprox(X, other.X) && Mathf.IsEqualApprox(Y, other.Y);

		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
		public static Vector2 operator -(Vector2 v) => new Vector2(-v.X, -v.Y);
		public static Vector2 operator *(Vector2 v, float s) => new Vector2(v.X * s, v.Y * s);
		public static Vector2 operator *(float s, Vector2 v) => new Vector2(v.X * s, v.Y * s);
		public static Vector2 operator *(Vector2 a, Vector2 b) => new Vector2(a.X * b.X, a.Y * b.Y);
		public static Vector2 operator /(Vector2 v, float s) => new Vector2(v.X / s, v.Y / s);
		public static Vector2 operator /(Vector2 a, Vector2 b) => new Vector2(a.X / b.X, a.Y / b.Y);
		public static bool operator ==(Vector2 a, Vector2 b) => a.X == b.X && a.Y == b.Y;
		public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

		public readonly bool Equals(Vector2 other) => this == other;
		public override readonly bool Equals(object obj) => obj is Vector2 other && this == other;
		public override readonly int GetHashCode() => HashCode.Combine(X, Y);
		public override readonly string ToString() => "(" + Mathf.format(X) + ", " + Mathf.format(Y) + ")";
	}

	public struct Vector2I : IEquatable<Vector2I>
	{
		public int X;
		public int Y;

		public Vector2I(int x, int y)
		{
			X = x;
			Y = y;
		}

		public static Vector2I Zero => new Vector2I(0, 0);

		public static implicit operator Vector2(Vector2I v) => new Vector2(v.X, v.Y);
		public static bool operator ==(Vector2I a, Vector2I b) => a.X == b.X && a.Y == b.Y;
		public static bool operator !=(Vector2I a, Vector2I b) => !(a == b);

		public readonly bool Equals(Vector2I other) => this == other;
		public override readonly bool Equals(object obj) => obj is Vector2I other && this == other;
		public override readonly int GetHashCode() => HashCode.Combine(X, Y);
		public override readonly string ToString() => "(" + X + ", " + Y + ")";
	}

	public struct Rect2 : IEquatable<Rect2>
	{
		public Vector2 Position;
		public Vector2 Size;

		public Rect2(Vector2 position, Vector2 size)
		{
			Position = position;
			Size = size;
		}

		public Rect2(float x, float y, float width, float height) : this(new Vector2(x, y), new Vector2(width, height)) { }

		public readonly Vector2 End => Position + Size;

		public readonly bool HasPoint(Vector2 point) => point.X >= Position.X && point.Y >= Position.Y && point.X < Position.X + Size.X && point.Y < Position.Y + Size.Y;

		public static bool operator ==(Rect2 a, Rect2 b) => a.Position == b.Position && a.Size == b.Size;
		public static bool operator !=(Rect2 a, Rect2 b) => !(a == b);

		public readonly bool Equals(Rect2 other) => this == other;
		public override readonly bool Equals(object obj) => obj is Rect2 other && this == other;
		public override readonly int GetHashCode() => HashCode.Combine(Position, Size);
		public override readonly string ToString() => "[P: " + Position + ", S: " + Size + "]";
	}

	public struct Vector3 : IEquatable<Vector3>
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public static Vector3 Zero => new Vector3(0, 0, 0);
		public static Vector3 One => new Vector3(1, 1, 1);
		public static Vector3 Up => new Vector3(0, 1, 0);
		public static Vector3 Down => new Vector3(0, -1, 0);
		public static Vector3 Left => new Vector3(-1, 0, 0);
		public static Vector3 Right => new Vector3(1, 0, 0);
		public static Vector3 Forward => new Vector3(0, 0, -1);
		public static Vector3 Back => new Vector3(0, 0, 1);

		public float this[int index]
		{
			readonly get => index switch { 0 => X, 1 => Y, 2 => Z, _ => throw new ArgumentOutOfRangeException(nameof(index)) };
			set
			{
				switch (index)
				{
					case 0: X = value; break;
					case 1: Y = value; break;
					case 2: Z = value; break;
					default: throw new ArgumentOutOfRangeException(nameof(index));
				}
			}
		}

		public readonly float Length() => MathF.Sqrt(X * X + Y * Y + Z * Z);
		public readonly float LengthSquared() => X * X + Y * Y + Z * Z;

		/// <summary>
		/// The unit vector; the zero vector stays zero.
		/// </summary>
		public readonly Vector3 Normalized()
		{
			float length_squared = LengthSquared();
			if (length_squared == 0) return Zero;
			float length = MathF.Sqrt(length_squared);
			return new Vector3(X / length, Y / length, Z / length);
		}

		public readonly bool IsNormalized() => MathF.Abs(LengthSquared() - 1) < 1e-6f;
		public readonly float Dot(Vector3 with) => X * with.X + Y * with.Y + Z * with.Z;
		public readonly Vector3 Cross(Vector3 with) => new Vector3(Y * with.Z - Z * with.Y, Z * with.X - X * with.Z, X * with.Y - Y * with.X);
		public readonly float DistanceTo(Vector3 to) => (to - this).Length();
		public readonly float DistanceSquaredTo(Vector3 to) => (to - this).LengthSquared();
		public readonly Vector3 DirectionTo(Vector3 to) => (to - this).Normalized();
		public readonly Vector3 Lerp(Vector3 to, float weight) => new Vector3(X + (to.X - X) * weight, Y + (to.Y - Y) * weight, Z + (to.Z - Z) * weight);
		public readonly Vector3 Abs() => new Vector3(MathF.Abs(X), MathF.Abs(Y), MathF.Abs(Z));
		public readonly Vector3 Round() => new Vector3(MathF.Round(X), MathF.Round(Y), MathF.Round(Z));
		public readonly float AngleTo(Vector3 to) => MathF.Atan2(Cross(to).Length(), Dot(to));
		public readonly bool IsEqualApprox(Vector3 other) => Mathf.IsEqualApprox(X, other.X) && Mathf.IsEqualApprox(Y, other.Y) && Mathf.IsEqualApprox(Z, other.Z);
		public readonly bool IsZeroApprox() => Mathf.IsZeroApprox(X) && Mathf.IsZeroApprox(Y) && Mathf.IsZeroApprox(Z);

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		public static Vector3 operator -(Vector3 v) => new Vector3(-v.X, -v.Y, -v.Z);
		public static Vector3 operator *(Vector3 v, float s) => new Vector3(v.X * s, v.Y * s, v.Z * s);
		public static Vector3 operator *(float s, Vector3 v) => new Vector3(v.X * s, v.Y * s, v.Z * s);
		public static Vector3 operator *(Vector3 a, Vector3 b) => new Vector3(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
		public static Vector3 operator /(Vector3 v, float s) => new Vector3(v.X / s, v.Y / s, v.Z / s);
		public static Vector3 operator /(Vector3 a, Vector3 b) => new Vector3(a.X / b.X, a.Y / b.Y, a.Z / b.Z);
		public static bool operator ==(Vector3 a, Vector3 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

		public readonly bool Equals(Vector3 other) => this == other;
		public override readonly bool Equals(object obj) => obj is Vector3 other && this == other;
		public override readonly int GetHashCode() => HashCode.Combine(X, Y, Z);
		public override readonly string ToString() => "(" + Mathf.format(X) + ", " + Mathf.format(Y) + ", " + Mathf.format(Z) + ")";
	}

	/// <summary>
	/// A 3x3 matrix kept as its three column vectors X, Y, Z (the engine's axes).
	/// </summary>
	public struct Basis : IEquatable<Basis>
	{
		public Vector3 X;
		public Vector3 Y;
		public Vector3 Z;

		public Basis(Vector3 column0, Vector3 column1, Vector3 column2)
		{
			X = column0;
			Y = column1;
			Z = column2;
		}

		/// <summary>
		/// A rotation of angle radians about the axis (a unit vector).
		/// </summary>
		public Basis(Vector3 axis, float angle)
		{
			float c = MathF.Cos(angle), s = MathF.Sin(angle), t = 1 - c;
			float x = axis.X, y = axis.Y, z = axis.Z;
			X = new Vector3(t * x * x + c, t * x * y + s * z, t * x * z - s * y);
			Y = new Vector3(t * x * y - s * z, t * y * y + c, t * y * z + s * x);
			Z = new Vector3(t * x * z + s * y, t * y * z - s * x, t * z * z + c);
		}

		public static Basis Identity => new Basis(new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1));

		public readonly Vector3 Row0 => new Vector3(X.X, Y.X, Z.X);
		public readonly Vector3 Row1 => new Vector3(X.Y, Y.Y, Z.Y);
		public readonly Vector3 Row2 => new Vector3(X.Z, Y.Z, Z.Z);

		/// <summary>
		/// The rotation of Euler angles (radians) in the engine's default order YXZ.
		/// </summary>
		public static Basis FromEuler(Vector3 euler)
		{
			Basis x = new Basis(new Vector3(1, 0, 0), euler.X);
			Basis y = new Basis(new Vector3(0, 1, 0), euler.Y);
			Basis z = new Basis(new Vector3(0, 0, 1), euler.Z);
			return y * x * z;
		}

		public static Basis FromScale(Vector3 scale) => new Basis(new Vector3(scale.X, 0, 0), new Vector3(0, scale.Y, 0), new Vector3(0, 0, scale.Z));

		public readonly float Determinant() => X.Dot(Y.Cross(Z));

		public readonly Vector3 Scale
		{
			get
			{
				float sign = Determinant() < 0 ? -1 : 1;
				return new Vector3(X.Length(), Y.Length(), Z.Length()) * sign;
			}
		}

		public readonly Basis Transposed() => new Basis(Row0, Row1, Row2);

		public readonly Basis Inverse()
		{
			float det = Determinant();
			// In this stub a basis whose determinant is exactly zero gives the all-zero basis, and
			// AffineInverse passes that result on. Godot's C# Basis.Inverse throws an
			// InvalidOperationException in that case instead.
			if (det == 0) return new Basis(Vector3.Zero, Vector3.Zero, Vector3.Zero);
			Vector3 r0 = Y.Cross(Z) / det, r1 = Z.Cross(X) / det, r2 = X.Cross(Y) / det;
			return new Basis(r0, r1, r2).Transposed();
		}

		public readonly Basis Orthonormalized()
		{
			Vector3 x = X.Normalized();
			Vector3 y = (Y - x * x.Dot(Y)).Normalized();
			Vector3 z = (Z - x * x.Dot(Z) - y * y.Dot(Z)).Normalized();
			return new Basis(x, y, z);
		}

		/// <summary>
		/// Euler angles (radians, order YXZ) of the rotation part.
		/// </summary>
		public readonly Vector3 GetEuler()
		{
			Basis m = Orthonormalized();
			if (m.Determinant() < 0) m = new Basis(-m.X, -m.Y, -m.Z);
			// rows[r][c] is column c's component r
			float m12 = m.Z.Y;
			if (m12 < 1 - 1e-5f)
			{
				if (m12 > -(1 - 1e-5f))
				{
					if (m.X.Y == 0 && m.Y.X == 0 && m.Z.X == 0 && m.X.Z == 0 && m.X.X == 1)
						return new Vector3(MathF.Atan2(-m12, m.Y.Y), 0, 0);
					return new Vector3(MathF.Asin(-m12), MathF.Atan2(m.Z.X, m.Z.Z), MathF.Atan2(m.X.Y, m.Y.Y));
				}
				return new Vector3(MathF.PI * 0.5f, MathF.Atan2(m.Y.X, m.X.X), 0);
			}
			return new Vector3(-MathF.PI * 0.5f, -MathF.Atan2(m.Y.X, m.X.X), 0);
		}

		/// <summary>
		/// The rotation whose -Z axis points at target, with Y towards up.
		/// </summary>
		public static Basis LookingAt(Vector3 target, Vector3? up = null, bool useModelFront = false)
		{
			Vector3 up_vector = up ?? Vector3.Up;
			Vector3 z = target.Normalized();
			if (!useModelFront) z = -z;
			Vector3 x = up_vector.Cross(z);
			if (x.IsZeroApprox())
			{
				GD.PushError("The target vector and up vector can't be parallel to each other.");
				return Identity;
			}
			x = x.Normalized();
			Vector3 y = z.Cross(x);
			return new Basis(x, y, z);
		}

		public static Basis operator *(Basis a, Basis b) => new Basis(a * b.X, a * b.Y, a * b.Z);
		public static Vector3 operator *(Basis b, Vector3 v) => b.X * v.X + b.Y * v.Y + b.Z * v.Z;
		public static bool operator ==(Basis a, Basis b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		public static bool operator !=(Basis a, Basis b) => !(a == b);

		public readonly bool IsEqualApprox(Basis other) => X.IsEqualApprox(other.X) && Y.IsEqualApprox(other.Y) && Z.IsEqualApprox(other.Z);
		public readonly bool Equals(Basis other) => this == other;
		public override readonly bool Equals(object obj) => obj is Basis other && this == other;
		public override readonly int GetHashCode() => HashCode.Combine(X, Y, Z);
		public override readonly string ToString() => "[X: " + X + ", Y: " + Y + ", Z: " + Z + "]";
	}

	public struct Transform3D : IEquatable<Transform3D>
	{
		public Basis Basis;
		public Vector3 Origin;

		public Transform3D(Basis basis, Vector3 origin)
		{
			Basis = basis;
			Origin = origin;
		}

		public static Transform3D Identity => new Transform3D(Basis.Identity, Vector3.Zero);

		/// <summary>
		/// The inverse of a transform whose basis is a rotation (orthonormal).
		/// </summary>
		public readonly Transform3D Inverse()
		{
			Basis transposed = Basis.Transposed();
			return new Transform3D(transposed, transposed * -Origin);
		}

		public readonly Transform3D AffineInverse()
		{
			Basis inverse = Basis.Inverse();
			return new Transform3D(inverse, inverse * -Origin);
		}

		public readonly Transform3D LookingAt(Vector3 target, Vector3? up = null, bool useModelFront = false)
			=> new Transform3D(Basis.LookingAt(target - Origin, up, useModelFront), Origin);

		public readonly Transform3D Translated(Vector3 offset) => new Transform3D(Basis, Origin + offset);

		public readonly Transform3D TranslatedLocal(Vector3 offset) => new Transform3D(Basis, Origin + Basis * offset);

		public static Transform3D operator *(Transform3D a, Transform3D b) => new Transform3D(a.Basis * b.Basis, a.Basis * b.Origin + a.Origin);
		public static Vector3 operator *(Transform3D t, Vector3 v) => t.Basis * v + t.Origin;
		public static bool operator ==(Transform3D a, Transform3D b) => a.Basis == b.Basis && a.Origin == b.Origin;
		public static bool operator !=(Transform3D a, Transform3D b) => !(a == b);

		public readonly bool IsEqualApprox(Transform3D other) => Basis.IsEqualApprox(other.Basis) && Origin.IsEqualApprox(other.Origin);
		public readonly bool Equals(Transform3D other) => this == other;
		public override readonly bool Equals(object obj) => obj is Transform3D other && this == other;
		public override readonly int GetHashCode() => HashCode.Combine(Basis, Origin);
		public override readonly string ToString() => "[X: " + Basis.X + ", Y: " + Basis.Y + ", Z: " + Basis.Z + ", O: " + Origin + "]";
	}

	/// <summary>
	/// The points p with Normal · p = D.
	/// </summary>
	public struct Plane : IEquatable<Plane>
	{
		public Vector3 Normal;
		public float D;

		public Plane(Vector3 normal, float d)
		{
			Normal = normal;
			D = d;
		}

		public Plane(Vector3 normal, Vector3 point)
		{
			Normal = normal;
			D = normal.Dot(point);
		}

		public Plane(float a, float b, float c, float d) : this(new Vector3(a, b, c), d) { }

		public readonly float DistanceTo(Vector3 point) => Normal.Dot(point) - D;

		public readonly bool IsPointOver(Vector3 point) => Normal.Dot(point) > D;

		/// <summary>
		/// Where the ray from `from` along `dir` meets the plane; null when it runs parallel to it or
		/// the plane is behind.
		/// </summary>
		public readonly Vector3? IntersectsRay(Vector3 from, Vector3 dir)
		{
			float den = Normal.Dot(dir);
			if (Mathf.IsZeroApprox(den)) return null;
			float dist = (Normal.Dot(from) - D) / den;
			if (dist > 1e-5f) return null;
			return from + dir * -dist;
		}

		public static bool operator ==(Plane a, Plane b) => a.Normal == b.Normal && a.D == b.D;
		public static bool operator !=(Plane a, Plane b) => !(a == b);

		public readonly bool Equals(Plane other) => this == other;
		public override readonly bool Equals(object obj) => obj is Plane other && this == other;
		public override readonly int GetHashCode() => HashCode.Combine(Normal, D);
		public override readonly string ToString() => "[N: " + Normal + ", D: " + Mathf.format(D) + "]";
	}

	public struct Color : IEquatable<Color>
	{
		public float R;
		public float G;
		public float B;
		public float A;

		public Color(float r, float g, float b, float a = 1f)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		public Color(Color c, float a)
		{
			R = c.R;
			G = c.G;
			B = c.B;
			A = a;
		}

		public readonly Color Lerp(Color to, float weight) => new Color(R + (to.R - R) * weight, G + (to.G - G) * weight, B + (to.B - B) * weight, A + (to.A - A) * weight);

		public static Color operator *(Color a, Color b) => new Color(a.R * b.R, a.G * b.G, a.B * b.B, a.A * b.A);
		public static Color operator *(Color c, float s) => new Color(c.R * s, c.G * s, c.B * s, c.A * s);
		public static bool operator ==(Color a, Color b) => a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A;
		public static bool operator !=(Color a, Color b) => !(a == b);

		public readonly bool IsEqualApprox(Color other) => Mathf.IsEqualApprox(R, other.R) && Mathf.IsEqualApprox(G, other.G) && Mathf.IsEqualApprox(B, other.B) && Mathf.IsEqualApprox(A, other.A);
		public readonly bool Equals(Color other) => this == other;
		public override readonly bool Equals(object obj) => obj is Color other && this == other;
		public override readonly int GetHashCode() => HashCode.Combine(R, G, B, A);
		public override readonly string ToString() => "(" + Mathf.format(R) + ", " + Mathf.format(G) + ", " + Mathf.format(B) + ", " + Mathf.format(A) + ")";
	}

	public static class Colors
	{
		public static Color Transparent => new Color(1, 1, 1, 0);
		public static Color White => new Color(1, 1, 1);
		public static Color Black => new Color(0, 0, 0);
		public static Color Red => new Color(1, 0, 0);
		public static Color Green => new Color(0, 1, 0);
		public static Color Blue => new Color(0, 0, 1);
		public static Color Yellow => new Color(1, 1, 0);
		public static Color Cyan => new Color(0, 1, 1);
		public static Color Magenta => new Color(1, 0, 1);
	}

	/// <summary>
	/// The engine's math helpers (round to nearest even, as the engine's C# does).
	/// </summary>
	public static class Mathf
	{
		public const float Pi = MathF.PI;
		public const float Tau = MathF.PI * 2;
		public const float Inf = float.PositiveInfinity;
		public const float NaN = float.NaN;
		public const float Epsilon = 1e-06f;

		internal static string format(float value) => value.ToString(CultureInfo.InvariantCulture);

		public static int Abs(int s) => Math.Abs(s);
		public static float Abs(float s) => MathF.Abs(s);
		public static double Abs(double s) => Math.Abs(s);
		public static float Ceil(float s) => MathF.Ceiling(s);
		public static double Ceil(double s) => Math.Ceiling(s);
		public static int CeilToInt(float s) => (int)MathF.Ceiling(s);
		public static int CeilToInt(double s) => (int)Math.Ceiling(s);
		public static float Floor(float s) => MathF.Floor(s);
		public static double Floor(double s) => Math.Floor(s);
		public static int FloorToInt(float s) => (int)MathF.Floor(s);
		public static int FloorToInt(double s) => (int)Math.Floor(s);
		public static float Round(float s) => MathF.Round(s);
		public static double Round(double s) => Math.Round(s);
		public static int RoundToInt(float s) => (int)MathF.Round(s);
		public static int RoundToInt(double s) => (int)Math.Round(s);
		public static int Max(int a, int b) => Math.Max(a, b);
		public static float Max(float a, float b) => MathF.Max(a, b);
		public static double Max(double a, double b) => Math.Max(a, b);
		public static int Min(int a, int b) => Math.Min(a, b);
		public static float Min(float a, float b) => MathF.Min(a, b);
		public static double Min(double a, double b) => Math.Min(a, b);
		public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
		public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
		public static double Clamp(double value, double min, double max) => value < min ? min : value > max ? max : value;
		public static int Sign(int s) => Math.Sign(s);
		public static float Sign(float s) => s > 0 ? 1 : s < 0 ? -1 : 0;
		public static float Pow(float x, float y) => MathF.Pow(x, y);
		public static double Pow(double x, double y) => Math.Pow(x, y);
		public static float Sqrt(float s) => MathF.Sqrt(s);
		public static double Sqrt(double s) => Math.Sqrt(s);
		public static float Sin(float s) => MathF.Sin(s);
		public static float Cos(float s) => MathF.Cos(s);
		public static float Tan(float s) => MathF.Tan(s);
		public static float Atan2(float y, float x) => MathF.Atan2(y, x);
		public static float Lerp(float from, float to, float weight) => from + (to - from) * weight;
		public static double Lerp(double from, double to, double weight) => from + (to - from) * weight;
		public static float InverseLerp(float from, float to, float weight) => (weight - from) / (to - from);
		public static float DegToRad(float deg) => deg * (MathF.PI / 180f);
		public static double DegToRad(double deg) => deg * (Math.PI / 180.0);
		public static float RadToDeg(float rad) => rad * (180f / MathF.PI);
		public static double RadToDeg(double rad) => rad * (180.0 / Math.PI);
		public static float LinearToDb(float linear) => MathF.Log(linear) * 8.685889638065037f;
		public static double LinearToDb(double linear) => Math.Log(linear) * 8.685889638065037;
		public static float DbToLinear(float db) => MathF.Exp(db * 0.11512925464970228f);
		public static double DbToLinear(double db) => Math.Exp(db * 0.11512925464970228);
		public static float PosMod(float a, float b) { float c = a % b; return (c < 0 && b > 0) || (c > 0 && b < 0) ? c + b : c; }
		public static int PosMod(int a, int b) { int c = a % b; return (c < 0 && b > 0) || (c > 0 && b < 0) ? c + b : c; }
		public static bool IsZeroApprox(float s) => MathF.Abs(s) < Epsilon;
		public static bool IsEqualApprox(float a, float b)
		{
			if (a == b) return true;
			float tolerance = Epsilon * MathF.Abs(a);
			if (tolerance < Epsilon) tolerance = Epsilon;
			return MathF.Abs(a - b) < tolerance;
		}
	}
}
