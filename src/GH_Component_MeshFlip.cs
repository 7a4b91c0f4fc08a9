/*
 * Reverses the facing of one mesh and outputs it; when no mesh arrives, SolveInstance sets nothing
 * and the output stays empty.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace MeshEdit
{
  public class GH_Component_MeshFlip : GH_Component
  {

    public GH_Component_MeshFlip():base(
        "Mesh Flip"
        , "Flip"
        , "Reverse the direction of the mesh"
        , "Mesh"
        , "Util"
        ) {}

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
    {
      pManager.AddMeshParameter("Mesh","M","The open or closed mesh",GH_ParamAccess.item);
      pManager.HideParameter(0);
    }


    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
    {
      pManager.AddMeshParameter("Mesh","M","The constructed mesh",GH_ParamAccess.item);
    }


    protected override void SolveInstance(IGH_DataAccess DA)
    {
      Rhino.Geometry.Mesh m = new Rhino.Geometry.Mesh();
      if (DA.GetData(0,ref m))
      {
        // The three flags flip vertex normals, face normals and face orientation together, so the
        // winding and the stored normals stay consistent with each other.
        m.Flip(true, true, true);
        DA.SetData(0,m);
      }

    }


    public override GH_Exposure Exposure
    { get { return GH_Exposure.tertiary; }}
    public override Guid ComponentGuid
    { get { return new Guid("3b6151d3-7907-4d4a-8761-d7d6ea2bf32c"); }}
    protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.nz; }}

  }
}
