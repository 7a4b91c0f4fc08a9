// Stand-in for RhinoCommon, the CAD program's API (no registry serves it): point lists, polylines and planar
// Breps, with only the members the plug-in uses, computed for real.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Collections
{
    public class Point3dList : List<Point3d>
    {
        public Point3dList() { }
        public Point3dList(IEnumerable<Point3d> points) : base(points) { }
        public BoundingBox BoundingBox { get { return new BoundingBox(this); } }
    }
}

namespace Rhino.Geometry
{
    public class Polyline : Rhino.Collections.Point3dList
    {
        public Polyline() { }
        public Polyline(IEnumerable<Point3d> points) : base(points) { }

        /// <summary>At least 4 points and the first equals the last.</summary>
        public bool IsClosed { get { return Count >= 4 && First == Last; } }
        public Point3d First { get { return this[0]; } }
        public Point3d Last { get { return this[Count - 1]; } }

        /// <summary>The average of the points, the closing point not counted twice.</summary>
        public Point3d CenterPoint()
        {
            int n = IsClosed ? Count - 1 : Count;
            var sum = Point3d.Origin;
            for (int i = 0; i < n; i++) sum = sum + this[i];
            return sum / n;
        }

    }

    public class PolylineCurve : IDisposable
    {
        readonly Point3d[] points;
        public PolylineCurve(IEnumerable<Point3d> polyline) { points = polyline.ToArray(); }
        public int PointCount { get { return points.Length; } }
        public Point3d Point(int index) { return points[index]; }
        public void Dispose() { }
    }

    /// <summary>A set of planar faces, each a closed polyline.</summary>
    public class Brep : IDisposable
    {
        public List<Polyline> Faces { get; } = new List<Polyline>();
        double joinTolerance;

        /// <summary>One face for a closed curve whose points lie in one plane within the document tolerance; null otherwise.</summary>
        public static Brep[] CreatePlanarBreps(PolylineCurve curve)
        {
            var loop = new Polyline(Enumerable.Range(0, curve.PointCount).Select(curve.Point));
            if (!loop.IsClosed) return null;
            double tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            var plane = Plane.Unset;
            for (int i = 2; i < loop.Count - 1 && !plane.IsValid; i++) plane = new Plane(loop[0], loop[1], loop[i]);
            if (!plane.IsValid || loop.Any(p => Math.Abs(plane.DistanceTo(p)) > tolerance)) return null;
            var brep = new Brep();
            brep.Faces.Add(loop);
            return new[] { brep };
        }

        /// <summary>Breps that share an edge within the tolerance become one.</summary>
        public static Brep[] JoinBreps(IEnumerable<Brep> breps, double tolerance)
        {
            var groups = breps.Select(b => new List<Polyline>(b.Faces)).ToList();
            for (int i = 0; i < groups.Count; i++)
            {
                for (int j = i + 1; j < groups.Count; j++)
                {
                    if (!groups[i].Any(f => groups[j].Any(g => SharedEdges(f, g, tolerance) > 0))) continue;
                    groups[i].AddRange(groups[j]);
                    groups.RemoveAt(j);
                    j = i;
                }
            }
            return groups.Select(g => { var b = new Brep { joinTolerance = tolerance }; b.Faces.AddRange(g); return b; }).ToArray();
        }

        /// <summary>Closed when every edge of every face is shared with another face.</summary>
        public bool IsSolid
        {
            get
            {
                return Faces.All(f => Enumerable.Range(0, f.Count - 1).All(k =>
                    Faces.Any(g => g != f && SharedEdges(new Polyline(new[] { f[k], f[k + 1] }), g, joinTolerance) > 0)));
            }
        }

        static int SharedEdges(Polyline a, Polyline b, double tolerance)
        {
            int shared = 0;
            for (int i = 0; i + 1 < a.Count; i++)
                for (int j = 0; j + 1 < b.Count; j++)
                    if ((a[i].DistanceTo(b[j]) <= tolerance && a[i + 1].DistanceTo(b[j + 1]) <= tolerance) ||
                        (a[i].DistanceTo(b[j + 1]) <= tolerance && a[i + 1].DistanceTo(b[j]) <= tolerance)) shared++;
            return shared;
        }

        public void Dispose() { }
    }
}
