/*
 * Builds a 3D Delaunay tetrahedralization of a point list and outputs each tetrahedron as a mesh,
 * along with the four input-point indices of each cell. SolveInstance removes nulls and rejects
 * fewer than five points or a flat cloud. It then wraps each point in an MVertex tagged with its
 * input position and triangulates. A stored per-component flag "PlanktonMesh", toggled from the
 * context menu, decides whether cells are emitted through CreateTet or CreateTetP. The same flag
 * drives the label under the component through ValuesChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Plankton;
using Rhino.Geometry;
using Grasshopper.Kernel.Data;
namespace MeshEdit

{
    public class GH_Component_3D_DelaunayCell : GH_Component
    {
        /// <summary>
        /// Calling ValuesChanged here makes the label under the component match the stored flag as
        /// soon as the component is created.
        /// </summary>
        public GH_Component_3D_DelaunayCell()
            : base("3D DelaunayCell", "Del3DCell", "Computes the 3D delaunay Tetrahedron of a pointcloud based on MIConvexHull by Alex Sample, Robin Example", "Mesh", "Triangulation")
        { this.ValuesChanged(); }

        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            // The checked state comes from the stored flag with false as the default, so a new
            // component starts in plain Mesh mode.
            System.Windows.Forms.ToolStripMenuItem item = Menu_AppendItem(menu, "PlanktonMesh", CallbackPlankton, true, GetValue("PlanktonMesh", false));
            item.ToolTipText = "When checked, output is a type PlanktonMesh";
        }
        private void CallbackPlankton(Object sender, EventArgs e)
        {
            // The undo record is named after the mode being switched to and is taken before the
            // flag is toggled. ExpireSolution(true) then reruns SolveInstance so the output type
            // follows the new value.
            if (GetValue("PlanktonMesh", false) == false)
            {
                RecordUndoEvent("PlanktonMesh");
            }
            else
            {
                RecordUndoEvent("Mesh");
            }
            SetValue("PlanktonMesh", !GetValue("PlanktonMesh", false));
            ExpireSolution(true);
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "P", "Points for 3D delaunay", GH_ParamAccess.list);

            // Hides the preview of the input points so only the resulting tetrahedra are drawn.
            pManager.HideParameter(0);
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("3D delaunay cells", "M", "Tetrahedron", GH_ParamAccess.list);
            // Tree access lets each cell get its own branch holding exactly four indices.
            pManager.AddIntegerParameter("Cell Indices", "CID", "The 4 indices of the Tetrahendron's original points", GH_ParamAccess.tree);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Point3d> Vertices = new List<Point3d>();
            if (!DA.GetDataList(0, Vertices)) { return; }
            // Null removal runs only when nulls are present, and the five-point minimum below is
            // checked on the cleaned list, so six items with two nulls still fails.
            if (DA.Util_CountNullRefs(Vertices) > 0 && Vertices.Count > 0)
            {
                Vertices = DA.Util_RemoveNullRefs(Vertices);
            }
            if (Vertices.Count < 5) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Insufficient points for delaunay triangulation. You need at least 5."); return; }

            BoundingBox bb = new BoundingBox(Vertices);
            // IsDegenerate(0) counts the axes of the world-aligned box with zero extent, and
            // exactly one flat axis is rejected at once. Any other count goes on to fit a box in
            // the plane through the first, middle and last point (for 5 points, indices 0, 2 and
            // 4). A Z extent below 1e-7 there means every point lies in that plane, which catches
            // clouds flat in a tilted plane.
            if (bb.IsDegenerate(0) != 1)
            {
                Plane p = new Plane(Vertices[0], Vertices[Vertices.Count / 2], Vertices[Vertices.Count - 1]);
                Box b = new Box(p, Vertices);
                var zDim = b.Z;
                if (zDim.Length < 0.0000001)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Point cloud is flat in one of the Dimensions, no solution possible"); return;
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Point cloud is flat in one of the Dimensions, no solution possible");
                return;
            }

            // Index records each point's input position so a tetrahedron's vertices can be mapped
            // back to the original points in the CID output.
            MVertex[] DelaunayVertices = new MVertex[Vertices.Count];
            for (int i = 0; i < Vertices.Count; i++)
            {
                DelaunayVertices[i] = new MVertex(Vertices[i].X, Vertices[i].Y, Vertices[i].Z);
                DelaunayVertices[i].Index = i;
            }
            var triangulation = DelaunayTriangulation<MVertex, MTetrahedron>.Create(DelaunayVertices);

            //OUTPUT
            DataTree<int> cellindices = new DataTree<int>();
            // Each cell's branch is the target path of output 1 plus one element j, counting cells
            // in the order the triangulation enumerates them.
            GH_Path path = DA.ParameterTargetPath(1);
            int j = 0;
            // Both lists get capacity for every cell, but only the one matching the flag is
            // filled.
            List<Mesh> mesh = new List<Mesh>(triangulation.Cells.Count());
            List<PlanktonMesh> pmesh = new List<Plankton.PlanktonMesh>(triangulation.Cells.Count());
            foreach (MTetrahedron tetracell in triangulation.Cells)
            {
                if (GetValue("PlanktonMesh", false) == false)
                {
                    mesh.Add(tetracell.CreateTet());
                }
                else
                {
                    pmesh.Add(tetracell.CreateTetP());
                }
                GH_Path p = path.AppendElement(j);
                cellindices.EnsurePath(p);
                // The four entries are the Index values of the cell's vertices, so they refer to
                // positions in the cleaned input list.
                for (int i = 0; i < 4; i++) { cellindices.Add(tetracell.Vertices[i].Index); }
                j++;
            }
            // The flag is read again here, so the list written out is the same one the loop
            // filled.
            if (GetValue("PlanktonMesh", false) == false)
            {
                DA.SetDataList(0, mesh);
            }
            else
            {
                DA.SetDataList(0, pmesh);
            }
            DA.SetDataTree(1, cellindices);
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.quinary; }
        }
        public override Guid ComponentGuid
        {
            // Grasshopper identifies saved instances of this component by this GUID, so it must
            // stay unchanged.
            get { return new Guid("CA8ED91E-054E-4B5D-9539-ED7D9574E497"); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return (MeshEdit.Properties.Resources.np);
            }
        }

        protected override void ValuesChanged()
        {
            // Shows "PlanktonMesh" under the component while the flag is set and clears the label
            // otherwise.
            if (GetValue("PlanktonMesh", false) == true)
            {
                this.Message = "PlanktonMesh";
            }
            else { this.Message = ""; }
        }
    }
}
