// Stand-in for RhinoCommon, the CAD program's API (no registry serves it): points, vectors, intervals,
// lines, planes and boxes, with only the members the plug-in and the Grasshopper stand-in use, computed for real.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino
{
    public static class RhinoMath
    {
        public static double ToRadians(double degrees) { return degrees * Math.PI / 180.0; }
    }

    /// <summary>The open document: only its absolute tolerance, at the host's default.</summary>
    public class RhinoDoc
    {
        /// <summary>
        /// ActiveDoc here is one fixed document that is never null, and its tolerance starts at
        /// 0.001 and can be set. In Rhino it is the document currently open, and it can be null.
        /// </summary>
        public static RhinoDoc ActiveDoc { get; } = new RhinoDoc();
        public double ModelAbsoluteTolerance { get; set; } = 0.001;
    }
}

namespace Rhino.Geometry
{
    public struct Point3d : IEquatable<Point3d>
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public static Point3d Origin { get { return new Point3d(0, 0, 0); } }

        public double DistanceTo(Point3d other) { return (this - other).Length; }

        public static Point3d operator +(Point3d a, Point3d b) { return new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Point3d operator +(Point3d a, Vector3d b) { return new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3d operator -(Point3d a, Point3d b) { return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Point3d operator *(double t, Point3d a) { return new Point3d(t * a.X, t * a.Y, t * a.Z); }
        public static Point3d operator /(Point3d a, double t) { return new Point3d(a.X / t, a.Y / t, a.Z / t); }
        public static bool operator ==(Point3d a, Point3d b) { return a.Equals(b); }
        public static bool operator !=(Point3d a, Point3d b) { return !a.Equals(b); }
        public static explicit operator Vector3d(Point3d p) { return new Vector3d(p.X, p.Y, p.Z); }
        public static explicit operator Point3d(Vector3d v) { return new Point3d(v.X, v.Y, v.Z); }
        public static implicit operator Point3d(Point3f p) { return new Point3d(p.X, p.Y, p.Z); }

        public bool Equals(Point3d other) { return X == other.X && Y == other.Y && Z == other.Z; }
        public override bool Equals(object obj) { return obj is Point3d && Equals((Point3d)obj); }
        public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919); }
        public override string ToString() { return string.Format("{0},{1},{2}", X, Y, Z); }
    }

    public struct Point3f
    {
        public Point3f(float x, float y, float z) { X = x; Y = y; Z = z; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }
        public override string ToString() { return string.Format("{0},{1},{2}", X, Y, Z); }
    }

    public struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public override string ToString() { return string.Format("{0},{1}", X, Y); }
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double Length { get { return Math.Sqrt(X * X + Y * Y + Z * Z); } }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        /// <summary>The dot product.</summary>
        public static double Multiply(Vector3d a, Vector3d b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
        public static Vector3d operator *(double t, Vector3d v) { return new Vector3d(t * v.X, t * v.Y, t * v.Z); }

        /// <summary>1 when parallel within the angle, -1 when anti-parallel, 0 otherwise or for a zero vector.</summary>
        public int IsParallelTo(Vector3d other, double angleTolerance)
        {
            double lengths = Length * other.Length;
            if (lengths == 0) return 0;
            double cos = Multiply(this, other) / lengths;
            if (cos >= Math.Cos(angleTolerance)) return 1;
            if (cos <= -Math.Cos(angleTolerance)) return -1;
            return 0;
        }

        internal Vector3d Unit() { double l = Length; return l == 0 ? this : (1 / l) * this; }
    }

    public struct Interval
    {
        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }
        public double T0 { get; set; }
        public double T1 { get; set; }
        /// <summary>
        /// Any index other than 0 gives T1 here, whereas RhinoCommon's indexer throws for an index
        /// that is neither 0 nor 1.
        /// </summary>
        public double this[int index] { get { return index == 0 ? T0 : T1; } }
        public double Length { get { return T1 - T0; } }
    }

    public struct Line
    {
        public Line(Point3d from, Point3d to) { From = from; To = to; }
        public Point3d From { get; set; }
        public Point3d To { get; set; }
        public Vector3d Direction { get { return To - From; } }
        public override string ToString() { return From + " -> " + To; }
    }

    public struct Plane
    {
        public Plane(Point3d origin, Vector3d normal) : this()
        {
            Origin = origin;
            ZAxis = normal.Unit();
            // any X axis at right angles to the normal
            var helper = Math.Abs(ZAxis.Y) < 0.9 ? new Vector3d(0, 1, 0) : new Vector3d(1, 0, 0);
            XAxis = Vector3d.CrossProduct(helper, ZAxis).Unit();
            YAxis = Vector3d.CrossProduct(ZAxis, XAxis);
        }

        /// <summary>X axis towards xPoint; the normal by the right hand from xPoint to yPoint. Invalid when collinear.</summary>
        public Plane(Point3d origin, Point3d xPoint, Point3d yPoint) : this()
        {
            Origin = origin;
            XAxis = (xPoint - origin).Unit();
            ZAxis = Vector3d.CrossProduct(xPoint - origin, yPoint - origin).Unit();
            YAxis = Vector3d.CrossProduct(ZAxis, XAxis);
        }

        public static Plane Unset
        {
            // The unset plane here has a NaN origin and zero axes, which IsValid rejects.
            // RhinoCommon marks its unset plane with RhinoMath.UnsetValue instead of NaN.
            get { var u = new Point3d(double.NaN, double.NaN, double.NaN); return new Plane { Origin = u }; }
        }

        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d ZAxis { get; set; }
        /// <summary>
        /// The test here covers only a unit-length normal and an origin that is not NaN. The X and
        /// Y axes are not checked, unlike RhinoCommon, whose check also covers the rest of the
        /// frame.
        /// </summary>
        public bool IsValid { get { return Math.Abs(ZAxis.Length - 1) < 1e-9 && !double.IsNaN(Origin.X); } }

        /// <summary>Signed distance, positive on the side the normal points to.</summary>
        public double DistanceTo(Point3d p) { return Vector3d.Multiply(p - Origin, ZAxis); }
        public Point3d ClosestPoint(Point3d p) { return p + (-DistanceTo(p)) * ZAxis; }

        internal Point3d PointAt(double x, double y, double z) { return Origin + x * XAxis + y * YAxis + z * ZAxis; }
    }

    public struct BoundingBox
    {
        public BoundingBox(IEnumerable<Point3d> points) : this()
        {
            var list = points.ToList();
            IsValid = list.Count > 0;
            if (!IsValid) return;
            Min = new Point3d(list.Min(p => p.X), list.Min(p => p.Y), list.Min(p => p.Z));
            Max = new Point3d(list.Max(p => p.X), list.Max(p => p.Y), list.Max(p => p.Z));
        }

        public Point3d Min { get; private set; }
        public Point3d Max { get; private set; }
        public bool IsValid { get; private set; }

        /// <summary>The number of axes whose extent is within the tolerance (0 to 3); 4 when the box is invalid.</summary>
        public int IsDegenerate(double tolerance)
        {
            if (!IsValid) return 4;
            var d = Max - Min;
            return new[] { d.X, d.Y, d.Z }.Count(e => e <= tolerance);
        }
    }

    public struct Box
    {
        public Box(BoundingBox box) : this()
        {
            Plane = new Plane(Point3d.Origin, new Vector3d(0, 0, 1));
            X = new Interval(box.Min.X, box.Max.X);
            Y = new Interval(box.Min.Y, box.Max.Y);
            Z = new Interval(box.Min.Z, box.Max.Z);
        }

        /// <summary>The intervals that the points span in the plane's frame.</summary>
        public Box(Plane plane, IEnumerable<Point3d> points) : this()
        {
            Plane = plane;
            var local = points.Select(p => p - plane.Origin).ToList();
            Func<Vector3d, Interval> span = axis =>
                new Interval(local.Min(v => Vector3d.Multiply(v, axis)), local.Max(v => Vector3d.Multiply(v, axis)));
            X = span(plane.XAxis);
            Y = span(plane.YAxis);
            Z = span(plane.ZAxis);
        }

        public Plane Plane { get; set; }
        public Interval X { get; set; }
        public Interval Y { get; set; }
        public Interval Z { get; set; }
        public double Volume { get { return Math.Abs(X.Length * Y.Length * Z.Length); } }

        public void Inflate(double x, double y, double z)
        {
            X = new Interval(X.T0 - x, X.T1 + x);
            Y = new Interval(Y.T0 - y, Y.T1 + y);
            Z = new Interval(Z.T0 - z, Z.T1 + z);
        }

        /// <summary>[0] (x0,y0,z0), [1] (x1,y0,z0), [2] (x1,y1,z0), [3] (x0,y1,z0), [4..7] the same at z1.</summary>
        public Point3d[] GetCorners()
        {
            var corners = new Point3d[8];
            for (int k = 0; k < 8; k++)
            {
                int i = k % 4;
                corners[k] = Plane.PointAt(X[i == 1 || i == 2 ? 1 : 0], Y[i >= 2 ? 1 : 0], Z[k / 4]);
            }
            return corners;
        }

    }
}
