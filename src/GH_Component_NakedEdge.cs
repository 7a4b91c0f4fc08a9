/*
 * Lists the open boundary edges of a mesh as pairs of vertex indices, alongside the full vertex
 * list those indices refer to. SolveInstance first marks which vertices lie on a naked edge. It
 * then walks each face's edges in winding order and keeps only edges whose two ends are both
 * marked. These edges are paired off so that an edge shared by two faces cancels out, and the
 * remaining edges go to outputs A and B, index by index.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Collections.Generic;

namespace MeshEdit
{
  public class GH_Component_NakedEdge : GH_Component
  {
    public GH_Component_NakedEdge():base(
        "Mesh NakedEdge"
        ,"NakedEdge"
        ,"Find naked edges"
        ,"Mesh"
        ,"Analysis"
        ) {}


    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddMeshParameter("Mesh","M","The open mesh",GH_ParamAccess.item);
      pManager.HideParameter(0);
    }


    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.AddPointParameter("V","V","mesh Vertices",GH_ParamAccess.list);
      pManager.AddIntegerParameter("A","A","Index of Start-Vertex for each open Edge",GH_ParamAccess.list);
      pManager.AddIntegerParameter("B","B","Index of End-Vertex for each open Edge",GH_ParamAccess.list);
    }


    protected override void SolveInstance(IGH_DataAccess DA)
    {
      Mesh mesh = new Mesh();
      List<Interval> intervalList = new List<Interval>();
      if(!DA.GetData(0,ref mesh)) return;
      // Holds one flag per vertex. An edge is a candidate only when both ends are flagged, which
      // skips edges that reach into the interior. An interior edge between two boundary vertices
      // still gets through until its second face removes it.
      bool[] naked = mesh.GetNakedEdgePointStatus();
      for (int i = 0; i < mesh.Faces.Count; i++)
      {
        MeshFace meshFace = mesh.Faces.GetFace(i);
        int start;
        int end;
        // Toggle rule: the first time an edge is seen it is added, and a second sighting in either
        // direction removes it. An edge used an odd number of times remains. Interval equality
        // compares both ends, so (end,start) matches the reversed edge.
        if(naked[(start = meshFace.A)] && naked[(end = meshFace.B)])
        {
          if(intervalList.IndexOf(new Interval(end,start)) != -1)
          {
            intervalList.Remove(new Interval(end,start));
          }
          else if(intervalList.IndexOf(new Interval(start,end)) != -1)
          {
            intervalList.Remove(new Interval(start,end));
          }
          else
          {
            intervalList.Add(new Interval(start,end));
          }
        }
        if(naked[(start = meshFace.B)] && naked[(end = meshFace.C)])
        {
          if(intervalList.IndexOf(new Interval(end,start)) != -1)
          {
            intervalList.Remove(new Interval(end,start));
          }
          else if(intervalList.IndexOf(new Interval(start,end)) != -1)
          {
            intervalList.Remove(new Interval(start,end));
          }
          else
          {
            intervalList.Add(new Interval(start,end));
          }
        }
        // Quads close with C to D and D to A, triangles with C to A, so each edge is taken in the
        // face's own winding direction; A to B and B to C are handled above for both kinds.
        if(!meshFace.IsTriangle)
        {
          if(naked[(start = meshFace.C)] && naked[(end = meshFace.D)])
          {
            if(intervalList.IndexOf(new Interval(end,start)) != -1)
            {
              intervalList.Remove(new Interval(end,start));
            }
            else if(intervalList.IndexOf(new Interval(start,end)) != -1)
            {
              intervalList.Remove(new Interval(start,end));
            }
            else
            {
              intervalList.Add(new Interval(start,end));
            }
          }
          if(naked[(start = meshFace.D)] && naked[(end = meshFace.A)])
          {
            if(intervalList.IndexOf(new Interval(end,start)) != -1)
            {
              intervalList.Remove(new Interval(end,start));
            }
            else if(intervalList.IndexOf(new Interval(start,end)) != -1)
            {
              intervalList.Remove(new Interval(start,end));
            }
            else
            {
              intervalList.Add(new Interval(start,end));
            }
          }
        }
        else
        {
          if(naked[(start = meshFace.C)] && naked[(end = meshFace.A)])
          {
            if(intervalList.IndexOf(new Interval(end,start)) != -1)
            {
              intervalList.Remove(new Interval(end,start));
            }
            else if(intervalList.IndexOf(new Interval(start,end)) != -1)
            {
              intervalList.Remove(new Interval(start,end));
            }
            else
            {
              intervalList.Add(new Interval(start,end));
            }
          }
        }
      }
      // When no naked edge is found, A and B receive no data while V is still set.
      if(intervalList.Count > 0)
      {
        List<int> outputA = new List<int>(intervalList.Count);
        List<int> outputB = new List<int>(intervalList.Count);
        for (int j = 0; j < intervalList.Count; j++)
        {
          // Interval stores its ends as doubles, so the indices are cast back. Each edge keeps the
          // direction of the face that first produced it, so a face with A = 0 and B = 1 yields 0
          // in output A and 1 in output B.
          outputA.Add((int)intervalList[j][0]);
          outputB.Add((int)intervalList[j][1]);
        }

        DA.SetDataList(1, outputA);
        DA.SetDataList(2, outputB);
      }
      // All vertices are output, not only the naked ones, so the indices in A and B can be used
      // directly against V.
      DA.SetDataList(0, mesh.Vertices);
    }

    public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; }}
    public override Guid ComponentGuid{get { return new Guid("743C7D57-100D-4418-B623-A7CA47A11D05"); }}
    protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.ob; }}

  }
}
