// Stand-in for RhinoCommon, the CAD program's API (no registry serves it): the mesh, its lists and its area
// properties, with only the members the plug-in uses, computed for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>A triangle stores D = C.</summary>
    public struct MeshFace
    {
        public MeshFace(int a, int b, int c) : this(a, b, c, c) { }
        public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }
        public int A { get; set; }
        public int B { get; set; }
        public int C { get; set; }
        public int D { get; set; }
        public bool IsTriangle { get { return C == D; } }

        /// <summary>Indices not negative and no corner repeated.</summary>
        public bool IsValid()
        {
            var corners = IsTriangle ? new[] { A, B, C } : new[] { A, B, C, D };
            return corners.All(i => i >= 0) && corners.Distinct().Count() == corners.Length;
        }

        internal int[] Corners { get { return IsTriangle ? new[] { A, B, C } : new[] { A, B, C, D }; } }
        public override string ToString() { return IsTriangle ? string.Format("T({0},{1},{2})", A, B, C) : string.Format("Q({0},{1},{2},{3})", A, B, C, D); }
    }

    public class Mesh
    {
        public Mesh()
        {
            Vertices = new MeshVertexList(this);
            Faces = new MeshFaceList();
            VertexColors = new MeshVertexColorList(this);
        }

        public MeshVertexList Vertices { get; private set; }
        public MeshFaceList Faces { get; private set; }
        public MeshVertexColorList VertexColors { get; private set; }
        readonly NameValueCollection userStrings = new NameValueCollection();

        /// <summary>Reverses every face; A stays first.</summary>
        public void Flip(bool vertexNormals, bool faceNormals, bool faceOrientation)
        {
            // The stub stores no normals, so the vertexNormals and faceNormals flags are ignored
            // and only faceOrientation has any effect. Rhino also flips the stored normals when
            // those flags are true.
            if (!faceOrientation) return;
            for (int i = 0; i < Faces.Count; i++)
            {
                var f = Faces.GetFace(i);
                Faces.list[i] = f.IsTriangle ? new MeshFace(f.A, f.C, f.B) : new MeshFace(f.A, f.D, f.C, f.B);
            }
        }

        /// <summary>Per vertex: true when it lies on an edge that only one face uses; vertices at one position count as one.</summary>
        public bool[] GetNakedEdgePointStatus()
        {
            var positions = new Dictionary<Point3f, int>();
            var topology = Vertices.Select(p => { int t; if (!positions.TryGetValue(p, out t)) positions[p] = t = positions.Count; return t; }).ToArray();
            var edgeUse = new Dictionary<long, int>();
            foreach (var face in Faces.list)
            {
                var c = face.Corners;
                for (int k = 0; k < c.Length; k++)
                {
                    long key = EdgeKey(topology[c[k]], topology[c[(k + 1) % c.Length]]);
                    int n; edgeUse.TryGetValue(key, out n); edgeUse[key] = n + 1;
                }
            }
            var naked = new bool[positions.Count];
            foreach (var e in edgeUse.Where(e => e.Value == 1))
            {
                naked[(int)(e.Key >> 32)] = true;
                naked[(int)(e.Key & 0xffffffff)] = true;
            }
            return topology.Select(t => naked[t]).ToArray();
        }

        static long EdgeKey(int a, int b) { return ((long)Math.Min(a, b) << 32) | (uint)Math.Max(a, b); }

        /// <summary>Drops invalid faces and unused vertices.</summary>
        public bool Compact()
        {
            Faces.list.RemoveAll(f => !f.IsValid());
            Vertices.CullUnused();
            return true;
        }

        public Mesh DuplicateMesh()
        {
            var copy = new Mesh();
            copy.Vertices.list.AddRange(Vertices.list);
            copy.Faces.list.AddRange(Faces.list);
            copy.VertexColors.list.AddRange(VertexColors.list);
            copy.userStrings.Add(userStrings);
            return copy;
        }

        public BoundingBox GetBoundingBox(bool accurate) { return new BoundingBox(Vertices.Select(p => (Point3d)p)); }

        /// <summary>
        /// A null value is kept here as a null entry under the key, and the call always returns
        /// true. RhinoCommon removes the key when the value is null.
        /// </summary>
        public bool SetUserString(string key, string value) { userStrings[key] = value; return true; }
        public string GetUserString(string key) { return userStrings[key]; }
        public NameValueCollection GetUserStrings() { return new NameValueCollection(userStrings); }

        public override string ToString() { return string.Format("Mesh ({0} vertices, {1} faces)", Vertices.Count, Faces.Count); }
    }

    public class MeshVertexList : IEnumerable<Point3f>
    {
        readonly Mesh owner;
        internal readonly List<Point3f> list = new List<Point3f>();
        internal MeshVertexList(Mesh owner) { this.owner = owner; }

        public int Count { get { return list.Count; } }
        public Point3f this[int index] { get { return list[index]; } }
        public int Add(Point3f p) { list.Add(p); return list.Count - 1; }
        public int Add(Point3d p) { return Add(new Point3f((float)p.X, (float)p.Y, (float)p.Z)); }
        public bool AddVertices(IEnumerable<Point3f> points) { foreach (var p in points) Add(p); return true; }
        public bool AddVertices(IEnumerable<Point3d> points) { foreach (var p in points) Add(p); return true; }

        /// <summary>Drops the vertices no face uses, renumbers the faces and keeps the colours in step.</summary>
        public int CullUnused()
        {
            var used = new HashSet<int>(owner.Faces.list.SelectMany(f => f.Corners));
            var newIndex = new int[list.Count];
            int next = 0;
            for (int i = 0; i < list.Count; i++) newIndex[i] = used.Contains(i) ? next++ : -1;
            int removed = list.Count - next;
            var colours = owner.VertexColors.list;
            bool coloured = colours.Count == list.Count;
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (newIndex[i] >= 0) continue;
                list.RemoveAt(i);
                if (coloured) colours.RemoveAt(i);
            }
            var faces = owner.Faces.list;
            for (int i = 0; i < faces.Count; i++)
            {
                var f = faces[i];
                faces[i] = new MeshFace(newIndex[f.A], newIndex[f.B], newIndex[f.C], newIndex[f.D]);
            }
            return removed;
        }

        public IEnumerator<Point3f> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class MeshFaceList
    {
        internal readonly List<MeshFace> list = new List<MeshFace>();
        public int Count { get { return list.Count; } }
        public int AddFace(int a, int b, int c) { list.Add(new MeshFace(a, b, c)); return list.Count - 1; }
        public int AddFace(int a, int b, int c, int d) { list.Add(new MeshFace(a, b, c, d)); return list.Count - 1; }
        public MeshFace GetFace(int index) { return list[index]; }
    }

    public class MeshVertexColorList
    {
        readonly Mesh owner;
        internal readonly List<Color> list = new List<Color>();
        internal MeshVertexColorList(Mesh owner) { this.owner = owner; }

        public int Count { get { return list.Count; } }
        public Color this[int index] { get { return list[index]; } }
        public int Add(Color colour) { list.Add(colour); return list.Count - 1; }
        public bool AppendColors(Color[] colours) { list.AddRange(colours); return true; }

        /// <summary>Gives every vertex of the owning mesh this colour.</summary>
        public bool CreateMonotoneMesh(Color colour)
        {
            int count = owner.Vertices.Count;
            list.Clear();
            list.AddRange(Enumerable.Repeat(colour, count));
            return true;
        }
    }

    public class AreaMassProperties
    {
        public double Area { get; private set; }
        public Point3d Centroid { get; private set; }

        /// <summary>Area and area centroid; a quad counts as the triangles ABC and ACD. Null for a mesh without area.</summary>
        public static AreaMassProperties Compute(Mesh mesh)
        {
            double area = 0;
            var moment = new Vector3d();
            foreach (var f in mesh.Faces.list)
            {
                var c = f.Corners;
                for (int k = 1; k + 1 < c.Length; k++)
                {
                    Point3d a = mesh.Vertices[c[0]], b = mesh.Vertices[c[k]], d = mesh.Vertices[c[k + 1]];
                    double t = 0.5 * Vector3d.CrossProduct(b - a, d - a).Length;
                    area += t;
                    var centre = (Vector3d)((a + b + d) / 3.0);
                    moment = new Vector3d(moment.X + t * centre.X, moment.Y + t * centre.Y, moment.Z + t * centre.Z);
                }
            }
            if (area == 0) return null;
            return new AreaMassProperties { Area = area, Centroid = (Point3d)((1 / area) * moment) };
        }
    }
}
