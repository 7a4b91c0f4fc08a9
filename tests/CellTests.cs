/*
 * Checks one convex cell, seeded at (1, 1, 1) inside the box [0, 2]³, as a neighbour point, a
 * point list and a plane cut it down, and what it converts to afterwards.
 */
using System.Linq;
using Rhino.Geometry;
using Xunit;

namespace MeshEdit.Tests
{
    public class CellTests
    {
        /// <summary>The box [0, 2]³ around the seed (1, 1, 1).</summary>
        static MCell3d Cell() => new MCell3d(new Point3d(1, 1, 1), new Box(new BoundingBox(new[] { new Point3d(0, 0, 0), new Point3d(2, 2, 2) })));

        [Fact]
        public void A_cell_cut_from_a_box_gives_facet_curves_a_closed_brep_and_point_neighbours()
        {
            var cell = Cell();
            // The bisector of the seed and (2, 1, 1) is the plane x = 1.5, so the cut leaves [0,
            // 1.5] × [0, 2] × [0, 2].
            cell.Slice(new Point3d(2, 1, 1));
            Assert.Equal(1.5, cell.Facets.SelectMany(f => f).Max(p => p.X), 9);
            var curves = cell.ToFacetCrv();
            Assert.Equal(6, curves.Length);
            // Each face is a closed quadrilateral, its first corner repeated as a fifth point.
            Assert.All(curves, c => Assert.Equal(5, c.PointCount));

            var brep = cell.ToBrep();
            Assert.Equal(6, brep.Faces.Count);
            Assert.True(brep.IsSolid);

            var neighbours = CellAdjacency.Instance.PointNeighbors(cell);
            Assert.Equal(8, neighbours.Count);
            Assert.All(neighbours.Values, v => Assert.Equal(6, v.Length));
        }

        [Fact]
        public void Slice_keeps_the_seeds_side_and_drops_a_cell_wholly_on_the_other()
        {
            var cell = Cell();
            // Only (2, 1, 1) changes the cell: the bisector for (10, 1, 1) is x = 5.5, outside it,
            // and the third point is the seed itself.
            cell.Slice(new[] { new Point3d(2, 1, 1), new Point3d(10, 1, 1), new Point3d(1, 1, 1) });
            Assert.Equal(6, cell.Facets.Count);
            Assert.Equal(1.5, cell.Facets.SelectMany(f => f).Max(p => p.X), 9);
            Assert.Equal(0, cell.Facets.SelectMany(f => f).Min(p => p.X), 9);
            Assert.Equal(5, cell.BoundaryCount);

            // The cell lies at x ≤ 1.5, on the side away from this plane's +x normal, so the test
            // expects all of it to go.
            cell.Slice(new Plane(new Point3d(5, 0, 0), new Vector3d(1, 0, 0)));
            Assert.Empty(cell.Facets);
            Assert.Null(cell.ToFacetCrv());
            Assert.Null(cell.ToBrep());
        }
    }
}
