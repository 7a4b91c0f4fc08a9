/*
 * Splits a mesh into one separate mesh per face, so a mesh with F faces yields a list of F small
 * meshes in face order. SolveInstance reads the mesh and the optional Interpolate flag. It copies
 * the three or four corner vertices of each face into a fresh mesh whose single face is re-indexed
 * from 0. When the input has vertex colours, each new mesh either copies the corner colours or
 * takes one averaged colour for the whole face.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Collections.Generic;

namespace MeshEdit
{
  public class GH_Component_Explode : GH_Component
  {

    public GH_Component_Explode():base(
        "Mesh Explode"
        ,"Explode" 
        , "Decompose a mesh into its faces"
        , "Mesh" 
        , "Analysis"
        ) {}

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddMeshParameter("Mesh","M","The open or closed mesh",GH_ParamAccess.item);
      pManager.HideParameter(0);
      // Interpolate is optional and defaults to false, so the component runs with only a mesh
      // connected.
      pManager.AddBooleanParameter("Interpolate","I","Interpolate vertex Colours",GH_ParamAccess.item,false);
      pManager[1].Optional = true;
    }


    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.Register_MeshParam("Faces","F","Faces of mesh");
    }


    protected override void SolveInstance(IGH_DataAccess DA)
    {
      Mesh inputMesh = new Mesh();
      if(!DA.GetData(0,ref inputMesh)) return;
      bool interpolate = false;
      // The return value is ignored; if no value arrives, interpolate keeps its false initial
      // value.
      DA.GetData(1,ref interpolate);

      List<Mesh> output = new List<Mesh>(inputMesh.Faces.Count);
      for (int i = 0; i < inputMesh.Faces.Count; i++)
      {
        Mesh outputMesh = new Mesh();
        // Holds the corner colours in the same order as the new vertices, so index k of col
        // matches vertex k of outputMesh.
        List<Color> col = new List<Color>();
        int v0Index = inputMesh.Faces.GetFace(i).A;
        int v1Index = inputMesh.Faces.GetFace(i).B;
        int v2Index = inputMesh.Faces.GetFace(i).C;

        outputMesh.Vertices.Add(inputMesh.Vertices[v0Index]);
        outputMesh.Vertices.Add(inputMesh.Vertices[v1Index]);
        outputMesh.Vertices.Add(inputMesh.Vertices[v2Index]);
        if(inputMesh.VertexColors.Count != 0){
          col.Add(inputMesh.VertexColors[v0Index]);
          col.Add(inputMesh.VertexColors[v1Index]);
          col.Add(inputMesh.VertexColors[v2Index]);
        }
        // Triangles use corners A, B, C; quads add D as a fourth vertex, giving local indices 0 to
        // 3 in the same winding as the source face.
        if(inputMesh.Faces.GetFace(i).IsTriangle)
        {
          outputMesh.Faces.AddFace(0,1,2);
        }
        else
        {
          int v3Index = inputMesh.Faces.GetFace(i).D;
          outputMesh.Vertices.Add(inputMesh.Vertices[v3Index]);
          if(inputMesh.VertexColors.Count != 0){          
            col.Add(inputMesh.VertexColors[v3Index]);
          }
          outputMesh.Faces.AddFace(0,1,2,3);
        }

        if(inputMesh.VertexColors.Count != 0){
          if(!interpolate)
          {
            outputMesh.VertexColors.AppendColors(col.ToArray());
          }
          else   // create a new monotone colour using the average of the ARGB values
          {
            int colA = 0;
            int colR = 0;
            int colG = 0;
            int colB = 0;
            for (int k =0; k<col.Count;k++)
            {
              colA += col[k].A;
              colR += col[k].R;
              colG += col[k].G;
              colB += col[k].B;
            }
            // Integer division truncates: alpha values 255, 255, 0 sum to 510 and give 170.
            // col.Count is 3 or 4 here and never zero, because this branch only runs when colours
            // were collected.
            colA /= col.Count;
            colR /= col.Count;
            colG /= col.Count;
            colB /= col.Count;
            Color avgColor = System.Drawing.Color.FromArgb(colA,colR,colG,colB);
            outputMesh.VertexColors.CreateMonotoneMesh(avgColor);
          }
        }
        output.Add(outputMesh);
      }
      DA.SetDataList(0,output);
    }


    public override Guid ComponentGuid
    { get { return new Guid("4373a3f7-7b9a-4379-bb16-a760ba0dde4f"); }}
    protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.ny; }}

  }
}
