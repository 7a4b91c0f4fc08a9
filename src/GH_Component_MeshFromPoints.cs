/*
 * Builds a quad mesh from a flat list of points laid out row by row, with U rows of V points each.
 * SolveInstance checks the point count against U times V and adds every point as a vertex in list
 * order. It then optionally attaches colours and stitches neighbouring rows into quads.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using System.Collections.Generic;

namespace MeshEdit
{
  public class GH_Component_MeshFromPoints : GH_Component
  {
    public GH_Component_MeshFromPoints():base(
        "Mesh FromPoints",
        "FromPoints",
        "Create a mesh from a grid of points.",
        "Mesh",
        "Util"
        ) {}


    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddPointParameter("Points", "P", "Grid of points", GH_ParamAccess.list);
      pManager.AddIntegerParameter("U direction", "U", "Number of points in {u} direction", GH_ParamAccess.item);
      pManager.AddIntegerParameter("V direction", "V", "Number of points in {v} direction", GH_ParamAccess.item);
      pManager.AddColourParameter("Colour", "C", "Optional vertex colours", GH_ParamAccess.list);
      pManager[3].Optional = true;
    }


    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.AddMeshParameter("Mesh","M","The constructed mesh",GH_ParamAccess.item);
    }


    protected override void SolveInstance(IGH_DataAccess DA)
    {
      int n = 0, m = 0;
      List<Point3d> gridPoints = new List<Point3d>();
      List<GH_Colour> vertexColors = new List<GH_Colour>();
      if(!DA.GetDataList(0,gridPoints))return;
      int gridCount = gridPoints.Count;
      int count = 4;   // at least two rows(u) of two points(v) each
      if (gridCount < count)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Not enough points for a mesh from point grid.");
        return;
      }
      if(!DA.GetData(1,ref n)) return;
      if(!DA.GetData(2,ref m)) return;
      // The list must match the grid exactly. U = 1 or V = 1 passes this check but produces
      // vertices with no faces, because one of the face loops below never runs.
      int countRect = n * m;
      int countGrid = gridPoints.Count;
      if (countRect != countGrid)
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Insufficient number of points.");
        return;
      }

      DA.GetDataList(3,vertexColors);

      Mesh mesh = new Mesh();

      List<GH_Colour> colorsPerVertex = new List<GH_Colour>();
      // A colour list of a different length is repeated until it covers every point: with 6 points
      // and 4 colours the list grows to 8, and points 4 and 5 reuse colours 0 and 1. An empty list
      // adds no colours.
      if(vertexColors.Count > 0 && gridPoints.Count != vertexColors.Count)
      {
        colorsPerVertex.AddRange(vertexColors);
        while (colorsPerVertex.Count < gridPoints.Count)
        {
          colorsPerVertex.AddRange(vertexColors);
        }
      }
      else if(gridPoints.Count == vertexColors.Count)
      {
        colorsPerVertex.AddRange(vertexColors);
      }
      for (int i = 0; i < gridPoints.Count; i++)
      {
        mesh.Vertices.Add(gridPoints[i]);
        if(colorsPerVertex.Count > 0)  // if there were colours to be found and they work dimensionally   
          mesh.VertexColors.Add(colorsPerVertex[i].Value);
      }

      for(int i = 1; i < n; i++)
      {
        for (int j = 1; j < m; j++)
        {
          // A vertex index is row * V + column. For U = 2 and V = 3 the two quads are (0, 3, 4, 1)
          // and (1, 4, 5, 2), stepping into the next row and back.
          mesh.Faces.AddFace(j-1+(i-1)*m, j-1+i*m, j-1+i*m+1, j-1+(i-1)*m+1);
        }
      }

      DA.SetData(0,mesh);

    }


    public override GH_Exposure Exposure
    { get { return GH_Exposure.primary; }}

    public override Guid ComponentGuid
    { get { return new Guid("5ef8ffe8-789a-45cf-8232-46be0fc552a6"); }}
    protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.oa; }}

  }
}
