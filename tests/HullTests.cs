/*
 * Runs the two convex hull components on small point sets through Host and checks their outputs,
 * menu toggles and runtime messages. The hull-points component works on the XY projection unless
 * its "3D" setting is on, and turns that setting back off when the cloud is flat. The mesh hull
 * component outputs a Rhino mesh or, after a menu toggle, a PlanktonMesh.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Plankton;
using Rhino.Geometry;
using Xunit;
using static MeshEdit.Tests.Host;

namespace MeshEdit.Tests
{
    public class HullTests
    {
        /// <summary>
        /// Eight corners of the cube [0, 2]³ at indices 0 to 7, then its centre at index 8, which
        /// no hull may use.
        /// </summary>
        internal static List<Point3d> CubeAndCentre() =>
            (from x in new[] { 0, 2 } from y in new[] { 0, 2 } from z in new[] { 0, 2 } select new Point3d(x, y, z))
            .Concat(new[] { new Point3d(1, 1, 1) }).ToList();

        /// <summary>
        /// Four square corners at indices 0, 1, 3 and 4 around the interior point (1, 1, 0) at
        /// index 2.
        /// </summary>
        static readonly List<Point3d> Square = new List<Point3d> { new Point3d(0, 0, 0), new Point3d(2, 0, 0), new Point3d(1, 1, 0), new Point3d(2, 2, 0), new Point3d(0, 2, 0) };

        [Fact]
        public void HullPt_gives_the_2D_hull_in_order_around_it()
        {
            var c = Run(new GH_Component_ConvexHull(), Square);
            Assert.Equal("2D", c.Message);
            var ids = Out(c, 1).Cast<int>().ToList();
            Assert.Equal(4, ids.Count);
            Assert.DoesNotContain(2, ids);
            // each next corner is the neighbour of the last one, counter-clockwise
            var ring = new[] { 0, 1, 3, 4 };
            // The hull may start at any corner; for ids[0] = 3, start is 2 and the expected order
            // is 3, 4, 0, 1.
            int start = System.Array.IndexOf(ring, ids[0]);
            Assert.Equal(Enumerable.Range(0, 4).Select(i => ring[(start + i) % 4]), ids);
            Assert.Equal(new Point2d(Square[ids[0]].X, Square[ids[0]].Y), Out(c, 0)[0]);
        }

        [Fact]
        public void HullPt_menu_switches_to_3D_and_back()
        {
            var c = Run(new GH_Component_ConvexHull(), CubeAndCentre());
            Click(c, "3D Convex Hull");
            Assert.Equal("3D", c.Message);
            Assert.Equal(Enumerable.Range(0, 8), Out(c, 1).Cast<int>().OrderBy(i => i));
            Assert.IsType<Point3d>(Out(c, 0)[0]);
            Click(c, "3D Convex Hull");
            Assert.Equal("2D", c.Message);
            // Seen from above, the eight cube corners stack onto four square corners, so the 2D
            // hull has four entries.
            Assert.Equal(4, Out(c, 1).Count);
        }

        [Fact]
        public void HullPt_falls_back_to_2D_on_a_flat_cloud_and_needs_3_points()
        {
            var c = new GH_Component_ConvexHull();
            // The setting is switched on before solving, so the flat cloud must turn it back off.
            c.SetValue("3D", true);
            Run(c, Square);
            Assert.Equal(new[] { "Point cloud is flat in one of the Dimensions, Solution set to 2D" }, c.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            Assert.Equal("2D", c.Message);
            Assert.False(c.GetValue("3D", true));
            Assert.Equal(4, Out(c, 1).Count);

            // a flat cloud in a vertical plane lies on a line seen from above: its hull is that line's two ends
            c.SetValue("3D", true);
            // Mapping (x, y) to (x, 0, y) puts the square in the plane y = 0; from above every
            // point lands on the segment from x = 0 to x = 2.
            Run(c, Square.Select(p => new Point3d(p.X, 0, p.Y)));
            Assert.Equal(new[] { "Point cloud is flat in one of the Dimensions, Solution set to 2D" }, c.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            Assert.Empty(c.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.Equal(new[] { 0.0, 2.0 }, Out(c, 0).Cast<Point2d>().Select(p => p.X).OrderBy(x => x));
            // The index output names the two end points by their position in Square, whose X the
            // mapping keeps.
            Assert.Equal(new[] { 0.0, 2.0 }, Out(c, 1).Cast<int>().Select(i => Square[i].X).OrderBy(x => x));

            Run(c, Square.Take(2));
            Assert.Equal(new[] { "Insufficient points for triangulation. You need at least 3." }, c.RuntimeMessages(GH_RuntimeMessageLevel.Error));
        }

        [Fact]
        public void ConvexHull_gives_a_closed_mesh_of_outward_triangles()
        {
            var mesh = Out<Mesh>(Run(new GH_Component_3D_ConvexHull(), CubeAndCentre()), 0);
            Assert.Equal(8, mesh.Vertices.Count);
            // Six square sides of two triangles each; the centre point is not among the vertices.
            Assert.Equal(12, mesh.Faces.Count);
            for (int i = 0; i < mesh.Faces.Count; i++)
            {
                var f = mesh.Faces.GetFace(i);
                Point3d a = mesh.Vertices[f.A], b = mesh.Vertices[f.B], d = mesh.Vertices[f.C];
                var normal = Vector3d.CrossProduct(b - a, d - a);
                // The normal from the winding A, B, C must point away from the centre (1, 1, 1),
                // so its dot product with the offset to the face's centroid is positive.
                Assert.True(Vector3d.Multiply(normal, (a + b + d) / 3 - new Point3d(1, 1, 1)) > 0);
            }
        }

        [Fact]
        public void ConvexHull_menu_gives_a_PlanktonMesh()
        {
            var c = Run(new GH_Component_3D_ConvexHull(), CubeAndCentre());
            // The message stays empty until the PlanktonMesh option is on; a second click returns
            // to a Rhino mesh.
            Assert.Equal("", c.Message);
            Click(c, "PlanktonMesh");
            Assert.Equal("PlanktonMesh", c.Message);
            var mesh = Out<PlanktonMesh>(c, 0);
            Assert.Equal(8, mesh.Vertices.Count);
            Assert.Equal(12, mesh.Faces.Count);
            Click(c, "PlanktonMesh");
            Assert.IsType<Mesh>(Out(c, 0).Single());
        }

        [Fact]
        public void ConvexHull_needs_4_points_and_volume()
        {
            var c = Run(new GH_Component_3D_ConvexHull(), Square.Take(3));
            Assert.Equal(new[] { "Insufficient points for convex hull triangulation. You need at least 4." }, c.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Run(c, Square);
            // Square has five points, enough for the count check, but all lie in z = 0, so the
            // flatness check stops the solution.
            Assert.Equal(new[] { "Point cloud is flat in one of the Dimensions, no solution possible" }, c.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
            Assert.Empty(Out(c, 0));
        }
    }
}
