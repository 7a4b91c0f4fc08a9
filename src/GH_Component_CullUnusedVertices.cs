/*
 * Grasshopper component that takes one mesh, removes the vertices no face references, and outputs
 * the result.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace MeshEdit
{
    public class GH_Component_CullUnusedVertices : GH_Component
    {
        public GH_Component_CullUnusedVertices() : base("Mesh CullUnused Vertices", "cullVertices", "Cull (remove) all vertices that are currently not used by the Face list", "Mesh", "Util") { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Hiding input 0 keeps the incoming mesh from drawing its own preview next to the
            // output.
            pManager.AddMeshParameter("Mesh", "M", "The open or closed mesh", GH_ParamAccess.item); pManager.HideParameter(0);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "The constructed mesh", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh topology = new Mesh();

            // With no mesh supplied, GetData returns false and the output stays empty.
            if (DA.GetData(0, ref topology)) 
            {
                        // Faces keep pointing at their vertices after culling, and a mesh whose
                        // vertices are all used comes through unchanged.
                        topology.Vertices.CullUnused();

                DA.SetData(0, topology);
            }
        }

        public override GH_Exposure Exposure { get { return GH_Exposure.tertiary; } }

        /// <summary>
        /// Saved definitions find this component by this fixed GUID, so changing it breaks existing
        /// files.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("98c2a1f2-5ba6-4be0-8999-c540097406c2"); } }

        protected override Bitmap Icon { get { return Properties.Resources.nw; } }
    }
}
