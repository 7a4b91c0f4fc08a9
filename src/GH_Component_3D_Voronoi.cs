/*
 * Computes 3D Voronoi cells for a point list by first building a Delaunay tetrahedralization. It
 * then builds one MCell3d per site and slices it with the vertex array that
 * CellAdjacency.VertexNeighbors maps to that site. SolveInstance validates the points as the
 * Delaunay component does and writes the CellAdjacency.IndexNeighbors map as a connectivity tree.
 * Each cell is bounded either by the optional input box or by the bounding box of its own vertex
 * array. Two stored flags, "PlanktonMesh" and "weld", set from the context menu, choose between
 * PlanktonMesh output (welded or not) and a tree of facet polylines, and they also set the label
 * under the component.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Rhino.Geometry;
using Rhino.Collections;
using Plankton;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace MeshEdit
{
    public class GH_Component_3D_Voronoi : GH_Component
    {
        public GH_Component_3D_Voronoi()
            : base("3D Voronoi", "3DVoro", "Computes the 3D voronoi cells of a pointcloud based on MIConvexHull by Alex Sample, Robin Example", "Mesh", "Triangulation")
        { this.ValuesChanged(); }

        protected override void AppendAdditionalComponentMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            System.Windows.Forms.ToolStripMenuItem item = Menu_AppendItem(menu, "PlanktonMesh", CallbackPlankton, true, GetValue("PlanktonMesh", false));
            item.ToolTipText = "When checked, output is a type PlanktonMesh";

            // The weld item is enabled only while PlanktonMesh is checked, because only the
            // PlanktonMesh branch of SolveInstance reads the weld flag.
            System.Windows.Forms.ToolStripMenuItem item0 = Menu_AppendItem(menu, "weld", CallbackWeld, this.GetValue("PlanktonMesh", false), this.GetValue("weld", false));
            item0.ToolTipText = "When checked, the output geometry is welded";
        }

        private void CallbackPlankton(Object sender, EventArgs e)
        {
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

        private void CallbackWeld(Object sender, EventArgs e)
        {
            if (GetValue("weld", false) == false)
            {
                RecordUndoEvent("weld");
            }
            // Toggles the flag and reruns the solution so both the outputs and the label follow
            // it.
            SetValue("weld", !GetValue("weld", false));
            ExpireSolution(true);
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            int index = pManager.AddPointParameter("Points", "P", "Points for 3D Voronoi cells", GH_ParamAccess.list);
            // The box input is added only after the point input registered successfully. It is
            // optional, and when it is absent each cell uses its own bounding box.
            if (index > -1)
            {
                pManager.HideParameter(0);
                pManager.AddBoxParameter("Boundingbox", "B", "Calculate per cell or boundingbox", GH_ParamAccess.item);
                pManager[1].Optional = true;
            }
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Tree access suits the polyline mode, with one branch per site; in PlanktonMesh mode
            // SolveInstance switches this output to list access.
            pManager.AddGenericParameter("3D voronoi cells", "M", "VornoiCell", GH_ParamAccess.tree);
            // One branch per input point index, listing the indices CellAdjacency pairs with that
            // point.
            pManager.AddIntegerParameter("Connectivity", "C", "Topological Connectivity Diagram", GH_ParamAccess.tree);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Point3d> Rhpoints = new List<Point3d>();
            if (!DA.GetDataList(0, Rhpoints)) { return; }
            if (DA.Util_CountNullRefs(Rhpoints) > 0 && Rhpoints.Count > 0)
            {
                Rhpoints = DA.Util_RemoveNullRefs(Rhpoints);
            }
            // The minimum of five is checked after nulls are removed.
            if (Rhpoints.Count < 5) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Insufficient points for voronoi calculation. You need at least 5."); return; }

            bool boundB = false;
            Box b = new Box();
            GH_Box bgh = null;
            DA.GetData(1, ref bgh);
            // When a box is supplied, boundB stays true and the same box b bounds every cell.
            if (bgh != null) { boundB = true; b = bgh.Value; }

            BoundingBox bb = new BoundingBox(Rhpoints);
            // This is the same flatness test as the Delaunay component: exactly one zero-extent
            // world axis is rejected directly, otherwise the plane-fitted box through the first,
            // middle and last point must have a Z extent of at least 1e-7.
            if (bb.IsDegenerate(0) != 1)
            {
                Plane p = new Plane(Rhpoints[0], Rhpoints[Rhpoints.Count / 2], Rhpoints[Rhpoints.Count - 1]);
                Box bBox = new Box(p, Rhpoints);
                var zDim = bBox.Z;
                if (zDim.Length < 0.0000001)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Point cloud is flat in one of the Dimensions, no solution possible");
                    return;
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Point cloud is flat in one of the Dimensions, no solution possible");
                return;
            }

            MVertex[] DelaunayVertices = new MVertex[Rhpoints.Count];
            for (int i = 0; i < Rhpoints.Count; i++)
            {
                DelaunayVertices[i] = new MVertex(Rhpoints[i].X, Rhpoints[i].Y, Rhpoints[i].Z);
                // Index ties each vertex back to its input position; it is used below for branch
                // paths and for array slots.
                DelaunayVertices[i].Index = i;
            }
            //VORONOI
            var delaunay = DelaunayTriangulation<MVertex, MTetrahedron>.Create(DelaunayVertices);
            var voro = new List<int[]>();
            var indexVoro = new List<int>();
            var cell = new List<MVertex[]>();
            var vertexVoro = new List<MVertex>();
            var indexCellConn = CellAdjacency.Instance.IndexNeighbors(delaunay);
            var cellV = CellAdjacency.Instance.VertexNeighbors(delaunay);
            // The loops below rely on Keys and Values enumerating in matching order, which pairs
            // voro[i] with indexVoro[i] and cell[i] with vertexVoro[i].
            voro.AddRange(indexCellConn.Values);
            indexVoro.AddRange(indexCellConn.Keys);
            cell.AddRange(cellV.Values);
            vertexVoro.AddRange(cellV.Keys);

            DataTree<int> connectivity = new DataTree<int>();
            GH_Path path0 = DA.ParameterTargetPath(1);
            for (int i = 0; i < indexVoro.Count(); i++)
            {
                // The branch path is the target path plus the point index, so with target {0} the
                // neighbours of point 7 go to {0;7}.
                GH_Path path1 = path0.AppendElement(indexVoro[i]);
                connectivity.EnsurePath(path1);
                connectivity.AddRange(voro[i], path1);
            }

            if (GetValue("PlanktonMesh", false) == true)
            {
                Params.Output[0].Access = GH_ParamAccess.list;
                // Slots are chosen by vertex Index rather than loop order, so the meshes come out
                // in input point order.
                PlanktonMesh[] VorMeshes = new PlanktonMesh[cell.Count];
                int cellint = 0;

                foreach (var cellVertex in cell)
                {
                    Point3dList pt = new Point3dList(ToListPoint3d(cell[cellint]));
                    // Without an input box, the cell is bounded by the box around its vertex
                    // array. A zero-volume box, where those points lie in a plane or on a line, is
                    // grown by 0.01 along each axis so there is volume to slice.
                    if (boundB == false)
                    {
                        b = new Box(pt.BoundingBox);
                        if (b.Volume == 0)
                        {
                            b.Inflate(0.01, 0.01, 0.01);
                        }
                    }
                    // The cell is built around the site's own point inside b and is then sliced
                    // with the site's vertex array.
                    var svplanktoncell = new MCell3d(vertexVoro[cellint].ToPoint3d(), b);
                    svplanktoncell.Slice(pt);
                    // The weld flag only chooses between ToPlanktonMeshweld and ToPlanktonMesh for
                    // the finished cell.
                    if (this.GetValue("weld", false) == true)
                    {
                        VorMeshes[vertexVoro[cellint].Index] = svplanktoncell.ToPlanktonMeshweld();
                    }
                    else { VorMeshes[vertexVoro[cellint].Index] = svplanktoncell.ToPlanktonMesh(); }
                    cellint++;
                }
                DA.SetDataList(0, VorMeshes);
            }
            else
            {
                // In polyline mode each site gets a branch named by its input index and holding
                // the polylines from ToFacetPl.
                DataTree<Polyline> voronoiFacesPoints = new DataTree<Polyline>();
                GH_Path path = DA.ParameterTargetPath(0);
                int j = 0;
                foreach (var cellVertex in cell)
                {
                    Point3dList pt = new Point3dList(ToListPoint3d(cell[j]));
                    if (boundB == false)
                    {
                        b = new Box(pt.BoundingBox);
                        if (b.Volume == 0)
                        {
                            b.Inflate(0.01, 0.01, 0.01);
                        }
                    }
                    var svplanktoncell = new MCell3d(vertexVoro[j].ToPoint3d(), b);
                    svplanktoncell.Slice(pt);
                    GH_Path p = path.AppendElement(vertexVoro[j].Index);
                    voronoiFacesPoints.EnsurePath(p);
                    voronoiFacesPoints.AddRange(svplanktoncell.ToFacetPl(), p);
                    j++;
                }
                DA.SetDataTree(0, voronoiFacesPoints);
            }
            // The connectivity tree is written in both output modes.
            DA.SetDataTree(1, connectivity);
        }

        /// <summary>
        /// Converts an MVertex array to Rhino points in the same order, presizing the list to the
        /// array length.
        /// </summary>
        public List<Point3d> ToListPoint3d(MVertex[] vlist)
        {
            var ptList = new List<Point3d>(vlist.Count());
            foreach (var pt in vlist) { ptList.Add(pt.ToPoint3d()); }
            return ptList;
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.quinary; }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("699B34F9-E985-4048-8B18-301210DE8A3C"); }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return (MeshEdit.Properties.Resources.oh);
            }
        }

        protected override void ValuesChanged()
        {
            // "PlanktonMeshW" marks welding on top of PlanktonMesh mode. With PlanktonMesh off the
            // label is empty even if weld is set, since weld has no effect then.
            if (GetValue("PlanktonMesh", false) == true)
            {
                if (GetValue("weld", false) == true)
                {
                    this.Message = "PlanktonMeshW";
                }
                else { this.Message = "PlanktonMesh"; }
            }
            else { this.Message = ""; }
        }
    }
}
