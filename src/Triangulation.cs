using System;
using System.Collections.Generic;
using System.Linq;
using MIConvexHull;

class CellAdjacency
{
    static CellAdjacency instance; //singleton

 //static constructor creates the single shared instance once
    static CellAdjacency() 
    {
        instance = new CellAdjacency();
    }

    private CellAdjacency() 
    {
    }

    public static CellAdjacency Instance => instance; //gives access to the shared instance
    /// <summary>
        /// Derives vertex to vertex links from a Delaunay tetrahedra container.
        /// </summary>
        /// <param name="triangulation">Delaunay triangulation</param>
        /// <returns>Dictionary keyed to each vertex with value equal to its connected vertices</returns>
    public Dictionary<MeshEdit.MVertex, MeshEdit.MVertex[]> VertexNeighbors(MeshEdit.ITriangulation<MeshEdit.MVertex, MeshEdit.MTetrahedron> triangulation)
    {
        var links = new Dictionary<MeshEdit.MVertex, HashSet<MeshEdit.MVertex>>();

			foreach(var cell in triangulation.Cells)
			{
				for(int a=0;a<4;a++)
				{
					HashSet<MeshEdit.MVertex> neighbours;
					if(!links.TryGetValue(cell.Vertices[a],out neighbours))
					{
						neighbours = new HashSet<MeshEdit.MVertex>();
						links[cell.Vertices[a]] = neighbours;
					}

					// add all other vertices except for a

					for(int b=0;b<4;b++)
					{
						if(a != b)
						{
							neighbours.Add(cell.Vertices[b]);
						}
					}
				}
			}

			// convert to a data structure where the vertices are arrays rather than 
			// sets.

			return links.ToDictionary(i => i.Key,i=>i.Value.ToArray());		

    }

        /// <summary>
        /// Derives vertex index links from a Delaunay triangulation and records cell membership on each vertex.
        /// </summary>
        /// <param name="triangulation">Delaunay triangulation</param>
        /// <returns>Dictionary keyed to each vertex index with the indices of its connected vertices</returns>
    public Dictionary<int, int[]> IndexNeighbors(MeshEdit.ITriangulation<MeshEdit.MVertex, MeshEdit.MTetrahedron> triangulation)
    {
        var links = new Dictionary<int, HashSet<int>>();

			int index = 0;

			// vertex indices to the indices of their neighbouring vertices
			foreach(var cell in triangulation.Cells)
			{
				for(int a=0;a<4;a++)
				{
					HashSet<int> neighbours;
					if(!links.TryGetValue(cell.Vertices[a].Index,out neighbours))
					{
						neighbours = new HashSet<int>();
						links[cell.Vertices[a].Index] = neighbours;
					}

					for(int b=0;b<4;b++)
					{
						if(a != b)
						{	

							neighbours.Add(cell.Vertices[b].Index);
						}
					}

					// record the cell membership on the vertex
					cell.Vertices[a].Cells(index);

				}

				index++;

			}

			return links.ToDictionary(i => i.Key,i=>i.Value.ToArray());
    }
        /// <summary>
        /// Derives point to point links within the facets of a MCell3d.
        /// </summary>
        /// <param name="cell">MCell3d container</param>
        /// <returns>Dictionary keyed to each facet point with a value of the other points of its facets</returns>
    public Dictionary<Rhino.Geometry.Point3d, Rhino.Geometry.Point3d[]> PointNeighbors(MeshEdit.MCell3d cell)
    {
        var links = new Dictionary<Rhino.Geometry.Point3d, HashSet<Rhino.Geometry.Point3d>>();
			var indexLinks = new Dictionary<int, HashSet<int>>();

			foreach(var facet in cell.Facets)
			{
				double deviation = 0.0;

				double tolerance = Math.Max(cell.Tolerance * 0.1,1e-10);

				facet.CleanUp(tolerance, ref deviation);

				for(int a = 0; a < facet.Count - 1;a++)
				{
					System.Collections.Generic.HashSet<Rhino.Geometry.Point3d> pointSet;
					if(!links.TryGetValue(facet[a],out pointSet))
					{
						pointSet = new System.Collections.Generic.HashSet<Rhino.Geometry.Point3d>();
						links[facet[a]] = pointSet;
					}
					System.Collections.Generic.HashSet<int> indexSet;
					if(!indexLinks.TryGetValue(a,out indexSet))
					{
						indexSet = new System.Collections.Generic.HashSet<int>();
						indexLinks[a] = indexSet;
					}
					for(int b = 0;b < facet.Count - 1; b = b + 1)
					{
						if(a != b)
						{
							pointSet.Add(facet[b]);
							indexSet.Add(b);
						}
					}
				}
			}

			return links.ToDictionary(i => i.Key,i=>i.Value.ToArray());
    }

}
namespace MeshEdit{
    public class MTetrahedron : TriangulationCell<MVertex, MTetrahedron>
    {
        public Rhino.Geometry.Point3d GetPosition(int i)
        {
						return Vertices[i].ToPoint3d();
				}

				private void AddOrientedFace(int a, int b, int c, Rhino.Geometry.Vector3d center,List<int> indices)
				{
					var edge1 = GetPosition(b) - GetPosition(a);
					var edge2 = GetPosition(c) - GetPosition(b);
					var normal = Rhino.Geometry.Vector3d.CrossProduct(edge1,edge2);
					double offset,side;
					offset = -Rhino.Geometry.Vector3d.Multiply(normal,center);
					side = Rhino.Geometry.Vector3d.Multiply(normal,(Rhino.Geometry.Vector3d)GetPosition(a)) + offset;

					if(side <= 0)
					{
						indices.Add(c);
						indices.Add(b);
						indices.Add(a);
					}
					else
					{
						indices.Add(a);
						indices.Add(b);
						indices.Add(c);
					}
				}

				public System.Collections.Generic.List<Rhino.Geometry.Point3d> VertexList()
				{
					var list = new System.Collections.Generic.List<Rhino.Geometry.Point3d>(Enumerable.Range(0,4).Select(i => GetPosition(i)));

					return list; 
				}

				public Rhino.Geometry.Mesh CreateTet()
				{
					var mesh = new Rhino.Geometry.Mesh();

					var vertices = mesh.Vertices;
					var points = from index in Enumerable.Range(0,4) select GetPosition(index);

					vertices.AddVertices(points);

					var center = Rhino.Geometry.Point3d.Origin;
					int count = 0;
					for(int v = 0;v < 4;v++)
					{
						center = center + (Rhino.Geometry.Point3d)mesh.Vertices[v];
						count++;
					}

					if(count != 0)
					{
						center = center / count;
					}

					var faceIndices = new List<int>();


					AddOrientedFace(0,1,2,(Rhino.Geometry.Vector3d)center,faceIndices);
					mesh.Faces.AddFace(faceIndices[0],faceIndices[1],faceIndices[2]);

					AddOrientedFace(0,1,3,(Rhino.Geometry.Vector3d)center,faceIndices);
					mesh.Faces.AddFace(faceIndices[3],faceIndices[4],faceIndices[5]);

					AddOrientedFace(0,2,3,(Rhino.Geometry.Vector3d)center,faceIndices);
					mesh.Faces.AddFace(faceIndices[6],faceIndices[7],faceIndices[8]);
					
					AddOrientedFace(1,2,3,(Rhino.Geometry.Vector3d)center,faceIndices);
					mesh.Faces.AddFace(faceIndices[9],faceIndices[10],faceIndices[11]);

					return mesh;
				}

				public Plankton.PlanktonMesh CreateTetP()
				{
					var mesh = new Plankton.PlanktonMesh();

					var points = new List<Rhino.Geometry.Point3d>(Enumerable.Range(0,4).Select(i => GetPosition(i)));

					Rhino.Geometry.Point3d center = Rhino.Geometry.Point3d.Origin;

					int count = 0;
					for(int v = 0;v < 4 ; v++)
					{
						center = center + points[v];
						count++;
					}

					if(count != 0)
					{
						center = center / count;
					}
					
					foreach(var point in points)
					{
						mesh.Vertices.Add(point.X,point.Y,point.Z);

					}	

					var faceIndices = new List<int>();


						AddOrientedFace(0,1,2,(Rhino.Geometry.Vector3d)center,faceIndices);
						mesh.Faces.AddFace(faceIndices[0],faceIndices[1],faceIndices[2]);

						AddOrientedFace(0,1,3,(Rhino.Geometry.Vector3d)center,faceIndices);
						mesh.Faces.AddFace(faceIndices[3],faceIndices[4],faceIndices[5]);

						AddOrientedFace(0,2,3,(Rhino.Geometry.Vector3d)center,faceIndices);
						mesh.Faces.AddFace(faceIndices[6],faceIndices[7],faceIndices[8]);
						
						AddOrientedFace(1,2,3,(Rhino.Geometry.Vector3d)center,faceIndices);
						mesh.Faces.AddFace(faceIndices[9],faceIndices[10],faceIndices[11]);

					return mesh;
				}
    }
}
namespace MeshEdit{
    /// <summary>
    /// Simple Vertex Implementation
    /// </summary>
    public class MVertex : IVertex
    {

        /// <summary>
        /// Vertex x,y and z coordinates.
        /// </summary>
        private double[] position;

        /// <summary>
        /// Index in source array.
        /// </summary>
        private int index;

				/// <summary>
				/// Cell membership of the current vertex.
				/// </summary>
				private List<int> cellMap = new List<int>();

        /// <summary>
        /// Constructs a Vertex from an array of values
        /// </summary>
        /// <param name="x">x position</param>
        /// <param name="y"> y position</param>
        public MVertex(double x, double y)
        {
            this.Position = new double[] { x, y };
        }

        /// <summary>
        /// Constructs a Vertex from an array of values
        /// </summary>
        /// <param name="x">the position</param>
        public MVertex(double x, double y, double z)
        {
            this.Position = new double[] { x, y, z };
        }

				public MVertex(int i)
				{
					this.Index = i;
				}

				/// <summary>
				/// Updates cell map. Helper for derivation of triangulation vertex links.
				/// </summary>
				/// <param name="i">Tetra index.</param>
				/// <returns>List of vertex cell indexes.</returns>
				public List<int> Cells(int i)
				{
					cellMap.Add(i);
					return cellMap;
				}

        /// <summary>
        /// Converts position into 2d point
        /// </summary>
        public Rhino.Geometry.Point2d ToPoint2d()
        {
            return new Rhino.Geometry.Point2d(this.Position[0], this.Position[1]);
        }



        /// <summary>
        /// Converts position into 3d point
        /// </summary>
        /// <returns>Read parameter as a point</returns>
        public Rhino.Geometry.Point3d ToPoint3d()
        {
            return new Rhino.Geometry.Point3d(this.Position[0], this.Position[1], this.Position[2]);
        }

        /// <summary>
        /// Converts position into 3d point
        /// </summary>
        public Rhino.Geometry.Point3f ToPoint3f()
        {
            return new Rhino.Geometry.Point3f((float)this.Position[0], (float)this.Position[1], (float)this.Position[2]);
        }

        /// <summary>
        /// Gets or sets the x,y and z coordinates of the Vertex.
        /// </summary>
        public double[] Position
        {
            get { return this.position; }
            set { this.position = value; }
        }

        /// <summary>
        /// Gets or sets the index of the Vertex in the original array.
        /// </summary>
        public int Index
        {
            get { return this.index; }
            set { this.index = value; }
        }

				/// <summary>
				/// Cells which this vertex exists in.
				/// </summary>
				public List<int> CellMap
				{
					get
					{
						return this.cellMap; 
					}
					
					private set{}

				}

    }

}
namespace MeshEdit{
    /// <summary>
    /// DelaunayTriangulation is a subdivision of a space into tetrahedra.
    /// </summary>
    /// <typeparam name="TVertex">Vertex Type</typeparam>
    /// <typeparam name="TCell">Tetrahedron Cell Type</typeparam>
    public class DelaunayTriangulation<TVertex, TCell> : ITriangulation<TVertex, TCell>
        where TVertex : IVertex
        where TCell : TriangulationCell<TVertex, TCell>, new()
    {

        #region Constructors
        /// <summary>
        /// Constructs an empty triangulation object
        /// </summary>
        private DelaunayTriangulation()
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// All triangulation tetra container.
        /// </summary>
        public IEnumerable<TCell> Cells { get; private set; }


        #endregion

        #region Statics
        /// <summary>
        /// Creates a DelaunayTriangulation instance.
        /// </summary>
        /// <param name="data">vertices</param>
        /// <returns>Triangulation of the given vertices</returns>
        public static DelaunayTriangulation<TVertex, TCell> Create(IList<TVertex> data)
        {
            if (data == null)
                throw new ArgumentNullException("data");


			if(data.Count == 0)
			{
				  return new DelaunayTriangulation<TVertex, TCell>()
								{
										Cells = new TCell[0]
								};
			}
						

            var tetras = DelaunayComputation.CreateCells<TVertex, TCell>(data);

            return new DelaunayTriangulation<TVertex, TCell>()
            {
                Cells = tetras
            };
        }
        #endregion


    }

}
namespace MeshEdit{
    /// <summary>
    /// A triangulation: its cells.
    /// </summary>
    public interface ITriangulation<TVertex, TCell>
        where TVertex : IVertex
        where TCell : TriangulationCell<TVertex, TCell>
    {
        IEnumerable<TCell> Cells { get; }
    }

    /// <summary>
    /// A cell of a triangulation: a face of the lifted convex hull.
    /// </summary>
    public abstract class TriangulationCell<TVertex, TCell> : ConvexFace<TVertex, TCell>
        where TVertex : IVertex
        where TCell : ConvexFace<TVertex, TCell>
    {
    }

    /// <summary>
    /// Delaunay computation behind DelaunayTriangulation.Create.
    /// </summary>
    internal static class DelaunayComputation
    {
        /// <summary>
        /// A vertex lifted onto the paraboloid: (x, y, z, x²+y²+z²).
        /// </summary>
        class Lifted : IVertex
        {
            public double[] Position { get; set; }
            public int Source;
        }

        /// <summary>
        /// The Delaunay tetrahedra of 3D points: the faces of the 4D hull of the lifted points whose outward normal
        /// points down. The cloud is moved and scaled into a unit box first, for precision.
        /// </summary>
        /// <param name="data">vertices</param>
        /// <returns>New cells whose Vertices are the given vertex objects</returns>
        internal static IEnumerable<TCell> CreateCells<TVertex, TCell>(IList<TVertex> data)
            where TVertex : IVertex
            where TCell : TriangulationCell<TVertex, TCell>, new()
        {
            const double tolerance = 1e-10;
            var min = Enumerable.Range(0, 3).Select(k => data.Min(v => v.Position[k])).ToArray();
            double size = Enumerable.Range(0, 3).Max(k => data.Max(v => v.Position[k]) - min[k]);
            if (size == 0) size = 1;

            var lifted = data.Select((v, i) =>
            {
                var q = Enumerable.Range(0, 3).Select(k => (v.Position[k] - min[k]) / size).ToList();
                q.Add(q.Sum(x => x * x));
                return new Lifted { Position = q.ToArray(), Source = i };
            }).ToList();

            var hull = ConvexHull.Create(lifted, tolerance);
            return hull.Faces.Where(f => f.Normal[3] < -tolerance)
                .Select(f => new TCell { Vertices = f.Vertices.Select(v => data[v.Source]).ToArray() })
                .ToList();
        }
    }

}
namespace MeshEdit{
    public class DefaultTriangulationCell<TVertex> : TriangulationCell<TVertex, DefaultTriangulationCell<TVertex>> where TVertex : IVertex
    {
    }

}
namespace MeshEdit{
    /// <summary>
    /// Edge to be used for constructing of VoronoiMesh adjacency lists
    /// </summary>
    public class VoronoiEdge<TVertex, TCell> where TVertex : IVertex where TCell : TriangulationCell<TVertex, TCell>
    {

        /// <summary>
        /// Constructs an empty object.
        /// </summary>
        public VoronoiEdge()
        {

        }

        /// <summary>
        /// Constructs a Voronoi edge using supplied source and target.
        /// </summary>
        /// <param name="source">First point belonging to the new edge.</param>
        /// <param name="target">Second point belonging to the new edge.</param>
        public VoronoiEdge(TCell source, TCell target)
        {
            this.Source = source;
            this.Target = target;
        }

        /// <summary>
        /// Gets the source cell.
        /// </summary>
        public TCell Source { get; internal set; }

        /// <summary>
        /// Gets the target cell.
        /// </summary>
        public TCell Target { get; internal set; }

        #region Helper Methods

        public override bool Equals(object obj)
        {
            var edge = obj as VoronoiEdge<TVertex, TCell>;

            if (edge == null)
                return false;

            if (ReferenceEquals(this, edge))
                return true;

            if (this.Source == edge.Source && this.Target == edge.Target)
                return true;

            if (this.Source == edge.Target)
                return (this.Target == edge.Source);

            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashcode = 23;
                hashcode = (hashcode * 31) + Source.GetHashCode();
                return (hashcode * 31) + Target.GetHashCode();
            }
        }
        #endregion
    }

}
