using System.Collections.Generic;
using System.Linq;
using MeshEdit2000;
using Rhino.Geometry;
using SpaceStructures;
using Xunit;

namespace MeshEdit.Tests
{
    public class WeldTests
    {
        /// <summary>
        /// Far apart points on the faces z = 0 and z = 10 of the box [0, 10]³, whose centre planes pass through 5.
        /// </summary>
        static IEnumerable<Point3d> Filler(int from, int count) =>
            Enumerable.Range(from, count).Select(k => new Point3d(k % 11, k / 11 % 11, 10 * (k / 121)));

        [Fact]
        public void CloneMesh_welds_near_vertices_on_either_side_of_a_centre_plane()
        {
            // 201 distinct vertices split the root box (a leaf holds 200); A lies just above the centre plane z = 5.
            var a = new Point3d(5, 5, 5.05);
            var points = Filler(0, 199).Concat(new[] { a }).Concat(Filler(199, 1)).ToList();
            // B, further above the plane, is within welding distance of A
            points.AddRange(new[] { new Point3d(5, 5, 5.12) }.Concat(Filler(200, 2)));
            // X makes its octant the last used leaf; V lies just past that octant's side x = 5, Q further on
            points.AddRange(new[] { new Point3d(2.5, 2.5, 2.5), new Point3d(5.05, 2.5, 2.5) }.Concat(Filler(202, 1)));
            points.AddRange(new[] { new Point3d(5.12, 2.5, 2.5) }.Concat(Filler(203, 2)));

            var mesh = new Mesh();
            mesh.Vertices.AddVertices(points);
            for (int i = 0; i < points.Count; i += 3) mesh.Faces.AddFace(i, i + 1, i + 2);

            var welded = MeshEditUtil.CloneMesh(mesh, 0.1);
            Assert.Equal(points.Count - 2, welded.Vertices.Count);
            Assert.Equal(mesh.Faces.Count, welded.Faces.Count);
            Assert.Equal(199, welded.Faces.GetFace(67).A);
        }

        [Fact]
        public void A_vertex_far_outside_the_box_keeps_the_earlier_ones_findable()
        {
            var space = new ConvexSpace(0.1);
            space.AddVertex(new TreeVertex(0, 0, 0, 0));
            // the box grows several times to reach it
            space.AddVertex(new TreeVertex(1, 1000, 0, 0));
            Assert.Equal(0, space.GetNearestVertex(new Point3d(0.05, 0, 0)).Index);
            Assert.Equal(1, space.GetNearestVertex(new Point3d(1000, 0.05, 0)).Index);
        }
    }
}
