using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Xunit;
using static MeshEdit.Tests.Host;

namespace MeshEdit.Tests
{
    public class MeshJobsTests
    {
        static List<Point3d> Grid(int n, int m) =>
            (from i in Enumerable.Range(0, n) from j in Enumerable.Range(0, m) select new Point3d(i, j, 0)).ToList();

        [Fact]
        public void FromPoints_builds_a_quad_per_grid_cell()
        {
            var c = Run(new GH_Component_MeshFromPoints(), Grid(3, 4), new[] { 3 }, new[] { 4 });
            var mesh = Out<Mesh>(c, 0);
            Assert.Equal(12, mesh.Vertices.Count);
            Assert.Equal(6, mesh.Faces.Count);
            var f = mesh.Faces.GetFace(0);
            Assert.Equal(new[] { 0, 4, 5, 1 }, new[] { f.A, f.B, f.C, f.D });
        }
    }
}
