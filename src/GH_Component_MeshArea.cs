/*
 * Reports the area and area centroid of one mesh using Rhino's AreaMassProperties, and gives a
 * warning instead of output when these cannot be computed.
 */
using System;

using Grasshopper.Kernel;
using Rhino.Geometry;

namespace MeshEdit
{
    public class GH_Component_MeshArea : GH_Component
    {
        public GH_Component_MeshArea()
            : base("Mesh Area", "Area", "Solve mesh Area properties", "Mesh", "Analysis")
        {
            // Hidden = false keeps the component's own preview switched on.
            this.Hidden = false;
        }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            
                pManager.AddMeshParameter("Mesh", "M", "The open or closed mesh", GH_ParamAccess.item);
            // Only the input mesh's preview is hidden; the output point still previews.
            pManager.HideParameter(0);

        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Area", "A", "Area of mesh", GH_ParamAccess.item);
            pManager.AddPointParameter("Centroid", "C", "Area centroid of mesh", GH_ParamAccess.item);

        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Mesh mesh = new Mesh();

            // When no mesh arrives, nothing is output and no message is raised.
            if (DA.GetData(0, ref mesh))
            {
                // AreaMassProperties.Compute gives null for a mesh it cannot handle.
                var amp = AreaMassProperties.Compute(mesh);
                if (amp == null) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Area properties could not be computed for this mesh."); return; }
                DA.SetData(0, amp.Area);
                DA.SetData(1, amp.Centroid);
            }
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.tertiary; }
        }
        public override Guid ComponentGuid
        {
            // Grasshopper matches saved instances to this component by this GUID, so it must not
            // change.
            get { return new Guid("bd02ca11-f570-45d4-932c-3c7469902267"); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return (MeshEdit.Properties.Resources.nt);
            }
        }

    }
}
