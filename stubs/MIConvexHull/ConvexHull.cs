// Replacement for the MIConvexHull library (no registry serves it): the convex hull of points in any dimension
// (2 and 3 for the hull components, 4 for the Delaunay lift), with the members the plug-in calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MIConvexHull
{
    public interface IVertex
    {
        double[] Position { get; }
    }

    /// <summary>
    /// A hull face: d vertices, wound alike on every face (counter-clockwise seen from outside in 3D);
    /// Adjacency[i] is the face that shares all vertices but Vertices[i].
    /// </summary>
    public abstract class ConvexFace<TVertex, TFace> where TVertex : IVertex where TFace : ConvexFace<TVertex, TFace>
    {
        public TVertex[] Vertices { get; set; }
        public TFace[] Adjacency { get; set; }
        /// <summary>Outward unit normal.</summary>
        public double[] Normal { get; set; }
    }

    public class DefaultConvexFace<TVertex> : ConvexFace<TVertex, DefaultConvexFace<TVertex>> where TVertex : IVertex
    {
    }

    public class ConvexHull<TVertex, TFace> where TVertex : IVertex where TFace : ConvexFace<TVertex, TFace>
    {
        /// <summary>The given vertices that are corners of faces.</summary>
        public IEnumerable<TVertex> Points { get; internal set; }
        public IEnumerable<TFace> Faces { get; internal set; }
    }

    public static class ConvexHull
    {
        public static ConvexHull<TVertex, DefaultConvexFace<TVertex>> Create<TVertex>(IList<TVertex> data, double planeDistanceTolerance)
            where TVertex : IVertex
        {
            return Create<TVertex, DefaultConvexFace<TVertex>>(data, planeDistanceTolerance);
        }

        /// <summary>
        /// The hull in the dimension of the vertices' Position. A point within the tolerance of the hull's
        /// surface is not a corner. Throws for fewer than d + 1 affinely independent points.
        /// </summary>
        public static ConvexHull<TVertex, TFace> Create<TVertex, TFace>(IList<TVertex> data, double planeDistanceTolerance)
            where TVertex : IVertex where TFace : ConvexFace<TVertex, TFace>, new()
        {
            if (data == null || data.Count == 0) throw new ArgumentException("No vertices to build a hull of.");
            var faces = new QuickHull(data.Select(v => v.Position).ToArray(), planeDistanceTolerance).Faces;
            var made = faces.ToDictionary(f => f, f => new TFace { Vertices = f.V.Select(i => data[i]).ToArray(), Normal = f.N });
            foreach (var f in faces) made[f].Adjacency = f.Adj.Select(a => made[a]).ToArray();
            var corners = new SortedSet<int>(faces.SelectMany(f => f.V));
            return new ConvexHull<TVertex, TFace> { Points = corners.Select(i => data[i]).ToList(), Faces = made.Values.ToList() };
        }
    }

    /// <summary>Quickhull: grows a simplex by the furthest outside point of a face until no point lies outside.</summary>
    class QuickHull
    {
        internal class Face
        {
            public int[] V;
            public double[] N;
            public double Offset;
            public Face[] Adj;
            public List<int> Outside = new List<int>();
            public bool Dead;
        }

        readonly double[][] p;
        readonly int d;
        readonly double tol;
        public readonly List<Face> Faces = new List<Face>();

        public QuickHull(double[][] points, double tolerance)
        {
            p = points;
            d = points[0].Length;
            tol = tolerance;
            var simplex = InitialSimplex();
            var interior = new double[d];
            foreach (int i in simplex) for (int k = 0; k < d; k++) interior[k] += p[i][k] / simplex.Count;

            var all = new List<Face>();
            for (int omit = 0; omit <= d; omit++)
            {
                var f = MakeFace(simplex.Where((v, k) => k != omit).ToArray());
                if (Distance(f, interior) > 0) { var t = f.V[0]; f.V[0] = f.V[1]; f.V[1] = t; f = MakeFace(f.V); }
                all.Add(f);
            }
            // the face across vertex s of one face is the face that omits s
            foreach (var f in all) f.Adj = f.V.Select(s => all[simplex.IndexOf(s)]).ToArray();
            Assign(Enumerable.Range(0, p.Length).Except(simplex), all);
            Faces.AddRange(all);

            for (int k = 0; k < Faces.Count; k++)
                if (!Faces[k].Dead && Faces[k].Outside.Count > 0) AddPoint(Faces[k]);
            Faces.RemoveAll(f => f.Dead);
        }

        /// <summary>d + 1 points, each as far as can be from the flat of those before it.</summary>
        List<int> InitialSimplex()
        {
            var chosen = new List<int> { Enumerable.Range(0, p.Length).OrderBy(i => p[i][0]).First() };
            var basis = new List<double[]>();
            while (chosen.Count <= d)
            {
                int best = -1; double bestDistance = tol; double[] bestResidual = null;
                for (int i = 0; i < p.Length; i++)
                {
                    var r = p[i].Select((x, k) => x - p[chosen[0]][k]).ToArray();
                    foreach (var b in basis) { double dot = Dot(r, b); for (int k = 0; k < d; k++) r[k] -= dot * b[k]; }
                    double length = Math.Sqrt(Dot(r, r));
                    if (length > bestDistance) { best = i; bestDistance = length; bestResidual = r; }
                }
                if (best < 0) throw new ArgumentException("The points span fewer than " + d + " dimensions: no hull.");
                chosen.Add(best);
                basis.Add(bestResidual.Select(x => x / bestDistance).ToArray());
            }
            return chosen;
        }

        /// <summary>Adds the furthest point outside the face; every face it sees (or lies in) gives way to a cone from it.</summary>
        void AddPoint(Face start)
        {
            int apex = start.Outside.OrderByDescending(i => Distance(start, p[i])).First();
            var visible = new List<Face> { start };
            start.Dead = true;
            for (int k = 0; k < visible.Count; k++)
                foreach (var n in visible[k].Adj)
                    if (!n.Dead && Distance(n, p[apex]) > -tol) { n.Dead = true; visible.Add(n); }

            var cone = new List<Face>();
            var ridges = new Dictionary<string, Tuple<Face, int>>();
            foreach (var f in visible)
            {
                for (int i = 0; i < d; i++)
                {
                    var horizon = f.Adj[i];
                    if (horizon.Dead) continue;
                    // putting the apex in the slot of the vertex it replaces keeps the winding outward
                    var verts = (int[])f.V.Clone();
                    verts[i] = apex;
                    var face = MakeFace(verts);
                    face.Adj = new Face[d];
                    face.Adj[i] = horizon;
                    horizon.Adj[Array.IndexOf(horizon.Adj, f)] = face;
                    for (int j = 0; j < d; j++)
                    {
                        if (j == i) continue;
                        var key = string.Join(",", verts.Where((v, k) => k != j).OrderBy(v => v));
                        Tuple<Face, int> other;
                        if (ridges.TryGetValue(key, out other)) { face.Adj[j] = other.Item1; other.Item1.Adj[other.Item2] = face; }
                        else ridges[key] = Tuple.Create(face, j);
                    }
                    cone.Add(face);
                }
            }
            Assign(visible.SelectMany(f => f.Outside).Where(i => i != apex), cone);
            Faces.AddRange(cone);
        }

        void Assign(IEnumerable<int> points, List<Face> faces)
        {
            foreach (int i in points)
            {
                var f = faces.FirstOrDefault(x => Distance(x, p[i]) > tol);
                if (f != null) f.Outside.Add(i);
            }
        }

        /// <summary>The normal from the vertices' order (the generalised cross product of the edges from the first vertex).</summary>
        Face MakeFace(int[] verts)
        {
            var edges = verts.Skip(1).Select(v => p[v].Select((x, k) => x - p[verts[0]][k]).ToArray()).ToArray();
            var n = new double[d];
            for (int k = 0; k < d; k++)
                n[k] = (k % 2 == 0 ? 1 : -1) * Determinant(edges.Select(e => e.Where((x, c) => c != k).ToArray()).ToArray());
            double length = Math.Sqrt(Dot(n, n));
            for (int k = 0; k < d; k++) n[k] /= length;
            return new Face { V = verts, N = n, Offset = -Dot(n, p[verts[0]]) };
        }

        static double Determinant(double[][] m)
        {
            if (m.Length == 0) return 1;
            double sum = 0;
            for (int c = 0; c < m.Length; c++)
            {
                var minor = m.Skip(1).Select(r => r.Where((x, k) => k != c).ToArray()).ToArray();
                sum += (c % 2 == 0 ? 1 : -1) * m[0][c] * Determinant(minor);
            }
            return sum;
        }

        static double Distance(Face f, double[] x) { return Dot(f.N, x) + f.Offset; }
        static double Dot(double[] a, double[] b) { double s = 0; for (int k = 0; k < a.Length; k++) s += a[k] * b[k]; return s; }
    }
}
