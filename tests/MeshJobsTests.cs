/*
 * Drives the mesh components one solve at a time: a quad mesh from a point grid, area and
 * centroid, flipping, culling unused vertices, exploding into faces and listing naked edges.
 * GridMesh feeds the grid builder so later tests start from a known vertex order, and Corners
 * turns any face into its index list so expected windings compare as arrays.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Xunit;
using static MeshEdit.Tests.Host;

namespace MeshEdit.Tests
{
    public class MeshJobsTests
    {
        /// <summary>
        /// Points (i, j, 0) with j varying fastest, so point (i, j) has index i * m + j.
        /// </summary>
        static List<Point3d> Grid(int n, int m) =>
            (from i in Enumerable.Range(0, n) from j in Enumerable.Range(0, m) select new Point3d(i, j, 0)).ToList();

        static Mesh GridMesh(int n, int m) =>
            Out<Mesh>(Run(new GH_Component_MeshFromPoints(), Grid(n, m), new[] { n }, new[] { m }), 0);

        static int[] Corners(MeshFace f) => f.IsTriangle ? new[] { f.A, f.B, f.C } : new[] { f.A, f.B, f.C, f.D };

        [Fact]
        public void FromPoints_builds_a_quad_per_grid_cell()
        {
            var mesh = GridMesh(3, 4);
            Assert.Equal(12, mesh.Vertices.Count);
            Assert.Equal(6, mesh.Faces.Count);
            // With m = 4, index 0 is (0, 0), 4 is (1, 0), 5 is (1, 1) and 1 is (0, 1): the first
            // grid cell, counter-clockwise seen from +z.
            Assert.Equal(new[] { 0, 4, 5, 1 }, Corners(mesh.Faces.GetFace(0)));
        }

        [Theory]
        [InlineData(3, 2, 2, "Not enough points for a mesh from point grid.")]
        [InlineData(6, 2, 2, "Insufficient number of points.")]
        public void FromPoints_rejects_too_few_points_and_a_count_other_than_U_times_V(int count, int u, int v, string error)
        {
            // Grid(1, count) gives count points on the line x = 0; 3 points are fewer than a 2 × 2
            // grid needs and 6 are more than U times V.
            var c = Run(new GH_Component_MeshFromPoints(), Grid(1, count), new[] { u }, new[] { v });
            Assert.Equal(new[] { error }, c.RuntimeMessages(GH_RuntimeMessageLevel.Error));
            Assert.Empty(Out(c, 0));
        }

        [Fact]
        public void FromPoints_repeats_a_short_colour_list_to_the_point_count()
        {
            var colours = new[] { Color.Red, Color.Blue };
            var c = Run(new GH_Component_MeshFromPoints(), Grid(3, 2), new[] { 3 }, new[] { 2 }, colours);
            var mesh = Out<Mesh>(c, 0);
            Assert.Equal(6, mesh.VertexColors.Count);
            Assert.Equal(Color.Blue.ToArgb(), mesh.VertexColors[5].ToArgb());
            // Two colours over six points repeat as red, blue, red, blue, red, blue, so even
            // indices are red and odd ones blue.
            Assert.Equal(Color.Red.ToArgb(), mesh.VertexColors[4].ToArgb());
        }

        [Fact]
        public void Area_gives_area_and_area_centroid()
        {
            // GridMesh(2, 3) spans the rectangle [0, 1] × [0, 2]: area 2, centroid at (0.5, 1).
            var c = Run(new GH_Component_MeshArea(), new[] { GridMesh(2, 3) });
            Assert.Equal(2.0, Out<double>(c, 0), 9);
            var centroid = Out<Point3d>(c, 1);
            Assert.Equal(0.5, centroid.X, 9);
            Assert.Equal(1.0, centroid.Y, 9);
        }

        [Fact]
        public void Flip_reverses_every_face()
        {
            var c = Run(new GH_Component_MeshFlip(), new[] { GridMesh(2, 3) });
            var flipped = Out<Mesh>(c, 0);
            // GridMesh(2, 3) has face 0 as 0, 3, 4, 1 and face 1 as 1, 4, 5, 2; flipping reverses
            // the order after the first corner.
            Assert.Equal(new[] { 0, 1, 4, 3 }, Corners(flipped.Faces.GetFace(0)));
            Assert.Equal(new[] { 1, 2, 5, 4 }, Corners(flipped.Faces.GetFace(1)));
        }

        [Fact]
        public void CullUnusedVertices_drops_unused_vertices_and_renumbers_faces()
        {
            var mesh = new Mesh();
            mesh.Vertices.AddVertices(new[] { new Point3d(9, 9, 9), new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(0, 1, 0) });
            mesh.Faces.AddFace(1, 2, 3);
            var culled = Out<Mesh>(Run(new GH_Component_CullUnusedVertices(), new[] { mesh }), 0);
            Assert.Equal(3, culled.Vertices.Count);
            // Vertex 0 at (9, 9, 9) is in no face, so old indices 1, 2, 3 become 0, 1, 2 and old
            // vertex 2 moves to index 1.
            Assert.Equal(new[] { 0, 1, 2 }, Corners(culled.Faces.GetFace(0)));
            Assert.Equal(new Point3f(1, 0, 0), culled.Vertices[1]);
        }

        static Mesh QuadAndTriangle(bool coloured)
        {
            var mesh = new Mesh();
            mesh.Vertices.AddVertices(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(1, 1, 0), new Point3d(0, 1, 0), new Point3d(2, 0, 0) });
            mesh.Faces.AddFace(0, 1, 2, 3);
            mesh.Faces.AddFace(1, 4, 2);
            // Only vertex 0 is red and only vertex 4 blue; every other vertex is black.
            if (coloured) mesh.VertexColors.AppendColors(new[] { Color.FromArgb(255, 0, 0), Color.Black, Color.Black, Color.Black, Color.FromArgb(0, 0, 255) });
            return mesh;
        }

        [Fact]
        public void Explode_gives_one_mesh_per_face()
        {
            var faces = Out(Run(new GH_Component_Explode(), new[] { QuadAndTriangle(false) }), 0).Cast<Mesh>().ToList();
            Assert.Equal(2, faces.Count);
            Assert.Equal(new[] { 4, 3 }, faces.Select(f => f.Vertices.Count));
            // The triangle's corners come out in face order 1, 4, 2, so its second vertex is old
            // vertex 4.
            Assert.Equal(new Point3f(2, 0, 0), faces[1].Vertices[1]);
            Assert.All(faces, f => Assert.Equal(0, f.VertexColors.Count));
        }

        [Fact]
        public void Explode_keeps_corner_colours_or_averages_them()
        {
            // With the second input false each piece keeps the colours of its own corners.
            var kept = Out(Run(new GH_Component_Explode(), new[] { QuadAndTriangle(true) }, new[] { false }), 0).Cast<Mesh>().ToList();
            Assert.Equal(new[] { 255, 0, 0, 0 }, Enumerable.Range(0, 4).Select(i => (int)kept[0].VertexColors[i].R));
            Assert.Equal(255, kept[1].VertexColors[1].B);

            var averaged = Out(Run(new GH_Component_Explode(), new[] { QuadAndTriangle(true) }, new[] { true }), 0).Cast<Mesh>().ToList();
            // quad: red 255,0,0,0 over 4 corners; triangle: blue 0,255,0 over 3, truncated
            Assert.All(Enumerable.Range(0, 4), i => Assert.Equal(63, averaged[0].VertexColors[i].R));
            Assert.All(Enumerable.Range(0, 3), i => Assert.Equal(85, averaged[1].VertexColors[i].B));
        }

        /// <summary>
        /// Pairs each index from output 1 with the one from output 2, sorted so an edge matches
        /// whichever way it runs.
        /// </summary>
        static List<int[]> OpenEdges(GH_Component c) =>
            Out(c, 1).Cast<int>().Zip(Out(c, 2).Cast<int>(), (a, b) => new[] { System.Math.Min(a, b), System.Math.Max(a, b) }).ToList();

        [Fact]
        public void NakedEdge_lists_the_boundary_edges_of_an_open_mesh()
        {
            var c = Run(new GH_Component_NakedEdge(), new[] { GridMesh(3, 3) });
            // One item for each of the nine grid vertices; the closed cube below likewise gives
            // eight.
            Assert.Equal(9, Out(c, 0).Count);
            var edges = OpenEdges(c);
            // A 2 × 2 block of quads has eight unit edges around its rim, and the centre vertex 4
            // lies on none of them.
            Assert.Equal(8, edges.Count);
            Assert.Contains(edges, e => e.SequenceEqual(new[] { 0, 1 }));
            Assert.DoesNotContain(edges, e => e.Contains(4));
        }

        [Fact]
        public void NakedEdge_finds_no_edge_on_a_closed_mesh_and_both_rims_around_a_hole()
        {
            var cube = (from x in new[] { 0, 1 } from y in new[] { 0, 1 } from z in new[] { 0, 1 } select new Point3d(x, y, z)).ToList();
            var closed = Out<Mesh>(Run(new GH_Component_3D_ConvexHull(), cube), 0);
            var c = Run(new GH_Component_NakedEdge(), new[] { closed });
            // Every edge of the closed hull is shared by two triangles.
            Assert.Empty(Out(c, 1));
            Assert.Equal(8, Out(c, 0).Count);

            // a 4 x 4 grid of points, its centre quad (5, 9, 10, 6) left out
            var holed = GridMesh(4, 4);
            var withHole = new Mesh();
            withHole.Vertices.AddVertices(holed.Vertices);
            for (int i = 0; i < holed.Faces.Count; i++)
            {
                var f = holed.Faces.GetFace(i);
                // Each quad's A corner is its lowest corner in the grid, so only the centre quad
                // has A = 5.
                if (f.A != 5) withHole.Faces.AddFace(f.A, f.B, f.C, f.D);
            }
            var edges = OpenEdges(Run(new GH_Component_NakedEdge(), new[] { withHole }));
            // Twelve edges on the outer rim and four around the hole; 1–5 stays shared by the
            // quads with A = 0 and A = 1.
            Assert.Equal(16, edges.Count);
            Assert.Contains(edges, e => e.SequenceEqual(new[] { 5, 6 }));
            Assert.DoesNotContain(edges, e => e.SequenceEqual(new[] { 1, 5 }));
        }
    }
}
