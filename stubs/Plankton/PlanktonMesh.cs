// Replacement for the Plankton half-edge mesh library (no registry serves it): vertices and faces with the
// half-edge rule that matters to the plug-in (a directed edge belongs to one face at most), and the members it calls.
using System.Collections.Generic;
using System.Linq;

namespace Plankton
{
    public class PlanktonMesh
    {
        public PlanktonMesh()
        {
            Vertices = new PlanktonVertexList();
            Faces = new PlanktonFaceList(Vertices);
        }

        public PlanktonVertexList Vertices { get; private set; }
        public PlanktonFaceList Faces { get; private set; }

        public override string ToString() { return string.Format("PlanktonMesh ({0} vertices, {1} faces)", Vertices.Count, Faces.Count); }
    }

    public class PlanktonVertex
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public class PlanktonVertexList
    {
        readonly List<PlanktonVertex> list = new List<PlanktonVertex>();
        public int Count { get { return list.Count; } }
        public PlanktonVertex this[int index] { get { return list[index]; } }

        /// <summary>Returns the new vertex's index.</summary>
        public int Add(double x, double y, double z)
        {
            list.Add(new PlanktonVertex { X = x, Y = y, Z = z });
            return list.Count - 1;
        }
    }

    public class PlanktonFaceList
    {
        readonly PlanktonVertexList vertices;
        readonly List<int[]> faces = new List<int[]>();
        readonly HashSet<long> halfEdges = new HashSet<long>();
        internal PlanktonFaceList(PlanktonVertexList vertices) { this.vertices = vertices; }

        public int Count { get { return faces.Count; } }
        public int[] GetFaceVertices(int index) { return (int[])faces[index].Clone(); }

        public int AddFace(int a, int b, int c) { return AddFace(new[] { a, b, c }); }

        /// <summary>The new face's index, or -1 for fewer than 3 vertices, an index out of range, or a directed edge another face has.</summary>
        public int AddFace(IEnumerable<int> indices)
        {
            var loop = indices.ToArray();
            if (loop.Length < 3 || loop.Any(i => i < 0 || i >= vertices.Count)) return -1;
            var edges = Enumerable.Range(0, loop.Length).Select(k => ((long)loop[k] << 32) | (uint)loop[(k + 1) % loop.Length]).ToArray();
            if (edges.Any(e => halfEdges.Contains(e)) || edges.Distinct().Count() != edges.Length) return -1;
            halfEdges.UnionWith(edges);
            faces.Add(loop);
            return faces.Count - 1;
        }
    }
}
