/*
 * Checks the 3D Delaunay edge and cell components and the Voronoi component on small, gridded and
 * random point sets. Their trees are read branch by branch through the path {0, index}; Volume
 * gives a signed tetrahedron volume used both for face orientation and for the total volume. Grid3
 * gives a 3 × 3 × 3 grid, where the eight corners of each unit cube share one sphere.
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
    public class TriangulationTests
    {
        /// <summary>A tetrahedron's corners and a point inside it: four cells around that point.</summary>
        static readonly List<Point3d> TetAndInside = new List<Point3d> { new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Point3d(0, 4, 0), new Point3d(0, 0, 4), new Point3d(1, 1, 1) };

        /// <summary>
        /// A 3 x 3 x 3 grid. Its first point goes last: the flatness check samples the first, middle and last
        /// points, which in plain order lie on one line. The centre (1, 1, 1) is then at index 12.
        /// </summary>
        static List<Point3d> Grid3(double x0 = 0, double y0 = 0, double spacing = 1)
        {
            var grid = (from i in Enumerable.Range(0, 3) from j in Enumerable.Range(0, 3) from k in Enumerable.Range(0, 3)
                        select new Point3d(x0 + spacing * i, y0 + spacing * j, spacing * k)).ToList();
            grid.Add(grid[0]);
            grid.RemoveAt(0);
            return grid;
        }

        /// <summary>
        /// One sixth of the triple product: positive when d lies on the side of the plane a, b, c
        /// that (b − a) × (c − a) points to.
        /// </summary>
        static double Volume(Point3d a, Point3d b, Point3d c, Point3d d) =>
            Vector3d.Multiply(Vector3d.CrossProduct(b - a, c - a), d - a) / 6;

        /// <summary>A branch of integers (Del3D gives them as GH_Integer).</summary>
        static List<int> Branch(GH_Component c, int output, int index) =>
            c.Params.Output[output].VolatileData.Branch(new Grasshopper.Kernel.Data.GH_Path(0, index)).Cast<object>()
                .Select(x => x is Grasshopper.Kernel.Types.GH_Integer ? ((Grasshopper.Kernel.Types.GH_Integer)x).Value : (int)x).ToList();

        [Fact]
        public void Del3D_gives_each_edge_once_and_each_point_its_neighbours()
        {
            // The six edges of the outer tetrahedron plus four from point 4 to each corner give 10
            // edges.
            var c = Run(new GH_Component_3D_Delaunay(), TetAndInside);
            var edges = Out(c, 0).Cast<Line>().ToList();
            Assert.Equal(10, edges.Count);
            Assert.Equal(4, edges.Count(e => e.From == TetAndInside[4] || e.To == TetAndInside[4]));
            // Output 1 has one branch per point, and point 4 neighbours every corner.
            Assert.Equal(5, c.Params.Output[1].VolatileData.Paths.Count);
            Assert.Equal(new[] { 0, 1, 2, 3 }, Branch(c, 1, 4).OrderBy(i => i));
        }

        [Theory]
        [InlineData(4, GH_RuntimeMessageLevel.Error, "Insufficient points for delaunay triangulation. You need at least 5.")]
        [InlineData(5, GH_RuntimeMessageLevel.Warning, "Point cloud is flat in one of the Dimensions, no solution possible")]
        public void Delaunay_and_Voronoi_need_5_points_with_volume(int count, GH_RuntimeMessageLevel level, string message)
        {
            // Points (i % 3, i / 3, 0) all lie in z = 0; with 4 points the count check fails
            // first, with 5 the flatness check.
            var flat = Enumerable.Range(0, count).Select(i => new Point3d(i % 3, i / 3, 0)).ToList();
            foreach (var c in new GH_Component[] { new GH_Component_3D_Delaunay(), new GH_Component_3D_DelaunayCell(), new GH_Component_3D_Voronoi() })
            {
                Run(c, flat);
                // The Voronoi component reports the count shortfall in its own words.
                var expected = c is GH_Component_3D_Voronoi && count < 5 ? "Insufficient points for voronoi calculation. You need at least 5." : message;
                Assert.Equal(new[] { expected }, c.RuntimeMessages(level));
                Assert.Empty(Out(c, 0));
            }
        }

        [Fact]
        public void Del3DCell_gives_outward_tetrahedra_and_their_point_indices()
        {
            var c = Run(new GH_Component_3D_DelaunayCell(), TetAndInside);
            var cells = Out(c, 0).Cast<Mesh>().ToList();
            Assert.Equal(4, cells.Count);
            foreach (var tet in cells)
            {
                Assert.Equal(4, tet.Faces.Count);
                var centre = tet.Vertices.Aggregate(Point3d.Origin, (s, p) => s + p) / 4;
                for (int i = 0; i < 4; i++)
                {
                    var f = tet.Faces.GetFace(i);
                    // A negative volume puts the centre opposite each face's winding normal, so
                    // every face winds outward.
                    Assert.True(Volume(tet.Vertices[f.A], tet.Vertices[f.B], tet.Vertices[f.C], centre) < 0);
                }
            }
            // Each cell holds the inner point 4 and three of the corners, four indices in all.
            Assert.All(Enumerable.Range(0, 4), i => Assert.Contains(4, Branch(c, 1, i)));
            Assert.Equal(4, Branch(c, 1, 3).Count);

            Click(c, "PlanktonMesh");
            Assert.Equal("PlanktonMesh", c.Message);
            Assert.All(Out(c, 0).Cast<PlanktonMesh>(), p => Assert.Equal(4, p.Faces.Count));
        }

        [Theory]
        [InlineData(0, 0, 1)]
        [InlineData(5000, 5000, 10)]
        public void Delaunay_of_co_spherical_points_uses_every_point_and_fills_the_hull(double x0, double y0, double spacing)
        {
            // The second case checks the same grid far from the origin and ten times larger.
            var points = Grid3(x0, y0, spacing);
            var c = Run(new GH_Component_3D_DelaunayCell(), points);
            var volumes = Out(c, 0).Cast<Mesh>().Select(t => System.Math.Abs(Volume(t.Vertices[0], t.Vertices[1], t.Vertices[2], t.Vertices[3]))).ToList();
            // The hull is a cube of side 2 × spacing; the cells must fill it exactly and none may
            // be a near-flat sliver.
            double hull = 8 * spacing * spacing * spacing;
            Assert.Equal(hull, volumes.Sum(), 6);
            Assert.True(volumes.Min() > hull * 1e-3);
            var used = c.Params.Output[1].VolatileData.Paths.SelectMany(p => c.Params.Output[1].VolatileData.Branch(p).Cast<int>());
            // All 27 indices, the centre 12 included, must appear in some cell.
            Assert.Equal(Enumerable.Range(0, 27), used.Distinct().OrderBy(i => i));
        }

        [Fact]
        public void Delaunay_cells_hold_no_other_point_in_their_circumsphere()
        {
            // A fixed seed keeps the 50 points, and so the test, the same on every run.
            var random = new System.Random(7);
            var points = Enumerable.Range(0, 50).Select(i => new Point3d(random.NextDouble(), random.NextDouble(), random.NextDouble())).ToList();
            var c = Run(new GH_Component_3D_DelaunayCell(), points);
            var tree = c.Params.Output[1].VolatileData;
            Assert.Equal(Enumerable.Range(0, 50), tree.Paths.SelectMany(p => tree.Branch(p).Cast<int>()).Distinct().OrderBy(i => i));
            foreach (var path in tree.Paths)
            {
                var t = tree.Branch(path).Cast<int>().Select(i => points[i]).ToArray();
                Vector3d b = t[1] - t[0], d = t[2] - t[0], e = t[3] - t[0];
                System.Func<Vector3d, double> half = v => Vector3d.Multiply(v, v) / 2;
                var cross = new[] { Vector3d.CrossProduct(d, e), Vector3d.CrossProduct(e, b), Vector3d.CrossProduct(b, d) };
                // Circumcentre relative to t[0]: (|b|²/2 (d × e) + |d|²/2 (e × b) + |e|²/2 (b ×
                // d)) divided by b · (d × e); the casts to Point3d let the vectors be scaled and
                // summed.
                var offset = (1 / Vector3d.Multiply(b, cross[0])) * (Vector3d)((half(b) * (Point3d)cross[0]) + (half(d) * (Point3d)cross[1]) + (half(e) * (Point3d)cross[2]));
                var centre = t[0] + offset;
                // No other point may lie inside the circumsphere, allowing a relative tolerance of
                // 1e-9 on the radius.
                Assert.All(points.Except(t), p => Assert.True(p.DistanceTo(centre) > offset.Length * (1 - 1e-9)));
            }
        }

        /// <summary>
        /// A box reaching one unit past the grid [0, 2]³ on every side.
        /// </summary>
        static readonly Box Around = new Box(new BoundingBox(new[] { new Point3d(-1, -1, -1), new Point3d(3, 3, 3) }));

        [Fact]
        public void Voronoi_gives_each_point_its_cell_and_its_neighbours()
        {
            var c = Run(new GH_Component_3D_Voronoi(), Grid3(), new[] { Around });
            var cells = c.Params.Output[0].VolatileData;
            Assert.Equal(27, cells.Paths.Count);
            var middle = cells.Branch(new Grasshopper.Kernel.Data.GH_Path(0, 12)).Cast<Polyline>().ToList();
            Assert.Equal(6, middle.Count);
            Assert.All(middle, f => Assert.True(f.IsClosed && f.Count == 5));
            // The centre cell is the unit cube [0.5, 1.5]³: every corner coordinate is 0.5 or 1.5.
            Assert.All(middle.SelectMany(f => f), p => Assert.All(new[] { p.X, p.Y, p.Z }, v => Assert.True(v == 0.5 || v == 1.5)));
            var neighbours = Branch(c, 1, 12);
            // 3, 9, 11, 13, 15 and 21 are the points one step along an axis from (1, 1, 1), each
            // index lowered by one by Grid3.
            Assert.Subset(new HashSet<int>(neighbours), new HashSet<int> { 3, 9, 11, 13, 15, 21 });
        }

        [Fact]
        public void Voronoi_bounds_outer_cells_by_the_box_or_by_their_neighbours()
        {
            var points = Grid3();
            var withBox = Run(new GH_Component_3D_Voronoi(), points, new[] { Around });
            // An empty second input leaves the Voronoi without a bounding box.
            var without = Run(new GH_Component_3D_Voronoi(), points, new object[0]);
            // the corner (0, 0, 0) is the last point
            System.Func<GH_Component, double> lowest = c =>
                c.Params.Output[0].VolatileData.Branch(new Grasshopper.Kernel.Data.GH_Path(0, 26)).Cast<Polyline>().SelectMany(f => f).Min(p => p.X);
            Assert.Equal(-1, lowest(withBox), 9);
            // With the box the corner cell reaches its wall at x = -1; without it the lowest x is
            // the corner's own 0.
            Assert.Equal(0, lowest(without), 9);
        }

        [Fact]
        public void Voronoi_menu_gives_PlanktonMeshes_welded_or_not()
        {
            var c = Run(new GH_Component_3D_Voronoi(), Grid3(), new[] { Around });
            Click(c, "weld");
            // One click leaves welding off for the next PlanktonMesh output.
            Assert.False(c.GetValue("weld", false));

            Click(c, "PlanktonMesh");
            Assert.Equal("PlanktonMesh", c.Message);
            var loose = (PlanktonMesh)Out(c, 0)[12];
            Assert.Equal(6, loose.Faces.Count);
            // The unwelded cell has 30 vertices, five for each of its six faces, against the
            // cube's 8 corners once welded.
            Assert.Equal(30, loose.Vertices.Count);

            Click(c, "weld");
            // The trailing W in the message marks the welded mode.
            Assert.Equal("PlanktonMeshW", c.Message);
            var welded = (PlanktonMesh)Out(c, 0)[12];
            Assert.Equal(6, welded.Faces.Count);
            Assert.Equal(8, welded.Vertices.Count);
            // One PlanktonMesh for each of the 27 points.
            Assert.Equal(27, Out(c, 0).Count);
        }
    }
}
