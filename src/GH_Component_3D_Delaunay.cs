/*
 * Computes the 3D Delaunay tetrahedralisation of a point list and outputs its unique edges as
 * lines plus an integer connectivity tree. Inputs with nulls removed and fewer than 5 points are
 * rejected, and so are flat clouds, using the same bounding-box and fitted-plane test as the hull
 * component. Each vertex carries its input index, so both outputs refer back to positions in the
 * cleaned point list. The CellAdjacency results are copied into parallel key and value lists that
 * drive both outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using MIConvexHull;

namespace MeshEdit
{
    public class GH_Component_3D_Delaunay : GH_Component
  {
    public GH_Component_3D_Delaunay(): base("3D Delaunay", "Del3D", "Computes the 3D delaunay of a pointcloud based based on MIConvexHull by Alex Mertens, Jo Hollis", "Mesh", "Triangulation") { }
    protected override void RegisterInputParams(GH_InputParamManager pManager) { pManager.AddPointParameter("Points", "P", "Points for 3D delaunay", GH_ParamAccess.list); pManager.HideParameter(0); }
    /// <summary>
    /// Connectivity is a tree with one branch per key of the index-neighbour result.
    /// </summary>
    protected override void RegisterOutputParams(GH_OutputParamManager pManager) { pManager.AddLineParameter("Topological Edges", "E", "Topological Edges", GH_ParamAccess.list); pManager.AddIntegerParameter("Connectivity", "C", "Topological Connectivity Diagram", GH_ParamAccess.tree); }
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      List<Point3d> pts = new List<Point3d>();
      if (!DA.GetDataList(0, pts)) return;
      if (DA.Util_CountNullRefs(pts) > 0) pts = DA.Util_RemoveNullRefs(pts);

      // Check for valid input
      if (pts.Count < 5)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Insufficient points for delaunay triangulation. You need at least 5."); return;
      }

      BoundingBox box = new BoundingBox(pts);
      if (box.IsDegenerate(0) != 1) // Denegerate when points are on a plane
      {
        Plane plane = new Plane(pts[0], pts[pts.Count / 2], pts[pts.Count - 1]);
        Box b = new Box(plane, pts);
        if (b.Z.Length < 0.0000001) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Point cloud is flat in one of the Dimensions, no solution possible"); return; }
      }
      else { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Point cloud is flat in one of the Dimensions, no solution possible"); return; }


      MVertex[] vertices = new MVertex[pts.Count];
      // Index = i lets outputs refer back to positions in pts after null removal rather than to
      // hull order.
      for (int i = 0; i < pts.Count; i++) { vertices[i] = new MVertex(pts[i].X, pts[i].Y, pts[i].Z) { Index = i }; }
      var ch = DelaunayTriangulation<MVertex, MTetrahedron>.Create(vertices);

      List<int[]> faceconvexlist = new List<int[]>();
      List<int> indexconvexlist = new List<int>();
      List<MVertex[]> vertexconvexlist = new List<MVertex[]>();
      List<MVertex> pointsconvexlist = new List<MVertex>();

      var conn = CellAdjacency.Instance.IndexNeighbors(ch);
      var verts = CellAdjacency.Instance.VertexNeighbors(ch);

      // Keys and values are copied separately, and index i of each list is paired; this depends on
      // Keys and Values enumerating in the same order.
      faceconvexlist.AddRange(conn.Values);
      indexconvexlist.AddRange(conn.Keys);

      vertexconvexlist.AddRange(verts.Values);
      pointsconvexlist.AddRange(verts.Keys);

      GH_Structure<GH_Integer> ghstructureint = new GH_Structure<GH_Integer>();
      GH_Path path = DA.ParameterTargetPath(1);
      for (int i=0; i<indexconvexlist.Count(); i++)
      {
          // Each branch path is the output's target path with the key appended, e.g. target {0}
          // and key 7 give branch {0;7}, which holds that key's neighbour integers.
          GH_Path newpath = path.AppendElement(indexconvexlist[i]);
          ghstructureint.EnsurePath(newpath);
          ghstructureint.AppendRange(faceconvexlist[i].Select(x => new GH_Integer(x)),newpath);
      }

      List<Line> result = new List<Line>();
      List<int> addedpts = new List<int>();

      for (int i = 0; i < pointsconvexlist.Count(); i++)
      {
        List<Point3d> sidepts = new List<Point3d>(vertexconvexlist[i].Select(x => x.ToPoint3d()));
        List<int> sideptindices = new List<int>(vertexconvexlist[i].Select(x => x.Index));
        addedpts.Add(pointsconvexlist[i].Index);
        for (int j = 0; j < vertexconvexlist[i].Length; j++)
        {
          if (!addedpts.Contains(sideptindices[j])) { result.Add(new Line(pointsconvexlist[i].ToPoint3d(), sidepts[j])); }
        }
      }
      DA.SetDataList(0, result);
      DA.SetDataTree(1, ghstructureint);
    }
    public override GH_Exposure Exposure
    {
      get { return GH_Exposure.quinary; }
    }
    public override Guid ComponentGuid
    {
      get { return new Guid("84D708EB-A8DC-4AFD-94EB-BA953FDDFD19"); }
    }
    protected override Bitmap Icon
    {
      get { return Properties.Resources.nq; }
    }
  }
}
