/*
 * Builds a closed convex hull mesh from a list of points as a Grasshopper component. Null entries
 * are dropped, then clouds with fewer than 4 points or no thickness are rejected with a message
 * before MIConvexHull runs. The hull's vertices and triangular faces are copied into either a
 * Rhino Mesh or a PlanktonMesh. The choice is a stored "PlanktonMesh" value: the context menu
 * flips it, and ValuesChanged shows it in the component message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using MIConvexHull;
using Plankton;

namespace MeshEdit
{
  public class GH_Component_3D_ConvexHull: GH_Component
  {
    public GH_Component_3D_ConvexHull(): base("3D ConvexHull", "ConvexHull", "Computes the Convex Hull surface based on MIConvexHull by Alex Mertens, Jo Hollis", "Mesh", "Triangulation") { ValuesChanged(); }
    /// <summary>
    /// The menu item's check mark is read from the stored flag on every menu build, so it always
    /// matches the current output type.
    /// </summary>
    protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu) { ToolStripMenuItem item = Menu_AppendItem(menu, "PlanktonMesh", new EventHandler(Menu_PlanktonMesh_Clicked), true, GetValue("PlanktonMesh", false)); item.ToolTipText = "When checked, output is a type PlanktonMesh";}
    private void Menu_PlanktonMesh_Clicked(Object sender, EventArgs e)
    {
      bool val = GetValue("PlanktonMesh", false);
      // The undo record is taken before the flag flips, so undo restores the mode being left; its
      // label names that mode.
      if (val) RecordUndoEvent("PlanktonMesh"); else RecordUndoEvent("Mesh");
      SetValue("PlanktonMesh", !GetValue("PlanktonMesh", false));
      // Expiring the solution recomputes at once, so the output switches type without new input.
      ExpireSolution(true);
    }
    protected override void RegisterInputParams(GH_InputParamManager pManager) { pManager.AddPointParameter("Points", "P", "Points for 3D Convex Hull Solution", GH_ParamAccess.list); pManager.HideParameter(0); }
    /// <summary>
    /// A generic output is used because it may carry either a Mesh or a PlanktonMesh.
    /// </summary>
    protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.AddGenericParameter("ConvexHullSurface", "M", "ConvexMesh", GH_ParamAccess.item); }
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      List<Point3d> pts = new List<Point3d>();
      if (!DA.GetDataList(0, pts)) return;
      if (DA.Util_CountNullRefs(pts) > 0) pts = DA.Util_RemoveNullRefs(pts);
      Mesh convexhull = null;
      PlanktonMesh convexhull_pln = null;

      // Check for valid input
      if (pts.Count < 4)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Insufficient points for convex hull triangulation. You need at least 4."); return;
      }

      BoundingBox box = new BoundingBox(pts);
      // IsDegenerate returns how many box axes are flat; exactly one means all points share a
      // world-axis plane, e.g. every z = 0. Other counts fall through to a test against a plane
      // through the first, middle and last points: a box fitted in that plane with a Z extent
      // under 1e-7 means the cloud lies in a tilted plane.
      if (box.IsDegenerate(0) != 1) // Check if points are on a plane
      {
        Plane plane = new Plane(pts[0], pts[pts.Count / 2], pts[pts.Count - 1]);
        Box b = new Box(plane, pts);
        if (b.Z.Length < 0.0000001) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Point cloud is flat in one of the Dimensions, no solution possible"); return; }
      }
      else { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Point cloud is flat in one of the Dimensions, no solution possible"); return; }
   

      // Construct convex hull
      MVertex[] pts3d_hull = new MVertex[pts.Count];
      for (int i = 0; i < pts.Count; i++)
      {
        pts3d_hull[i] = new MVertex(pts[i].X, pts[i].Y, pts[i].Z);
      }
      // The 1e-10 tolerance is passed to MIConvexHull's hull construction; convexresult.Points
      // holds only the vertices that lie on the hull.
      ConvexHull<MVertex, MFace> convexresult = ConvexHull.Create<MVertex, MFace>(pts3d_hull, 1.0E-10);
      List<MVertex> ptsconvexhull = convexresult.Points.ToList();
      List<MFace> faces = convexresult.Faces.ToList();

      if (!GetValue("PlanktonMesh", false))
      {
        convexhull = new Mesh();

        // Convert ConvexHull 3dPoints to Mesh
        convexhull.Vertices.AddVertices(ptsconvexhull.Select(x => x.ToPoint3f()));
        // Faces refer to vertex objects, so IndexOf maps each one to its position in
        // ptsconvexhull, which is also its mesh vertex index because vertices were added in that
        // order. Each face takes three vertices, and each IndexOf is a linear search.
        foreach (MFace f in faces) { convexhull.Faces.AddFace(ptsconvexhull.IndexOf(f.Vertices[0]), ptsconvexhull.IndexOf(f.Vertices[1]), ptsconvexhull.IndexOf(f.Vertices[2])); }
        DA.SetData(0, convexhull);
      }
      else
      {
        convexhull_pln = new PlanktonMesh();

        // Convert ConvexHull 3dPoints to Plankton PlanktonMesh
        foreach (MVertex n in ptsconvexhull) { var p = n.ToPoint3f(); convexhull_pln.Vertices.Add(p.X, p.Y, p.Z); }
        // Same index mapping as the Mesh branch, passing the three indices of each face as one
        // sequence.
        foreach (MFace f in faces) { convexhull_pln.Faces.AddFace(Enumerable.Range(0, 3).Select(i => ptsconvexhull.IndexOf(f.Vertices[i]))); }
        DA.SetData(0, convexhull_pln);
      }
    }
    public override GH_Exposure Exposure
    {
      get { return GH_Exposure.quinary; }
    }
    public override Guid ComponentGuid
    {
      get { return new Guid("EEF023A5-5AAC-40B5-AD18-4D550B40A8E2"); }
    }
    protected override Bitmap Icon
    {
      get { return Properties.Resources.nr; }
    }
    protected override void ValuesChanged()
    {
      bool val = GetValue("PlanktonMesh", false);
      // An empty message leaves the label blank for the default Mesh output.
      if (val) Message = "PlanktonMesh"; else Message = "";
    }
  }
}
