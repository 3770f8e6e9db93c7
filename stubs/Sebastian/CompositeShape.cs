// Replacement for the outside Sebastian.Geometry code (ear-clipping triangulation), written for this project (see README).
using Godot;
using System.Collections.Generic;
using System.Linq;

namespace Sebastian.Geometry
{
	/// <summary>
	/// Turns outlines into one flat mesh: each outline is triangulated in the XZ plane by ear
	/// clipping. The mesh has one vertex per outline point, in outline order (the outlines one after
	/// another), and its triangles face up (+Y): seen from above, each is wound clockwise, Godot's
	/// front face. Either winding of an outline gives the same faces.
	/// </summary>
	public class CompositeShape
	{
		private List<Shape> shapes;

		public CompositeShape(IEnumerable<Shape> shapes)
		{
			this.shapes = new List<Shape>(shapes);
		}

		public ArrayMesh GetMesh()
		{
			List<Vector3> vertices = new List<Vector3>();
			List<int> indices = new List<int>();
			foreach (Shape shape in shapes)
			{
				int offset = vertices.Count;
				vertices.AddRange(shape.points);
				foreach (int index in triangulate(shape.points))
				{
					indices.Add(offset + index);
				}
			}

			ArrayMesh mesh = new ArrayMesh();
			if (vertices.Count == 0)
			{
				return mesh;
			}
			var arrays = new Godot.Collections.Array();
			arrays.Resize((int)Mesh.ArrayType.Max);
			arrays[(int)Mesh.ArrayType.Vertex] = vertices.ToArray();
			arrays[(int)Mesh.ArrayType.Index] = indices.ToArray();
			mesh.AddSurfaceFromArrays(Mesh.PrimitiveType.Triangles, arrays);
			return mesh;
		}

		/// <summary>
		/// Twice the signed area of triangle a, b, c in the XZ plane: above zero when, seen from
		/// above (X to the right, -Z up the screen), a → b → c turns clockwise; such a triangle's
		/// face points up in Godot.
		/// </summary>
		private static float turn(Vector3 a, Vector3 b, Vector3 c)
		{
			return (b.X - a.X) * (c.Z - a.Z) - (b.Z - a.Z) * (c.X - a.X);
		}

		/// <summary>
		/// Whether p lies inside triangle a, b, c (taken as turning clockwise) or on its edges.
		/// </summary>
		private static bool isInTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
		{
			return turn(a, b, p) >= 0 && turn(b, c, p) >= 0 && turn(c, a, p) >= 0;
		}

		private static bool samePlace(Vector3 a, Vector3 b)
		{
			return a.X == b.X && a.Z == b.Z;
		}

		/// <summary>
		/// Indices into the outline, three per triangle, each triangle with turn() above zero.
		/// Repeated points (such as a closing point equal to the first) and points on a straight
		/// line are dropped from the triangles but keep their vertex.
		/// </summary>
		private static List<int> triangulate(List<Vector3> points)
		{
			List<int> triangles = new List<int>();
			if (points.Count < 3)
			{
				return triangles;
			}

			// The outline is walked in the winding whose convex corners turn clockwise.
			float area = 0f;
			for (int i = 0; i < points.Count; i++)
			{
				Vector3 a = points[i];
				Vector3 b = points[(i + 1) % points.Count];
				area += a.X * b.Z - b.X * a.Z;
			}
			List<int> remaining = Enumerable.Range(0, points.Count).ToList();
			if (area < 0f)
			{
				remaining.Reverse();
			}

			while (remaining.Count > 3)
			{
				int ear = findEar(points, remaining);
				if (ear >= 0)
				{
					int n = remaining.Count;
					triangles.Add(remaining[(ear + n - 1) % n]);
					triangles.Add(remaining[ear]);
					triangles.Add(remaining[(ear + 1) % n]);
					remaining.RemoveAt(ear);
					continue;
				}
				// No ear: drop a corner that makes no triangle (a repeated point or a straight
				// line); failing that (the outline crosses itself), cut the first convex corner, or
				// else the first corner.
				int flat = findCorner(points, remaining, x => x == 0f);
				if (flat >= 0)
				{
					remaining.RemoveAt(flat);
					continue;
				}
				int convex = findCorner(points, remaining, x => x > 0f);
				int cut = convex >= 0 ? convex : 0;
				int count = remaining.Count;
				if (convex >= 0)
				{
					triangles.Add(remaining[(cut + count - 1) % count]);
					triangles.Add(remaining[cut]);
					triangles.Add(remaining[(cut + 1) % count]);
				}
				remaining.RemoveAt(cut);
			}

			if (turn(points[remaining[0]], points[remaining[1]], points[remaining[2]]) > 0f)
			{
				triangles.AddRange(remaining);
			}
			return triangles;
		}

		/// <summary>
		/// The position in `remaining` of a convex corner whose triangle holds no other point of
		/// the outline, or -1.
		/// </summary>
		private static int findEar(List<Vector3> points, List<int> remaining)
		{
			int n = remaining.Count;
			for (int i = 0; i < n; i++)
			{
				Vector3 a = points[remaining[(i + n - 1) % n]];
				Vector3 b = points[remaining[i]];
				Vector3 c = points[remaining[(i + 1) % n]];
				if (turn(a, b, c) <= 0f)
				{
					continue;
				}
				bool is_ear = true;
				for (int j = 0; j < n && is_ear; j++)
				{
					if (j == i || j == (i + n - 1) % n || j == (i + 1) % n)
					{
						continue;
					}
					Vector3 p = points[remaining[j]];
					if (samePlace(p, a) || samePlace(p, b) || samePlace(p, c))
					{
						continue;
					}
					if (isInTriangle(p, a, b, c))
					{
						is_ear = false;
					}
				}
				if (is_ear)
				{
					return i;
				}
			}
			return -1;
		}

		private static int findCorner(List<Vector3> points, List<int> remaining, System.Func<float, bool> _test)
		{
			int n = remaining.Count;
			for (int i = 0; i < n; i++)
			{
				float corner = turn(points[remaining[(i + n - 1) % n]], points[remaining[i]], points[remaining[(i + 1) % n]]);
				if (_test(corner))
				{
					return i;
				}
			}
			return -1;
		}
	}
}
