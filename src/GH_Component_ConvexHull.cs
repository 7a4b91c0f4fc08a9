/*
 * Returns the convex hull points of a point list, in 2D on the XY plane or in 3D, along with their
 * indices in the input list after nulls are removed. A stored "3D" flag picks the mode; the
 * context menu toggles it, and ValuesChanged shows it as the component message. In 3D mode a cloud
 * with no thickness turns the stored flag off and falls through to 2D, so the component stays in
 * 2D afterwards. The 2D path handles points on one line itself. Otherwise it orders hull vertices
 * by walking MIConvexHull's edge adjacency, while the 3D path returns the hull's vertex set as
 * given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using MIConvexHull;

namespace MeshEdit
{
    public class GH_Component_ConvexHull : GH_Component
    {
        public GH_Component_ConvexHull(): base("Convex Hull Points", "HullPt", "Computes the Convex Hull points for 2D or 3D  based on MIConvexHull by Alex Mertens, Jo Hollis", "Mesh", "Triangulation"){ ValuesChanged();}
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            ToolStripMenuItem item = Menu_AppendItem(menu, "3D Convex Hull", new EventHandler(Menu_3D_Clicked), true, GetValue("3D", false));
            item.ToolTipText = "When checked, the 3dimensional Convex Hull will be calculated";
        }
        private void Menu_3D_Clicked(Object sender, EventArgs e)
        {
            bool val = GetValue("3D", false);
            if (val)
            RecordUndoEvent("3D");
            else
            RecordUndoEvent("2D");
            SetValue("3D", !GetValue("3D", false));
            // Recomputing at once makes the new mode take effect without new input.
            ExpireSolution(true);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "P", "Points for 2D/3D Convex Hull Solution", GH_ParamAccess.list);
            pManager.HideParameter(0);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("ConvexHull", "P", "Points of the Convex Hull in 2D or 3D", GH_ParamAccess.list);
            pManager.AddIntegerParameter("Indices", "ID", "Indices of the Points on the Convex Hull", GH_ParamAccess.list);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Read before the flatness test, which may lower it to 2D for this solve and in the
            // stored setting.
            bool threedee = GetValue("3D", false);
            List<Point3d> pts = new List<Point3d>();
            List<int> result = new List<int>();
            if (!DA.GetDataList(0, pts)) return;
            if (DA.Util_CountNullRefs(pts) > 0) pts = DA.Util_RemoveNullRefs(pts);
            if (threedee)
            {
                BoundingBox box = new BoundingBox(pts);
                if (box.IsDegenerate(0) != 1) // Denegerate when points are on a plane
                {
                    // The plane runs through the first, middle and last points; e.g. with 3 points
                    // these are pts[0], pts[1], pts[2], the fitted box has zero thickness, and a
                    // 3D request drops to 2D.
                    Plane plane = new Plane(pts[0], pts[pts.Count / 2], pts[pts.Count - 1]);
                    Box b = new Box(plane, pts);
                    // SetValue persists the downgrade, so the menu and message show 2D until the
                    // user checks 3D again.
                    if (b.Z.Length < 0.0000001) { SetValue("3D", false); threedee = false; AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Point cloud is flat in one of the Dimensions, Solution set to 2D"); }
                }
                else { SetValue("3D", false); threedee = false; AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Point cloud is flat in one of the Dimensions, Solution set to 2D"); }
            }
            if (!threedee)
            {
                // Check for valid input
                if (pts.Count<3)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Insufficient points for triangulation. You need at least 3.");
                    return;
                }
                List<Point2d> ptsresult = new List<Point2d>();
                List<MVertex> ptsconvexhull = new List<MVertex>();
                MVertex[] pts2d_hull = new MVertex[pts.Count];
                for (int i=0; i<pts.Count; i++)
                {
                    // Only X and Y are used, so the 2D hull is the hull of the points projected
                    // onto the XY plane; Index = i keeps the link to the input position.
                    pts2d_hull[i] = new MVertex(pts[i].X, pts[i].Y) { Index = i };
                }
                // Points on one line (such as a flat cloud in a vertical plane, seen from above) have
                // no hull polygon: their hull is the segment between the two end points. The point
                // furthest from any point is one end, and the point furthest from that end the other.
                Func<MVertex, MVertex, double> distance = (a, b) => Math.Sqrt(Math.Pow(a.Position[0] - b.Position[0], 2) + Math.Pow(a.Position[1] - b.Position[1], 2));
                // Ordering by distance and taking Last gives the point farthest from
                // pts2d_hull[0].
                MVertex first = pts2d_hull.OrderBy(x => distance(pts2d_hull[0], x)).Last();
                MVertex last = pts2d_hull.OrderBy(x => distance(first, x)).Last();
                double dx = last.Position[0] - first.Position[0], dy = last.Position[1] - first.Position[1];
                // The cross product equals |d| times a point's perpendicular distance from the
                // first-last line, so the test accepts points within 1e-10 of that line. E.g.
                // first (0,0), last (4,0), point (2,1e-12): 4·1e-12 ≤ 4e-10, so the point counts
                // as collinear. If all points coincide, both sides are 0 and the test passes.
                if (pts2d_hull.All(x => Math.Abs(dx * (x.Position[1] - first.Position[1]) - dy * (x.Position[0] - first.Position[0])) <= 1.0E-10 * distance(first, last)))
                {
                    // Distinct collapses the pair when first and last are the same point, giving a
                    // single output point.
                    List<MVertex> ends = new[] { first, last }.Distinct().ToList();
                    DA.SetDataList(0, ends.Select(x => x.ToPoint2d()));
                    DA.SetDataList(1, ends.Select(x => x.Index));
                    return;
                }

                IEnumerable<DefaultConvexFace<MVertex>> convexfaces = ConvexHull.Create(pts2d_hull, 1.0E-10).Faces;
                DefaultConvexFace<MVertex> firstface = convexfaces.ElementAt(0);
                ptsconvexhull.Add(firstface.Vertices[0]);
                // In 2D each hull face is an edge. Following Adjacency[0] from face to face until
                // the walk returns to the start takes one vertex per edge, so each hull vertex is
                // listed once.
                for (DefaultConvexFace<MVertex> face = firstface.Adjacency[0]; face != firstface; face = face.Adjacency[0])
                {
                    ptsconvexhull.Add(face.Vertices[0]);
                }
                ptsresult.AddRange(ptsconvexhull.Select(x => x.ToPoint2d()));
                result.AddRange(ptsconvexhull.Select(x => x.Index));

                DA.SetDataList(0, ptsresult);
            }
            else
            {
                // Check for valid input
                if (pts.Count<4)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Insufficient points for triangulation. You need at least 4.");
                    // In this case the index output still receives an empty list, while the point
                    // output is left unset.
                    DA.SetDataList(1, result);
                    return;
                }
                List<Point3d> ptsresult = new List<Point3d>();
                MVertex[] pts3d_hull = new MVertex[pts.Count];
                for (int i = 0; i < pts.Count; i++)
                {
                    pts3d_hull[i] = new MVertex(pts[i].X, pts[i].Y, pts[i].Z) { Index = i };
                }

                ConvexHull<MVertex, MFace> convexresult = ConvexHull.Create<MVertex, MFace>(pts3d_hull, 1.0E-10);
                // Points holds the hull vertices as MIConvexHull returns them, without any
                // ordering applied here.
                List<MVertex> ptsconvexhull = convexresult.Points.ToList();
                ptsresult.AddRange(ptsconvexhull.Select(x => x.ToPoint3d()));
                result.AddRange(ptsconvexhull.Select(x => x.Index));

                DA.SetDataList(0, ptsresult);
            }
            // Both branches reach this line, so the indices output always matches the points
            // output in length and order.
            DA.SetDataList(1, result);
        }
        protected override void ValuesChanged()
        {
              bool val = GetValue("3D", false);
              if (val) Message = "3D"; else Message = "2D";
        } 
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.quinary; }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("D2FD39E7-A0E5-43E7-80A5-0A49210B24E7"); }
        }
        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources.ns; }
        }
    }
}
