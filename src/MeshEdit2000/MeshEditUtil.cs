/*
 * Welds mesh vertices. CloneMesh copies a RhinoCommon mesh, merging each vertex into an earlier
 * kept vertex that lies closer than the welding distance, then rebuilds the faces on the merged
 * indices. The lookup runs through ConvexSpace, which owns an octree of OcTree nodes holding
 * TreeVertex entries; every node reads the welding distance and node capacity from that shared
 * ConvexSpace. Each input vertex is first searched with GetNearestVertex and added with AddVertex
 * only when nothing matches, so a vertex is compared only with vertices kept before it. Full
 * leaves split into eight children, and the root grows outward by wrapping itself in larger
 * parents when a vertex lands outside it; ConvexSpace.lastNode records the leaf that last took a
 * vertex, so search and insertion can try it before descending from the root.
 */
using Rhino.Geometry;
using SpaceStructures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace MeshEdit2000
{
    /// <summary>
    /// Holds the mesh welding routine and keeps no state of its own.
    /// </summary>
    internal class MeshEditUtil
    {
        /// <summary>
        /// Returns a copy of _mesh in which each vertex closer than _weldingDistance to an earlier
        /// kept vertex is merged into it. Vertices are visited in input order, so the first of a
        /// close group survives with its position and, when colours exist, its colour; faces are
        /// then rebuilt on the surviving indices. For example, with a distance of 0.01 and vertices
        /// (0,0,0), (1,0,0) and (0.005,0,0), the third lies 0.005 from the first, so the index map
        /// becomes [0,1,0] and the new mesh has two vertices.
        /// </summary>
        internal static Mesh CloneMesh(Mesh _mesh, double _weldingDistance)
        {
            // The box sizes the tree's root up front, so input vertices fall inside it without
            // growth; if the box is not valid, ConvexSpace leaves its root null and the first
            // AddVertex builds one around that vertex.
            BoundingBox bBox = _mesh.GetBoundingBox(false);
            Mesh newMesh = new Mesh();
            // Maps each input vertex index to the index of the vertex it became in newMesh; the
            // face loop reads it for every corner, so every entry is set before any face is
            // copied.
            int[] vNewIndex = new int[_mesh.Vertices.Count];
            int[] newColorIndex = new int[_mesh.VertexColors.Count];

            // The tree holds only kept vertices, each tagged with its index in newMesh.
            ConvexSpace MTree = new ConvexSpace(_weldingDistance, bBox);

            #region Vertices

            // Number of vertices kept so far; it always equals newMesh.Vertices.Count, so it is
            // the index the next kept vertex receives.
            int vCount = 0;
            // Both branches weld the same way; this one also copies colours so that
            // newMesh.VertexColors stays parallel to newMesh.Vertices.
            if (_mesh.VertexColors.Count > 0)
            {
                for (int i = 0; i < _mesh.Vertices.Count; i++)
                {
                    Point3f v = _mesh.Vertices[i];
                    // Colours are read at the vertex's own index, so the colour list has to be at
                    // least as long as the vertex list.
                    Color c = _mesh.VertexColors[i];

                    // Finds the first kept vertex lying strictly closer than the welding distance;
                    // the colour is passed but takes no part in the match, so two close vertices
                    // of different colours still merge.
                    var o = MTree.GetNearestVertex(v, c);

                    if (o == null)
                    {
                        // Vertex, colour and tree entry are added together, so all three share
                        // index vCount.
                        newMesh.Vertices.Add(v);
                        newMesh.VertexColors.Add(c);

                        // The entry's Index has to equal the vertex's position in newMesh, because
                        // a later match copies o.Index straight into vNewIndex.
                        MTree.AddVertex(new TreeVertex(vCount, v.X, v.Y, v.Z));


                        vNewIndex[i] = vCount;
                        newColorIndex[i] = vCount;

                        vCount++;
                    }
                    else
                    {
                        // Merged: this input vertex now points at the earlier kept vertex, whose
                        // position and colour stand for both, and nothing is added to newMesh or
                        // the tree.
                        vNewIndex[i] = o.Index;
                        newColorIndex[i] = o.Index;
                    }
                }
            }
            else
            {
                // Without colours only positions are copied; the welding steps are those of the
                // branch above.
                for (int i = 0; i < _mesh.Vertices.Count; i++)
                {
                    Point3f v = _mesh.Vertices[i];

                    var o = MTree.GetNearestVertex(v);

                    if (o == null)
                    {
                        newMesh.Vertices.Add(v);

                        MTree.AddVertex(new TreeVertex(vCount, v.X, v.Y, v.Z));


                        vNewIndex[i] = vCount;

                        vCount++;
                    }
                    else
                    {
                        vNewIndex[i] = o.Index;
                    }
                }

            }

            #endregion

            #region Faces

            // Faces are copied in input order with each corner replaced through vNewIndex.
            for (int f = 0; f < _mesh.Faces.Count; f++)
            {
                MeshFace mFace = _mesh.Faces.GetFace(f);
                // Faces that fail IsValid are left out of the copy.
                if (mFace.IsValid())
                {
                    // Welded corners can map to the same new index, so a face may come out with
                    // repeated indices.
                    int indexA = vNewIndex[mFace.A];
                    int indexB = vNewIndex[mFace.B];
                    int indexC = vNewIndex[mFace.C];

                    // A triangle stores C in D as well, so D is read and remapped only for quads.
                    if (mFace.IsTriangle)
                    {
                        newMesh.Faces.AddFace(indexA, indexB, indexC);
                    }
                    else
                    {
                        int indexD = vNewIndex[mFace.D];

                        newMesh.Faces.AddFace(indexA, indexB, indexC, indexD);
                    }
                }
            }
            #endregion



            // Compact removes unreferenced elements and shrinks the arrays before the mesh is
            // returned.
            newMesh.Compact();
            return newMesh;
        }
    }
}

namespace SpaceStructures
{
    #region Oct tree

    #region ConvexSpace
    /// <summary>
    /// Owns the octree used for welding and the settings every node reads: weldingDistance bounds
    /// matches and widens node boxes in Contains, and NodeCapacity sets when a leaf splits. Callers
    /// search with GetNearestVertex and insert with AddVertex, which creates or enlarges the root
    /// as needed, so vertices may lie anywhere. lastNode is written by OcTree.Add and read here as
    /// a first guess by both calls.
    /// </summary>
    internal class ConvexSpace
    {
        /// <summary>
        /// Strict match radius: a vertex matches only when its squared distance is below this value
        /// squared, so a distance of 0 matches nothing, not even a coincident point.
        /// </summary>
        internal double weldingDistance;
        /// <summary>
        /// Null until a valid box is given or the first vertex is added; replaced by a larger
        /// parent each time AddVertex grows the tree.
        /// </summary>
        protected OcTree root;
        /// <summary>
        /// Last node whose leaf list accepted a vertex; it may have split since, in which case its
        /// Add and GetNearest route through its children.
        /// </summary>
        internal OcTree lastNode;
        /// <summary>
        /// A leaf keeps up to this many vertices; with 200, the 201st vertex makes it subdivide.
        /// </summary>
        internal int NodeCapacity = 200;
        /// <summary>
        /// Half the side of the cube built around the first vertex when no root exists: a vertex at
        /// (1,2,3) gives a root spanning -49 to 51 in x, -48 to 52 in y and -47 to 53 in z.
        /// </summary>
        protected double offset = 50;

        /// <summary>
        /// Leaves root null, so the first AddVertex builds it around that vertex.
        /// </summary>
        public ConvexSpace(double _weldingDistance)
        {
            weldingDistance = _weldingDistance;
        }

        /// <summary>
        /// A valid box becomes the starting root; an invalid one leaves root null as in the other
        /// constructor.
        /// </summary>
        public ConvexSpace(double _weldingDistance, BoundingBox _box)
        {
            weldingDistance = _weldingDistance;

            if (_box.IsValid)
            {
                root = new OcTree(_box.Min.X, _box.Max.X, _box.Min.Y, _box.Max.Y, _box.Min.Z, _box.Max.Z, this);
            }
        }

        //search
        internal TreeVertex GetNearestVertex(Point3d pV)
        {
            // Returns the first kept vertex strictly within weldingDistance of pV, or null when
            // there is none or no root yet. The node in lastNode is searched first when pV lies
            // within its box widened by weldingDistance; a hit there is returned, otherwise the
            // whole tree is searched from root, so a miss costs both searches.
            double _x = pV.X;
            double _y = pV.Y;
            double _z = pV.Z;

            if (root == null)
            {
                return null;
            }

            if (lastNode != null)
            {
                if (lastNode.Contains(_x, _y, _z))
                {
                    TreeVertex found = lastNode.GetNearest(_x, _y, _z);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            // The search from root covers matches stored in neighbouring nodes, which a search
            // inside lastNode cannot reach.
            return root.GetNearest(_x, _y, _z);
        }

        internal TreeVertex GetNearestVertex(Point3f pV)
        {
            // Same search as the Point3d overload, for the single-precision points a Rhino mesh
            // stores.
            double _x = pV.X;
            double _y = pV.Y;
            double _z = pV.Z;

            if (root == null)
            {
                return null;
            }

            if (lastNode != null)
            {
                if (lastNode.Contains(_x, _y, _z))
                {
                    TreeVertex found = lastNode.GetNearest(_x, _y, _z);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return root.GetNearest(_x, _y, _z);
        }

        internal TreeVertex GetNearestVertex(Point3f pV, Color c)
        {
            // Same search again; c is accepted but not read, so the result depends on position
            // alone.
            double _x = pV.X;
            double _y = pV.Y;
            double _z = pV.Z;

            if (root == null)
            {
                return null;
            }

            if (lastNode != null)
            {
                if (lastNode.Contains(_x, _y, _z))
                {
                    TreeVertex found = lastNode.GetNearest(_x, _y, _z);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return root.GetNearest(_x, _y, _z);
        }

        /// <summary>
        /// Inserts v, first growing the tree while v lies outside the root's box widened by
        /// weldingDistance. It does not look for nearby vertices; CloneMesh calls GetNearestVertex
        /// before it. A leaf ignores a vertex whose Index it already holds, so indices are expected
        /// to be unique.
        /// </summary>
        internal void AddVertex(TreeVertex v)
        {
            double _x = v.X;
            double _y = v.Y;
            double _z = v.Z;

            // No root yet: a cube of side 2*offset is centred on v, which becomes its first leaf
            // entry.
            if (root == null)
            {
                root = new OcTree(
                    _x - offset,
                    _x + offset,
                    _y - offset,
                    _y + offset,
                    _z - offset,
                    _z + offset,
                    this);
                root.Add(v);
                return;
            }

            // Only a vertex inside the last leaf's own box goes there: one within the welding margin
            // outside it belongs to a neighbour, where a search from root looks for it.
            if (lastNode != null && lastNode.DistanceSquared(_x, _y, _z) == 0)
            {
                lastNode.Add(v);
                return;
            }

            // root.Contains includes the welding margin, so a vertex up to weldingDistance outside
            // the root is added without growth.
            if (root.Contains(_x, _y, _z))
            {
                root.Add(v);
                return;
            }

            // Each pass wraps root in a parent that extends it by hw toward v on every axis, and
            // repeats until v is inside. For a root spanning -50 to 50 on all axes and v at
            // x=1000, y=z=0, the x span goes to -50..150, -50..350, -50..750 and -50..1550, so
            // four parents are added.
            while (!root.Contains(_x, _y, _z))
            {
                // hw is the root's x extent and is added on y and z as well, so all three axes
                // grow by the same amount and a cubic root stays cubic.
                double hw = root.x1 - root.x0;
                OcTree newParentNode;

                // Axes are checked in z, y, x order. On each, a v below the low face, or no more
                // than weldingDistance above it, extends the parent downward on that axis;
                // otherwise it extends upward, which is also the default when v already lies
                // within that axis. With z from -50 to 50 and a distance of 0.1, z=-49.95 counts
                // as low, so the parent spans -150 to 50.
                if (_z <= root.z0 || _z - root.z0 <= weldingDistance)
                {
                    if (_y <= root.y0 || _y - root.y0 <= weldingDistance)
                    {
                        if (_x <= root.x0 || _x - root.x0 <= weldingDistance)
                        {
                            newParentNode = new OcTree(
                                root.x0 - hw,
                                root.x1,
                                root.y0 - hw,
                                root.y1,
                                root.z0 - hw,
                                root.z1,
                                this);
                            // The old root is the high-x, high-y, high-z octant of the new parent,
                            // whose centre falls on the old root's low corner; that is the slot
                            // Add fills as child8, so later Add, GetNearest and Remove calls
                            // descend into it.
                            newParentNode.child8 = root;
                        }
                        else
                        {
                            newParentNode = new OcTree(
                                root.x0,
                                root.x1 + hw,
                                root.y0 - hw,
                                root.y1,
                                root.z0 - hw,
                                root.z1,
                                this);
                            // Here the old root is the low-x, high-y, high-z octant, which Add
                            // fills as child7.
                            newParentNode.child7 = root;
                        }
                    }
                    else if (_x <= root.x0 || _x - root.x0 <= weldingDistance)
                    {
                        newParentNode = new OcTree(
                            root.x0 - hw,
                            root.x1,
                            root.y0,
                            root.y1 + hw,
                            root.z0 - hw,
                            root.z1,
                            this);
                        // The old root is the high-x, low-y, high-z octant, Add's child6.
                        newParentNode.child6 = root;
                    }
                    else
                    {
                        newParentNode = new OcTree(
                            root.x0,
                            root.x1 + hw,
                            root.y0,
                            root.y1 + hw,
                            root.z0 - hw,
                            root.z1,
                            this);
                        // The old root is the low corner in x and y within the high z half, Add's
                        // child5.
                        newParentNode.child5 = root;
                    }
                }
                else if (_z > root.z1)
                {
                    if (_y <= root.y0 || _y - root.y0 <= weldingDistance)
                    {
                        if (_x <= root.x0 || _x - root.x0 <= weldingDistance)
                        {
                            newParentNode = new OcTree(
                                root.x0 - hw,
                                root.x1,
                                root.y0 - hw,
                                root.y1,
                                root.z0,
                                root.z1 + hw,
                                this);
                            // Growing upward in z puts the old root in the low z half, so these
                            // cases use child1 to child4 by the same rule.
                            newParentNode.child4 = root;
                        }
                        else
                        {
                            newParentNode = new OcTree(
                                root.x0,
                                root.x1 + hw,
                                root.y0 - hw,
                                root.y1,
                                root.z0,
                                root.z1 + hw,
                                this);
                            newParentNode.child3 = root;
                        }
                    }
                    else if (_x <= root.x0 || _x - root.x0 <= weldingDistance)
                    {
                        newParentNode = new OcTree(
                            root.x0 - hw,
                            root.x1,
                            root.y0,
                            root.y1 + hw,
                            root.z0,
                            root.z1 + hw,
                            this);
                        newParentNode.child2 = root;
                    }
                    else
                    {
                        newParentNode = new OcTree(
                            root.x0,
                            root.x1 + hw,
                            root.y0,
                            root.y1 + hw,
                            root.z0,
                            root.z1 + hw,
                            this);
                        newParentNode.child1 = root;
                    }
                }
                else if (_y <= root.y0 || _y - root.y0 <= weldingDistance)
                {
                    // v is within the z range here, so z grows upward by default and the old root
                    // again takes one of child1 to child4.
                    if (_x <= root.x0 || _x - root.x0 <= weldingDistance)
                    {
                        newParentNode = new OcTree(
                            root.x0 - hw,
                            root.x1,
                            root.y0 - hw,
                            root.y1,
                            root.z0,
                            root.z1 + hw,
                            this);
                        newParentNode.child4 = root;
                    }
                    else
                    {
                        newParentNode = new OcTree(
                            root.x0,
                            root.x1 + hw,
                            root.y0 - hw,
                            root.y1,
                            root.z0,
                            root.z1 + hw,
                            this);
                        newParentNode.child3 = root;
                    }
                }
                else if (_y > root.y1)
                {
                    if (_x <= root.x0 || _x - root.x0 <= weldingDistance)
                    {
                        newParentNode = new OcTree(
                            root.x0 - hw,
                            root.x1,
                            root.y0,
                            root.y1 + hw,
                            root.z0,
                            root.z1 + hw,
                            this);
                        newParentNode.child2 = root;
                    }
                    else
                    {
                        newParentNode = new OcTree(
                            root.x0,
                            root.x1 + hw,
                            root.y0,
                            root.y1 + hw,
                            root.z0,
                            root.z1 + hw,
                            this);
                        newParentNode.child1 = root;
                    }
                }
                else if (_x <= root.x0 || _x - root.x0 <= weldingDistance)
                {
                    // Both z and y are in range, so only x picks a side; y and z grow upward.
                    newParentNode = new OcTree(
                        root.x0 - hw,
                        root.x1,
                        root.y0,
                        root.y1 + hw,
                        root.z0,
                        root.z1 + hw,
                        this);
                    newParentNode.child2 = root;
                }
                else
                {
                    // Reached when v lies beyond the high x face with y and z in range; the old
                    // root becomes child1, the low corner.
                    newParentNode = new OcTree(
                        root.x0,
                        root.x1 + hw,
                        root.y0,
                        root.y1 + hw,
                        root.z0,
                        root.z1 + hw,
                        this);
                    newParentNode.child1 = root;
                }

                // Every new parent holds the old root as a child, so each level is divided.
                newParentNode.isDivided = true;
                root = newParentNode;
            }

            // We are now guaranteed to be within the root box.
            root.Add(v);
        }
    }
    #endregion

    #region TreeVertex
    /// <summary>
    /// A kept vertex: Index is its position in newMesh in CloneMesh, and the coordinates are
    /// doubles taken from the single-precision mesh point.
    /// </summary>
    internal class TreeVertex
    {
        internal int Index { get; set; }
        internal double X { get; set; }
        internal double Y { get; set; }
        internal double Z { get; set; }

        internal TreeVertex(int _index, double _x, double _y, double _z)
        {
            Index = _index;
            X = _x;
            Y = _y;
            Z = _z;
        }
    }
    #endregion

    #region OctTreeClass
    /// <summary>
    /// One box of the octree. A node is either a leaf, holding vertices in leaf, or divided,
    /// holding them only through up to eight children that each cover one octant of its box split
    /// at the centre. Children are created only when a vertex falls in their octant, so any of them
    /// may be null. The welding distance and capacity come from the shared ConvexSpace.
    /// </summary>
    internal class OcTree
    {
        /// <summary>
        /// Octant numbering used by Add and Subdivide: 1 low x low y, 2 high x low y, 3 low x high
        /// y, 4 high x high y, all in low z; 5 to 8 repeat that order in high z. Low means at or
        /// below the centre.
        /// </summary>
        internal OcTree child1;
        internal OcTree child2;
        internal OcTree child3;
        internal OcTree child4;
        internal OcTree child5;
        internal OcTree child6;
        internal OcTree child7;
        internal OcTree child8;

        /// <summary>
        /// Set once the node has children; from then on leaf stays empty and Add, GetNearest and
        /// Remove route by the centre instead of scanning.
        /// </summary>
        internal bool isDivided;

        //handles to bounds of box
        internal double x0;
        internal double x1;
        internal double y0;
        internal double y1;
        internal double z0;
        internal double z1;

        //center of box
        internal double cx;
        internal double cy;
        internal double cz;

        /// <summary>
        /// Shared settings holder; Add also writes its lastNode.
        /// </summary>
        private ConvexSpace space;

        public override string ToString()
        {
            return "OcTree " + x0 + " , " + y0 + " , " + z0 + " : " + x1 + " , " + y1 + " , " + z1 + " : " + cx + " , " + cy + " , " + cz;
        }

        /// <summary>
        /// Vertices of a leaf node in insertion order; GetNearest returns the first match in this
        /// order.
        /// </summary>
        protected List<TreeVertex> leaf = new List<TreeVertex>();

        #region OctTreeConstructor
        public OcTree(double _x0, double _x1, double _y0, double _y1, double _z0, double _z1, ConvexSpace _space)
        {
            space = _space;
            child1 = null;
            child2 = null;
            child3 = null;
            child4 = null;
            child5 = null;
            child6 = null;
            child7 = null;
            child8 = null;
            x0 = _x0;
            x1 = _x1;
            y0 = _y0;
            y1 = _y1;
            z0 = _z0;
            z1 = _z1;
            // The centre is computed only here; Add, Subdivide and GetNearest split at it, so
            // changing a bound later would not move the split.
            cx = (_x0 + _x1) / 2.0;
            cy = (_y0 + _y1) / 2.0;
            cz = (_z0 + _z1) / 2.0;
        }
        #endregion

        #region Contains
        /// <summary>
        /// True when the point lies inside the box widened by weldingDistance on every side, faces
        /// included. With x from 0 to 10 and a distance of 0.5, x=10.4 passes and x=10.6 fails.
        /// </summary>
        public bool Contains(double _x, double _y, double _z)
        {
            if (_x < x0)
                if (x0 - _x > space.weldingDistance)
                    return false;
            if (_x > x1)
                if (_x - x1 > space.weldingDistance)
                    return false;
            if (_y < y0)
                if (y0 - _y > space.weldingDistance)
                    return false;
            if (_y > y1)
                if (_y - y1 > space.weldingDistance)
                    return false;
            if (_z < z0)
                if (z0 - _z > space.weldingDistance)
                    return false;
            if (_z > z1)
                if (_z - z1 > space.weldingDistance)
                    return false;
            return true;
        }
        #endregion

        #region Split
        private void Split()
        {
            this.child1 = new OcTree(this.x0, cx, this.y0, cy, this.z0, cz, space);
            this.child2 = new OcTree(cx, this.x1, this.y0, cy, this.z0, cz, space);
            this.child3 = new OcTree(cx, this.x1, cy, this.y1, this.z0, cz, space);
            this.child4 = new OcTree(this.x0, cx, cy, this.y1, this.z0, cz, space);

            this.child5 = new OcTree(this.x0, cx, this.y0, cy, cz, this.z1, space);
            this.child6 = new OcTree(cx, this.x1, this.y0, cy, cz, this.z1, space);
            this.child7 = new OcTree(cx, this.x1, cy, this.y1, cz, this.z1, space);
            this.child8 = new OcTree(this.x0, cx, cy, this.y1, cz, this.z1, space);
        }
        #endregion

        /// <summary>
        /// search for a vertex within the welding distance
        /// </summary>
        internal TreeVertex GetNearest(double _x, double _y, double _z)
        {
            // Returns the first stored vertex strictly closer than weldingDistance, not
            // necessarily the nearest one. A divided node tries, in child1 to child8 order, each
            // child whose octant widened by weldingDistance across the centre planes could reach
            // the point, and returns on the first hit.
            double weldingDistance = space.weldingDistance;

            if (isDivided)
            {
                TreeVertex found;

                // Low z children are searched when the point is at or below cz or no more than
                // weldingDistance above it; the high z test further down mirrors this, so a point
                // near the plane reaches both halves. With cz=0 and a distance of 0.1, z=0.05
                // passes both tests.
                if (_z <= cz || _z - cz <= weldingDistance)
                {
                    if (_y <= cy || _y - cy <= weldingDistance)
                    {
                        if (_x <= cx || _x - cx <= weldingDistance)
                        {
                            if (child1 != null)
                            {
                                found = child1.GetNearest(_x, _y, _z);
                                if (found != null)
                                {
                                    return found;
                                }
                            }
                        }
                        if (_x > cx || cx - _x <= weldingDistance)
                        {
                            if (child2 != null)
                            {
                                found = child2.GetNearest(_x, _y, _z);
                                if (found != null)
                                {
                                    return found;
                                }
                            }
                        }
                    }
                    if (_y > cy || cy - _y <= weldingDistance)
                    {
                        if (_x <= cx || _x - cx <= weldingDistance)
                        {
                            if (child3 != null)
                            {
                                found = child3.GetNearest(_x, _y, _z);
                                if (found != null)
                                {
                                    return found;
                                }
                            }
                        }
                        if (_x > cx || cx - _x <= weldingDistance)
                        {
                            if (child4 != null)
                            {
                                found = child4.GetNearest(_x, _y, _z);
                                if (found != null)
                                {
                                    return found;
                                }
                            }
                        }
                    }
                }
                if (_z > cz || cz - _z <= weldingDistance)
                {
                    if (_y <= cy || _y - cy <= weldingDistance)
                    {
                        if (_x <= cx || _x - cx <= weldingDistance)
                        {
                            if (child5 != null)
                            {
                                found = child5.GetNearest(_x, _y, _z);
                                if (found != null)
                                {
                                    return found;
                                }
                            }
                        }
                        if (_x > cx || cx - _x <= weldingDistance)
                        {
                            if (child6 != null)
                            {
                                found = child6.GetNearest(_x, _y, _z);
                                if (found != null)
                                {
                                    return found;
                                }
                            }
                        }
                    }
                    if (_y > cy || cy - _y <= weldingDistance)
                    {
                        if (_x <= cx || _x - cx <= weldingDistance)
                        {
                            if (child7 != null)
                            {
                                found = child7.GetNearest(_x, _y, _z);
                                if (found != null)
                                {
                                    return found;
                                }
                            }
                        }
                        if (_x > cx || cx - _x <= weldingDistance)
                        {
                            if (child8 != null)
                            {
                                return child8.GetNearest(_x, _y, _z);
                            }
                        }
                    }
                }
                return null;
            }

            // Leaf scan: the squared x gap, then x plus y, are compared before z is added, so a
            // far vertex is rejected early. The test is strict, so a vertex at exactly
            // weldingDistance does not match, and with a distance of 0 none does.
            double squaredDistance = weldingDistance * weldingDistance;
            for (int i = 0; i < leaf.Count; i++)
            {
                TreeVertex v = leaf[i];
                double dx = _x - v.X;
                dx *= dx;
                if (dx < squaredDistance)
                {
                    double dy = _y - v.Y;
                    double d = dx + dy * dy;
                    if (d < squaredDistance)
                    {
                        double dz = _z - v.Z;
                        d += dz * dz;
                        if (d < squaredDistance)
                        {
                            return leaf[i];
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Routes v down by comparing it with each centre, a tie going to the low side, and creates
        /// a missing child with its octant bounds on the way. Unlike GetNearest this uses no
        /// welding margin, so each vertex is stored in exactly one leaf.
        /// </summary>
        public void Add(TreeVertex v)
        {
            if (isDivided)
            {
                if (v.Z <= cz)
                {
                    if (v.Y <= cy)
                    {
                        if (v.X <= cx)
                        {
                            if (child1 == null)
                            {
                                child1 = new OcTree(x0, cx, y0, cy, z0, cz, space);
                            }
                            child1.Add(v);
                            return;
                        }
                        if (child2 == null)
                        {
                            child2 = new OcTree(cx, x1, y0, cy, z0, cz, space);
                        }
                        child2.Add(v);
                        return;
                    }
                    if (v.X <= cx)
                    {
                        if (child3 == null)
                        {
                            child3 = new OcTree(x0, cx, cy, y1, z0, cz, space);
                        }
                        child3.Add(v);
                        return;
                    }
                    if (child4 == null)
                    {
                        child4 = new OcTree(cx, x1, cy, y1, z0, cz, space);
                    }
                    child4.Add(v);
                    return;
                }

                if (v.Y <= cy)
                {
                    if (v.X <= cx)
                    {
                        if (child5 == null)
                        {
                            child5 = new OcTree(x0, cx, y0, cy, cz, z1, space);
                        }
                        child5.Add(v);
                        return;
                    }
                    if (child6 == null)
                    {
                        child6 = new OcTree(cx, x1, y0, cy, cz, z1, space);
                    }
                    child6.Add(v);
                    return;
                }
                if (v.X <= cx)
                {
                    if (child7 == null)
                    {
                        child7 = new OcTree(x0, cx, cy, y1, cz, z1, space);
                    }
                    child7.Add(v);
                    return;
                }
                if (child8 == null)
                {
                    child8 = new OcTree(cx, x1, cy, y1, cz, z1, space);
                }
                child8.Add(v);
                return;
            }

            // A leaf ignores a vertex whose Index it already holds and leaves lastNode unchanged.
            bool found = false;

            for (int i = 0; i < leaf.Count; i++)
            {
                if (leaf[i].Index == v.Index)
                {
                    found = true;
                    break;
                }
            }

            if (found)
            {
                return;
            }

            // Set before any split, so lastNode may name a node that is divided on return;
            // ConvexSpace only reads its bounds or calls its Add and GetNearest, which route
            // through its children.
            space.lastNode = this;

            if (leaf.Count < space.NodeCapacity)
            {
                leaf.Add(v);
                return;
            }

            // Full leaf: v is appended so it is sorted with the rest, and Subdivide reads the list
            // before it is cleared; clearing first would lose every vertex.
            leaf.Add(v);
            this.Subdivide(leaf);
            leaf.Clear();
        }

        /// <summary>
        /// Deletes the vertex with the given index from the leaf holding it and returns true, or
        /// false when none is found. The point, widened by weldingDistance, picks which children
        /// are searched, so it has to lie near where the vertex is stored. Emptied leaves and
        /// children stay in place.
        /// </summary>
        public bool Remove(long index, double _x, double _y, double _z)
        {
            double weldingDistance = space.weldingDistance;

            if (isDivided)
            {
                if (_z <= cz || _z - cz <= weldingDistance)
                {
                    if (_y <= cy || _y - cy <= weldingDistance)
                    {
                        if (_x <= cx || _x - cx <= weldingDistance)
                        {
                            if (child1 != null && child1.Remove(index, _x, _y, _z))
                            {
                                return true;
                            }
                        }
                        if (_x > cx || cx - _x <= weldingDistance)
                        {
                            if (child2 != null && child2.Remove(index, _x, _y, _z))
                            {
                                return true;
                            }
                        }
                    }
                    if (_y > cy || _y - cy <= weldingDistance)
                    {
                        if (_x <= cx || _x - cx <= weldingDistance)
                        {
                            if (child3 != null && child3.Remove(index, _x, _y, _z))
                            {
                                return true;
                            }
                        }
                        if (_x > cx || cx - _x <= weldingDistance)
                        {
                            if (child4 != null && child4.Remove(index, _x, _y, _z))
                            {
                                return true;
                            }
                        }
                    }
                }
                #region Top
                if (_z > cz || cz - _z <= weldingDistance)
                {
                    if (_y <= cy || _y - cy <= weldingDistance)
                    {
                        if (_x <= cx || _x - cx <= weldingDistance)
                        {
                            if (child5 != null && child5.Remove(index, _x, _y, _z))
                            {
                                return true;
                            }
                        }
                        if (_x > cx || cx - _x <= weldingDistance)
                        {
                            if (child6 != null && child6.Remove(index, _x, _y, _z))
                            {
                                return true;
                            }
                        }
                    }
                    if (_y > cy || cy - _y <= weldingDistance)
                    {
                        if (_x <= cx || _x - cx <= weldingDistance)
                        {
                            if (child7 != null && child7.Remove(index, _x, _y, _z))
                            {
                                return true;
                            }
                        }
                        if (_x > cx || cx - _x <= weldingDistance)
                        {
                            if (child8 != null)
                            {
                                return child8.Remove(index, _x, _y, _z);
                            }
                        }
                    }
                }
                #endregion
                return false;
            }

            // Only the first entry with this index is removed; Add keeps indices unique within a
            // leaf.
            for (int i = 0; i < leaf.Count; i++)
            {
                if (leaf[i].Index == index)
                {
                    leaf.Remove(leaf[i]);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sorts vertices into octants by their centre side alone, as Add does, so that a search
        /// with the welding margin on both sides of a centre plane finds them.
        /// </summary>
        public void Subdivide(List<TreeVertex> _leafs)
        {
            // Existing children are discarded before the vertices are placed.
            child1 = null;
            child2 = null;
            child3 = null;
            child4 = null;
            child5 = null;
            child6 = null;
            child7 = null;
            child8 = null;

            // Within capacity the node stays a leaf and takes the vertices directly; only a larger
            // list divides it.
            if (_leafs.Count <= space.NodeCapacity)
            {
                for (int i = 0; i < _leafs.Count; i++)
                {
                    leaf.Add(_leafs[i]);
                }
                return;
            }

            isDivided = true;

            List<TreeVertex> octant1 = new List<TreeVertex>();
            List<TreeVertex> octant2 = new List<TreeVertex>();
            List<TreeVertex> octant3 = new List<TreeVertex>();
            List<TreeVertex> octant4 = new List<TreeVertex>();
            List<TreeVertex> octant5 = new List<TreeVertex>();
            List<TreeVertex> octant6 = new List<TreeVertex>();
            List<TreeVertex> octant7 = new List<TreeVertex>();
            List<TreeVertex> octant8 = new List<TreeVertex>();

            // Ties at a centre go to the low side, as in Add, so later searches and adds reach the
            // same child.
            for (int i = 0; i < _leafs.Count; i++)
            {
                double _x = _leafs[i].X;
                double _y = _leafs[i].Y;
                double _z = _leafs[i].Z;
                if (_z <= cz)
                {
                    if (_y <= cy)
                    {
                        if (_x <= cx)
                        {
                            octant1.Add(_leafs[i]);
                        }
                        else
                        {
                            octant2.Add(_leafs[i]);
                        }
                    }
                    else
                    {
                        if (_x <= cx)
                        {
                            octant3.Add(_leafs[i]);
                        }
                        else
                        {
                            octant4.Add(_leafs[i]);
                        }
                    }
                }
                else
                {
                    if (_y <= cy)
                    {
                        if (_x <= cx)
                        {
                            octant5.Add(_leafs[i]);
                        }
                        else
                        {
                            octant6.Add(_leafs[i]);
                        }
                    }
                    else
                    {
                        if (_x <= cx)
                        {
                            octant7.Add(_leafs[i]);
                        }
                        else
                        {
                            octant8.Add(_leafs[i]);
                        }
                    }
                }
            }
            // Octants that receive no vertex keep a null child, which Add creates later if a
            // vertex falls there.
            if (octant1.Count > 0)
            {
                child1 = new OcTree(x0, cx, y0, cy, z0, cz, space);
                child1.Subdivide(octant1);
            }
            if (octant2.Count > 0)
            {
                child2 = new OcTree(cx, x1, y0, cy, z0, cz, space);
                child2.Subdivide(octant2);
            }
            if (octant3.Count > 0)
            {
                child3 = new OcTree(x0, cx, cy, y1, z0, cz, space);
                child3.Subdivide(octant3);
            }
            if (octant4.Count > 0)
            {
                child4 = new OcTree(cx, x1, cy, y1, z0, cz, space);
                child4.Subdivide(octant4);
            }
            if (octant5.Count > 0)
            {
                child5 = new OcTree(x0, cx, y0, cy, cz, z1, space);
                child5.Subdivide(octant5);
            }
            if (octant6.Count > 0)
            {
                child6 = new OcTree(cx, x1, y0, cy, cz, z1, space);
                child6.Subdivide(octant6);
            }
            if (octant7.Count > 0)
            {
                child7 = new OcTree(x0, cx, cy, y1, cz, z1, space);
                child7.Subdivide(octant7);
            }
            if (octant8.Count > 0)
            {
                child8 = new OcTree(cx, x1, cy, y1, cz, z1, space);
                child8.Subdivide(octant8);
            }
        }

        public double MaxDistance(double _x, double _y, double _z)
        {
            return Math.Sqrt(MaxDistanceSquared(_x, _y, _z));
        }

        /// <summary>
        /// Squared distance from the point to the farthest corner of the box: on each axis the far
        /// face is taken, or half the side when the point sits exactly on the centre. For x from 0
        /// to 10 and x=2, the x term is 8 squared.
        /// </summary>
        public double MaxDistanceSquared(double _x, double _y, double _z)
        {
            double X_distance = cx - x0;
            double Y_distance = cy - y0;
            double Z_distance = cz - z0;

            if (_x < cx)
                X_distance = x1 - _x;
            else if (_x > cx)
                X_distance = _x - x0;

            if (_y < cy)
                Y_distance = y1 - _y;
            else if (_y > cy)
                Y_distance = _y - y0;

            if (_z < cz)
                Z_distance = z1 - _z;
            else if (_z > cz)
                Z_distance = _z - z0;

            return X_distance * X_distance + Y_distance * Y_distance + Z_distance * Z_distance;
        }

        public double Distance(double _x, double _y, double _z)
        {
            return Math.Sqrt(DistanceSquared(_x, _y, _z));
        }

        /// <summary>
        /// Squared distance from the point to the nearest point of the box, 0 anywhere inside or on
        /// a face. For a box from 0 to 10 on each axis and the point (12,5,-3), this gives 4 + 0 +
        /// 9 = 13. AddVertex tests it for exactly 0, so only points inside lastNode's own box go
        /// there directly.
        /// </summary>
        public double DistanceSquared(double _x, double _y, double _z)
        {
            double X_distance = 0;
            double Y_distance = 0;
            double Z_distance = 0;

            if (_x < x0)
                X_distance = x0 - _x;
            else if (_x > x1)
                X_distance = _x - x1;

            if (_y < y0)
                Y_distance = y0 - _y;
            else if (_y > y1)
                Y_distance = _y - y1;

            if (_z < z0)
                Z_distance = z0 - _z;
            else if (_z > z1)
                Z_distance = _z - z1;

            return X_distance * X_distance + Y_distance * Y_distance + Z_distance * Z_distance;
        }
    }
    #endregion

    #endregion
}
