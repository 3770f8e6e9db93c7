using Godot;
using System;
using System.Collections.Generic;

public partial class PrototypingAssets_LineRenderer : Node
{
    #region Properties

    [Export] private Godot.Collections.Array<Vector3> positions = new Godot.Collections.Array<Vector3>();
    
    [Export] private StandardMaterial3D PRIVATE_material = null;
    
    /*[SEARCH TAG], Usage:
         * [Setters]:
         *  someVariable = value;
         *  
         * [Getters]:
         *  var someVariable = someVariableInstance.someVariable;
         */
        public StandardMaterial3D material
        {
            get => PRIVATE_material;
            set
            {
                PRIVATE_material = value;
                refreshMaterial();
            }
        }

    [Export] private MeshInstance3D my_MeshInstance3D = null;
    
    [Export] private float PRIVATE_line_width = 1;
    /*
     * [Search TAg]
     * Link that was also used to make this:
     * https://ask.godotengine.org/136910/is-it-possible-to-create-a-meshinstance-using-line-vertices
     * [END]
     */
    public float line_width
    {
        get => PRIVATE_line_width;
        set
        {
            PRIVATE_line_width = value;
            rebuildLine();
        }
    }
    
    #endregion

    public override void _EnterTree()
    {
        base._EnterTree();

        // Could use MeshDataTool so I don't have to regenerate an ArrayMesh every time a point changes, but no real point to it because we only really want to redo the line width everytime points change
        rebuildLine();
            //to redraw the meshes if the line points changed when the engine wasn't running
        refreshMaterial();
    }

    private void refreshMaterial()
    {
        // This needs the mesh instance export to be set before the node enters the tree.
        my_MeshInstance3D.MaterialOverride = material;
    }
    

    /*
     * [SEARCH TAG]
        * Properties can't receive enumerables, so this is a method to overload it 
     */
    public void setPositions(IEnumerable<Vector3> _positions)
    {
        positions.Clear();
        positions.AddRange(_positions);
        
        rebuildLine();
    }

    private ArrayMesh my_ArrayMesh;
    

    private void rebuildLine()
    {
        // The same ArrayMesh is reused across rebuilds, and its surfaces are cleared instead of
        // creating a new mesh.
        if (my_ArrayMesh == null)
            my_ArrayMesh = new ArrayMesh();

        // Fewer than two points cannot form a segment, so the mesh is emptied and left with no
        // surfaces instead of being built.
        if (positions.Count < 2)
        {
            my_ArrayMesh.ClearSurfaces();
            return;
        }

        my_ArrayMesh.ClearSurfaces();

        // Building the line into the array mesh
        var vertices = new List<Vector3>();
        var indices = new List<int>();
        
        // A width of 1 puts each corner 0.5 from the point on both the side and up axes.
        float halfWidth = line_width * 0.5f;

        for (int i = 0; i < positions.Count - 1; i++)
        {
            Vector3 start = positions[i];
            Vector3 end = positions[i + 1];
            
            // Two equal consecutive points give a zero direction, so the side falls back to world
            // right, the up offset is zero and the box collapses to a line.
            Vector3 dir = (end - start).Normalized();
            
            // Crossing the segment direction with world up gives the sideways offset. For a
            // vertical segment the cross product is near zero, so world right is used instead.
            Vector3 side = dir.Cross(Vector3.Up);
            if (side.Length() < 0.001f)
                side = Vector3.Right;
            
            side = side.Normalized() * halfWidth;
            
            // The vertical offset is square to both the side and the segment: world up for a flat
            // segment, tilting with a steep one, so a vertical segment keeps its depth too.
            Vector3 up = side.Cross(dir).Normalized() * halfWidth;
            
            // Building the 8 corners of the width of the line (Properly!)
            
            Vector3 tl1 = start + side + up;
            Vector3 tr1 = start + side - up;
            Vector3 br1 = start - side - up;
            Vector3 bl1 = start - side + up;
            
            Vector3 tl2 = end + side + up;
            Vector3 tr2 = end + side - up;
            Vector3 br2 = end - side - up;
            Vector3 bl2 = end - side + up;

            // Each segment adds 8 corners, so its local indices 0..7 are shifted past the vertices
            // already added. The third segment starts at index 16.
            int baseIndex = vertices.Count;
            
            vertices.AddRange(new[] { tl1, tr1, br1, bl1, tl2, tr2, br2, bl2 });

            int[] localIndices = new int[]
            {
                0, 1, 2,   0, 2, 3,   // front
                4, 7, 6,   4, 6, 5,   // back
                0, 4, 5,   0, 5, 1,   // top
                3, 2, 6,   3, 6, 7,   // bottom
                0, 3, 7,   0, 7, 4,   // left
                1, 5, 6,   1, 6, 2    // right
            };
            
            foreach (int idx in localIndices)
                indices.Add(baseIndex + idx);
        }
            // Generating mesh
            var arrays = new Godot.Collections.Array();
            // The surface array must hold one slot per ArrayType before any slot can be assigned.
            // Unset slots stay empty.
            arrays.Resize((int)ArrayMesh.ArrayType.Max);
            
            arrays[(int)ArrayMesh.ArrayType.Vertex] = vertices.ToArray();
            arrays[(int)ArrayMesh.ArrayType.Index] = indices.ToArray();
            // (I swear there is a ton more stuff we can set here as well, including UVs, Normals, and Tangents)

            my_ArrayMesh.AddSurfaceFromArrays(Mesh.PrimitiveType.Triangles, arrays);

            // Updating mesh visibility
            my_MeshInstance3D.Mesh = my_ArrayMesh;
    }
}
