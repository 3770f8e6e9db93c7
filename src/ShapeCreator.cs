/*
 * Builds a Godot ArrayMesh from a point outline by triangulating it with CompositeShape. With _3d
 * set, it adds a second copy of the vertices, side quads joining the two layers, and the copy's
 * faces with flipped winding.
 */
using Godot;
using Sebastian.Geometry;
using System.Collections.Generic;
using System.Linq;


public class ShapeCreator
{
    public List<Shape> shapes = new List<Shape>();


    public static ArrayMesh createMesh(IEnumerable<Vector3> _verts, bool _3d = false)
    {
        var shapes = new List<Shape> { new Shape() };

        shapes[0].points = new List<Vector3>(_verts);

        CompositeShape cs = new CompositeShape(shapes);

        ArrayMesh mesh = cs.GetMesh();
        if (!_3d)
            return mesh;

        var arrays = mesh.SurfaceGetArrays(0);
        List<Vector3> vertexArray = new List<Vector3>((Vector3[])arrays[(int)Mesh.ArrayType.Vertex]);
        List<int> faceIndexArray = new List<int>((int[])arrays[(int)Mesh.ArrayType.Index]);

        int _n_points = vertexArray.Count;

        // Shifts the indices onto the copy and reverses the whole list, which flips each
        // triangle's winding; with 4 points, triangle 0,1,2 becomes 6,5,4.
        List<int> reverseFaceIndexArray = faceIndexArray.Select(x => x + _n_points).ToList();
        reverseFaceIndexArray.Reverse();

        vertexArray.AddRange(vertexArray);

        // Two triangles for each edge join point c and c+1 to their copies; the edge from the last
        // point back to point 0 is added after the loop.
        for (int c = 0; c < _n_points - 1; c++)
        {
            faceIndexArray.Add(c);
            faceIndexArray.Add(c + 1);
            faceIndexArray.Add(c + _n_points);

            faceIndexArray.Add(c + 1);
            faceIndexArray.Add(c + _n_points + 1);
            faceIndexArray.Add(c + _n_points);
        }
        faceIndexArray.Add(_n_points - 1);
        faceIndexArray.Add(0);
        faceIndexArray.Add(_n_points * 2 - 1);

        faceIndexArray.Add(0);
        faceIndexArray.Add(_n_points);
        faceIndexArray.Add(_n_points * 2 - 1);

        faceIndexArray.AddRange(reverseFaceIndexArray);



        // One normal per vertex, matching the doubled vertex array: +Y for the first layer, -Z for
        // the copy.
        List<Vector3> normalsArray = new List<Vector3>();
        for (int c = 0; c < _n_points; c++)
            normalsArray.Add(new Vector3(0, 1, 0));
        for (int c = 0; c < _n_points; c++)
            normalsArray.Add(new Vector3(0, 0, -1));



        var outputArrays = new Godot.Collections.Array();
        outputArrays.Resize((int)Mesh.ArrayType.Max);

        outputArrays[(int)Mesh.ArrayType.Vertex] = vertexArray.ToArray();
        outputArrays[(int)Mesh.ArrayType.Index] = faceIndexArray.ToArray();
        outputArrays[(int)Mesh.ArrayType.Normal] = normalsArray.ToArray();


        var _mesh = new ArrayMesh();
        _mesh.AddSurfaceFromArrays(Mesh.PrimitiveType.Triangles, outputArrays);

        return _mesh;
    }
}
