/*
 * Face type for MIConvexHull results, paired with MVertex, with no members of its own.
 */
using Rhino.Geometry;
using MIConvexHull;

namespace MeshEdit
{
    public class MFace : ConvexFace<MVertex, MFace> { }
}
