using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Plankton;

namespace MeshEdit
{
    public class MCell3d
    {
        #region fields

        /// <summary>
        /// This is the Voronoi seed point
        /// </summary>
        private Point3d mP;

        /// <summary>
        /// List of facets bounding the cell.
        /// </summary>
        private List<MCell3dFacet> mF;

        /// <summary>
        /// Value describing the amount of tolerance all numeric operations
        /// should see. The tolerance is proportional to the diagonal of the initial cell box.
        /// The relative Tolerance is 1E-7 of that diagonal.
        /// </summary>
        private double mTol;

        #endregion fields

        #region constructors

        /// <summary>
        /// Deep copy: the facets are cloned, so slicing the copy leaves the original cell
        /// unchanged.
        /// </summary>
        public MCell3d(MCell3d other)
        {
            mF = new List<MCell3dFacet>();
            mP = other.mP;
            mTol = other.mTol;
            foreach (var f in other.mF)
                mF.Add(new MCell3dFacet(f));
        }

        public MCell3d(Point3d center, Box box)
        {
            mF = new List<MCell3dFacet>();

            // A zero-volume box would give a zero diagonal and therefore a zero tolerance.
            if(box.Volume==0) throw new InvalidOperationException("Cell box must have a positive volume");

            mP = center;
            var pts = box.GetCorners();

            // The bottom loop lists its corners in the opposite order from the top loop, pts[4] to
            // pts[7]. The side loops follow the edges between them. Each loop is closed by
            // repeating its first corner.
            var q = (new[] { pts[3], pts[2], pts[1], pts[0], pts[3] });
            mF.Add(new MCell3dFacet(q));

            q = (new[] { pts[0], pts[1], pts[5], pts[4], pts[0] });
            mF.Add(new MCell3dFacet(q));

            q = (new[] { pts[1], pts[2], pts[6], pts[5], pts[1] });
            mF.Add(new MCell3dFacet(q));

            q = (new[] { pts[2], pts[3], pts[7], pts[6], pts[2] });
            mF.Add(new MCell3dFacet(q));

            q = (new[] { pts[3], pts[0], pts[4], pts[7], pts[3] });
            mF.Add(new MCell3dFacet(q));

            q = (new[] { pts[4], pts[5], pts[6], pts[7], pts[4] });
            mF.Add(new MCell3dFacet(q));

            // Set all original flags to true
            foreach (var f in mF)
                f.Original = true;

            // Each cell should know about its tolerance
            mTol = 0.0000001 * pts[0].DistanceTo(pts[6]);
        }

        #endregion constructors

        #region properties

        /// <summary>
        /// Gets the angle tolerance that should be used for new facets defining the cell boundary.
        /// </summary>
        public double AngleTolerance { get { return RhinoMath.ToRadians(0.01); } }


        /// <summary>
        /// Counts the facets that still come from the initial box, that is, those not created by a
        /// cut.
        /// </summary>
        public int BoundaryCount
        {
            get
            {
                int num = 0;
                for (int s = 0; s <= mF.Count - 1; s++)
                {
                    if (mF[s].Original) num++;
                }

                return num;
            }
        }
        /// <summary>
        /// Cell center from which all boundaries exist in all directions.
        /// </summary>
        public Point3d Center
        {
            get { return mP; }
        }

        /// <summary>
        /// List of face-facing-away facets defining the Voronoi cell.
        /// </summary>
        public List<MCell3dFacet> Facets
        {
            get { return mF; }
        }

        /// <summary>
        /// Aboslute element to control tolerance levels. The relative Tolerance
        /// is propagated throughout the whole set of facets defining the Voronoi cell.
        /// </summary>
        public double Tolerance
        {
            get { return mTol; }
            // Negative values are stored as their magnitude.
            set { mTol = System.Math.Abs(value); }
        }

        #endregion properties


        #region private members


        /// <summary>
        /// Extends an open facet by one cutting line that connects to either of its ends.
        /// </summary>
        /// <param name="cleanFacet">Open facet being built.</param>
        /// <param name="cuttingLines">Remaining cutting lines; the used line is removed.</param>
        /// <returns>True if a cutting line was attached.</returns>
        bool closeFacet(Polyline cleanFacet, List<Line> cuttingLines)
        {
            bool matched = false;

            int n = cleanFacet.Count - 1;
            Point3d pbegin = cleanFacet[0];
            Point3d pend = cleanFacet[n];

            Vector3d vbegin = cleanFacet[0] - cleanFacet[1];
            Vector3d vend = cleanFacet[n] - cleanFacet[n - 1];

            int k = 0;
            while (k < cuttingLines.Count)
            {
                Line line = cuttingLines[k];

                // There are four ways to attach a line: its start or end at the chain's start or
                // end, within mTol. The direction test requires the line to leave the chain end
                // roughly along the chain's own direction rather than doubling back.
                if (line.From.DistanceTo(pbegin) < mTol &&
                    vbegin.IsParallelTo(line.Direction, AngleTolerance) >= 0)
                {
                    cuttingLines.RemoveAt(k);
                    cleanFacet.Insert(0, line.To);
                    return true;
                }

                if (line.From.DistanceTo(pend) < mTol &&
                    vend.IsParallelTo(line.Direction, AngleTolerance) >= 0)
                {
                    cuttingLines.RemoveAt(k);
                    cleanFacet.Add(line.To);
                    return true;
                }

                if (line.To.DistanceTo(pbegin) < mTol &&
                    vbegin.IsParallelTo(line.Direction, AngleTolerance) <= 0)
                {
                    cuttingLines.RemoveAt(k);
                    cleanFacet.Insert(0, line.From);
                    return true;
                }

                if (line.To.DistanceTo(pend) < mTol &&
                    vend.IsParallelTo(line.Direction, AngleTolerance) <= 0)
                {
                    cuttingLines.RemoveAt(k);
                    cleanFacet.Add(line.From);
                    return true;
                }

                k++;
            }

            // This is always false here. Every match returns true directly.
            return matched;
        }

        #endregion private members


        #region methods 

        /// <summary>
        /// Function that computes the mid plane between two points.
        /// </summary>
        /// <param name="A">Start Point of Line object</param>
        /// <param name="B">End point of Line object</param>
        /// <returns></returns>
        public static Plane MidPlane(Point3d A, Point3d B)
        {
            // Equal points have no bisector, so Plane.Unset is returned instead.
            if (A == B) return Plane.Unset;

            Point3d orig = 0.5 * (A + B);
            return new Plane(orig, B - A);
        }

        /// <summary>
        /// Primary "pruning" function for the Voronoi cell.
        /// Given a plane known to cut off half the cell, this function updates
        /// the current set of polygonal facets so that the cell is trimmed by
        /// a certain plane. The eventual facet that is the cutting surface itself
        /// is also added to the definition of the cell.
        /// </summary>
        /// <param name="section">Section Plane</param>
        public void Slice(Plane section)
        {
            bool bEncloses = true;
            bool bEnclosed = true;

            // Each facet is classified by its cached mid point and radius. A facet whose mid point
            // lies farther from the plane than its radius is wholly on one side. Any facet that
            // may straddle the plane stops the scan, and both flags are cleared.
            foreach (var f in mF)
            {
                double distance = section.DistanceTo(f.MidPoint);
                if (Math.Abs(distance) <= f.Radius)
                {
                    bEncloses = false;
                    bEnclosed = false;
                    break;
                }

                if (distance < 0)
                {
                    bEncloses = false;
                    if (bEnclosed == false) break;
                    continue;
                }

                if (distance > 0)
                {
                    bEnclosed = false;
                    if (bEncloses == false) break;
                    continue;
                }
            }
            // Cell lies completely on the kept side of the plane.
            if (bEncloses == true) return;

            // Cell lies completely on the removed side of the plane.
            if (bEnclosed == true)
            {
                mF.Clear();
                return;
            }
            
            
            // Clean up of the Cell
            var cuttingLines = new List<Line>();


            // The loop runs backwards so that RemoveAt does not shift facets that have not been
            // visited yet. emptyFacet appends the plane's crossing segments to cuttingLines as it
            // goes.
            for (int f = mF.Count - 1; f >= 0; f--)
            {
                var newFacet = emptyFacet(mF[f], section, cuttingLines);

                // Excluded polygns are all going in the wrong direction
                if (newFacet == null || newFacet.Count < 4) mF.RemoveAt(f);
                else mF[f] = newFacet;
            }


            // At least three segments are needed to bound a new polygon. With fewer, the plane
            // only grazes the cell and no cutting facet is added.
            if (cuttingLines.Count > 2)
            {
                var ncloF = new MCell3dFacet() { Original = false };
                ncloF.Add(cuttingLines[0].From);
                ncloF.Add(cuttingLines[0].To);
                cuttingLines.RemoveAt(0);

                // Segments are chained onto either open end until none connects. If cuttingLines
                // empties, the loop stops early.
                while (closeFacet(ncloF, cuttingLines) == true)
                {
                    if (cuttingLines.Count == 0) break;
                }

                // Any still-open chain is closed back onto its first point. Every facet is kept as
                // a closed polyline whose last point repeats the first.
                if (ncloF.IsClosed == false)
                    ncloF.Add(ncloF[0]);

                mF.Add(ncloF);
            }
        }


        /// <summary>
        /// Cells use the center point as the centroid in order to 
        /// trim the Voronoi facet bounds correctly.
        /// </summary>
        /// <param name="pt"></param>
        public void Slice(Point3d pt)
        {
            if (pt == mP) return;
            // The plane normal points from pt towards the seed, so the seed side has positive
            // distance and is kept.
            var section = MidPlane(pt, mP);
            Slice(section);
        }


        /// <summary>
        /// Cells use the center point as the centroid in order to 
        /// trim the Voronoi facet bounds correctly.
        /// </summary>
        /// <param name="pt">Points defining nearest neighors to this Voronoi Region.</param>
        public void Slice(IEnumerable<Point3d> pt)
        {
            Slice(pt.ToArray());
        }


        /// <summary>
        /// Mass cutting function that takes a bunch of points as input 
        /// around the center of the Voronoi region.
        /// </summary>
        /// <param name="pt"></param>
        public void Slice(Point3d[] pt)
        {
            // Coincident points are skipped because they give no mid plane. The remaining entries
            // are packed at the front, and n is the last used index.
            double[] length = new double[pt.Length];
            Plane[] midplane = new Plane[pt.Length];

            int n = -1;
            for (int k = 0; k <= pt.Length - 1; k++)
            {
                double valDistance = mP.DistanceTo(pt[k]);
                if (valDistance >= 1E-32)
                {
                    n = n + 1;
                    length[n] = valDistance;
                    midplane[n] = MidPlane(pt[k], mP);
                }
            }

            if (n < pt.Length - 1)
            {
                // Downsizing arrays
                Array.Resize<double>(ref length, n + 1);
                Array.Resize<Plane>(ref midplane, n + 1);
            }

            // sorting midplanes  by length
            Array.Sort<double, Plane>(length, midplane);

            int num = midplane.Length - 1;

            for (int i = 0; i <= num; i++)
            {
                Slice(midplane[i]);
            }
        }


        MCell3dFacet emptyFacet(MCell3dFacet acPoly, Plane pl, List<Line> cuttingLines)
        {
            // A quick reject using the cached radius plus a 2*mTol margin. Negative distance is
            // the removed side and yields null. Positive distance is the kept side and returns the
            // facet unchanged.
            double lmtl = pl.DistanceTo(acPoly.MidPoint);
            if (lmtl < 0)
            {
                if (-lmtl > acPoly.Radius + 2 * mTol)
                    return null;
            }
            else if (lmtl > 0 && lmtl > acPoly.Radius + 2 * mTol)
                return acPoly;

            double[] valDist = new double[acPoly.Count];
            bool neg = true;
            bool pos = true;
            // The last vertex repeats the first, so it is skipped here and its distance is copied
            // from index 0 afterwards. This lets valDist[fct + 1] be read for every edge.
            // Distances within mTol snap to 0, so vertices near the plane count as lying on it.
            for (int j = 0; j < acPoly.Count - 1; j++)
            {
                double lmit = pl.DistanceTo(acPoly[j]);
                if (Math.Abs(lmit) <= mTol)
                    lmit = 0;
                valDist[j] = lmit;
                if (lmit > 0)
                    pos = false;
                else if (lmit < 0)
                    neg = false;
            }
            valDist[acPoly.Count - 1] = valDist[0];

            // This is true when no vertex is strictly on the kept side, meaning the facet is
            // removed or only touches the plane.
            if (pos)
                return null;

            // This is true when no vertex is strictly on the removed side, so the facet is kept
            // whole.
            if (neg)
                return acPoly;

            var intF = new List<Point3d>(2);
            
            var cFacet = new MCell3dFacet(){Original = acPoly.Original};
            for (int fct = 0; fct < acPoly.Count - 1; fct++)
            {
                if (valDist[fct] == 0)
                {
                    intF.Add(acPoly[fct]);
                    cFacet.Add(acPoly[fct]);
                }
                else if (valDist[fct] > 0)
                {
                    cFacet.Add(acPoly[fct]);
                    if (valDist[fct + 1] < 0)
                    {
                        // This is the linear crossing parameter along the edge. For example,
                        // distances 1 and -3 give valT = 1 / (1 + 3) = 0.25, a quarter of the way
                        // from this vertex. The point is then projected onto the plane to remove
                        // drift.
                        double valT = valDist[fct] / (valDist[fct] + Math.Abs(valDist[fct + 1]));
                        Point3d pt = acPoly[fct] + (Point3d)(valT * (acPoly[fct + 1] - acPoly[fct]));
                        pt = pl.ClosestPoint(pt);
                        cFacet.Add(pt);
                        intF.Add(pt);
                    }
                }
                else
                {
                    if (valDist[fct + 1] > 0)
                    {
                        double valT = Math.Abs(valDist[fct]) / (Math.Abs(valDist[fct]) + valDist[fct + 1]);
                        Point3d pt = acPoly[fct] + (Point3d)(valT * (acPoly[fct + 1] - acPoly[fct]));
                        pt = pl.ClosestPoint(pt);
                        cFacet.Add(pt);
                        intF.Add(pt);
                    }
                }
            }

            // Update the cutting lines
            if (intF.Count >= 2)
            {
                // Consecutive crossing or on-plane points form the cutting segments, which
                // closeFacet later chains into the new facet.
                for (int s = 0; s < intF.Count - 1; s++)
                {
                    var line = new Line(intF[s], intF[s + 1]);
                    cuttingLines.Add(line);
                }
            }

            // There needs to be enough points otherwise
            // this facet should not have existed and needs culling
            if (cFacet.Count <= 2) return null;

            // Make sure polyline facet is closed
            if (cFacet.IsClosed == false)
                cFacet.Add(cFacet[0]);

            return cFacet;
        }

        /// <summary>
        /// Collapses the current set of Voronoi polygon facets into
        /// a joined Brep which is usually performed once the pruning is completed.
        /// </summary>
        /// <returns></returns>
        public Brep ToBrep()
        {
            if (mF.Count == 0)
                return null;

            var sc = RhinoDoc.ActiveDoc;
            double ATol = sc.ModelAbsoluteTolerance;


            // Join breps might provide a more robust tool for joining planar surfaces together into a proper single
            // watertight Brep volume.
            List<Brep> srfList = new List<Brep>();
            foreach (var f in mF)
            {
                // Curve cannot accomodate extremely small areas
                double minDistance = 0;
                // CleanUp removes near-duplicate points and reports the shortest remaining edge.
                f.CleanUp(Math.Max(mTol * 0.1, 1E-10), ref minDistance);
                bool ch = false;
                // The document tolerance is lowered to half the shortest edge so that planar
                // surface creation does not treat short edges as degenerate. It is restored
                // straight after each facet.
                if (ATol > 0.5 * minDistance)
                {
                    ch = true;
                    sc.ModelAbsoluteTolerance =  0.5 * minDistance;
                }

                var crv = new PolylineCurve(f);
                var isbrep = Brep.CreatePlanarBreps(crv);
                crv.Dispose();
                crv = null;

                if (ch)
                {
                    sc.ModelAbsoluteTolerance = ATol;
                }

                if (isbrep == null)    continue;
                // Facets yielding no surface, or more than one, are left out of the join.
                if (isbrep.Length != 1) continue;
                srfList.Add(isbrep[0]);
            }
            
            // Only the first joined piece is returned. Pieces that fail to join with it are
            // dropped.
            var joinbrep = Brep.JoinBreps(srfList, 5 * mTol);
            foreach (var srf in srfList)
                srf.Dispose();
            srfList.Clear();

            if (joinbrep == null)    return null;
            if (joinbrep.Length == 0) return null;
            return joinbrep[0];
        }

        
        public PolylineCurve[] ToFacetCrv()
        {
            if (mF.Count == 0) return null;

            var fcs = new PolylineCurve[mF.Count];
            int count = 0;
            foreach (var f in mF)
            {
                // Curve cannot accomodate extremely small areas
                double minDistance = 0;
                f.CleanUp(Math.Max(mTol*0.1, 1E-10), ref minDistance);
                fcs[count] = new PolylineCurve(f);
                count++;
            }

            return fcs;
        }

        /// <summary>
        /// Builds a set of Polyline objects from the current facets.
        /// </summary>
        /// <returns></returns>
        public Polyline[] ToFacetPl()
        {
            if (mF.Count == 0) return null;

            var fcs = new Polyline[mF.Count];
            int count = 0;
            foreach (var f in mF)
            {
                // Curve cannot accomodate extremely small areas
                double minDistance = 0;
                f.CleanUp(Math.Max(mTol * 0.1, 1E-10), ref minDistance);
                fcs[count] = new Polyline(f.ToList());
                count++;
            }
            

            return fcs;
        }

        public PlanktonMesh ToPlanktonMesh()
        {
            if (mF.Count == 0) return null;

            var ptm = new PlanktonMesh();
            int count = 0;

            foreach (var f in mF)
            {
                double minDistance = 0;
                f.CleanUp(Math.Max(mTol * 0.1, 1E-10), ref minDistance);

                foreach (var pt in f) ptm.Vertices.Add(pt.X, pt.Y, pt.Z);
                // The last point repeats the first, so the face uses only Count - 1 indices. The
                // repeated point is still added as a vertex, which is why count advances by the
                // full Count.
                ptm.Faces.AddFace(Enumerable.Range(count, f.Count - 1));

                count += f.Count;
            }

            return ptm;
        }

        public PlanktonMesh ToPlanktonMeshweld()
        {
            if (mF.Count == 0) return null;

            var ptm = new PlanktonMesh();

            var lct = new List<Point3d>();

            foreach (var f in mF)
            {
                double minDistance = 0;
                f.CleanUp(Math.Max(mTol * 0.1, 1E-10), ref minDistance);

                var facetad = new List<int>(f.Count());

                for (int i = 0; i < f.Count - 1; i++)
                {
                    Point3d loc = f[i];
                    // IndexOf uses exact point equality, so vertices shared between facets are
                    // welded only when their coordinates match exactly.
                    int n = lct.IndexOf(loc);
                    if (n == -1)
                    {
                        ptm.Vertices.Add(loc.X, loc.Y, loc.Z);
                        lct.Add(loc);
                        facetad.Add(ptm.Vertices.Count - 1);
                    }
                    else
                    {
                        facetad.Add(n);
                    }
                }

                // AddFace returns -1 when the face cannot be added in this winding, so the
                // reversed loop is tried instead.
                if (ptm.Faces.AddFace(facetad) == -1)
                {
                    facetad.Reverse();
                    ptm.Faces.AddFace(facetad);
                }
            }

            return ptm;
        }

        #endregion
    }

    public class MCell3dFacet : Polyline
    {
        #region fields

        /// <summary>
        /// Indicates whether a facet in a cell
        /// is an "original" boundary, belonging to
        /// the definition of the cell or if it was 
        /// created.
        /// </summary>
        bool mOriginal;

        /// <summary>
        /// A value that defines the largest distance
        /// from the facet mid point to its vertices.
        /// </summary>
        double mRad;

        /// <summary>
        /// The Mid Point of the current crosssection definition.
        /// </summary>
        Point3d mPt;

        #endregion fields


        #region constructors

        public MCell3dFacet()
            : base()
        {
            mOriginal = false;
            mPt = Point3d.Origin;
            // NaN marks the mid point and radius caches as stale. MidPoint and Radius recompute
            // both on first access.
            mRad = Double.NaN;
        }

        /// <summary>
        /// The cached mid point and radius are copied with the points, so they stay valid only
        /// while the points are identical.
        /// </summary>
        public MCell3dFacet(MCell3dFacet other)
            : base(other)
        {
            mOriginal = false;
            mPt = Point3d.Origin;
            mRad = Double.NaN;

            mOriginal = other.mOriginal;
            mPt = other.mPt;
            mRad = other.mRad;
        }

        public MCell3dFacet(IEnumerable<Point3d> pts)
            : base(pts)
        {
            mOriginal = false;
            mPt = Point3d.Origin;
            mRad = Double.NaN;
        }

        #endregion constructors


        #region methods

        /// <summary>
        /// Utility function to clean up all the redundant points
        /// in a polyline boundary representation until we have
        /// a closed set of points in some order.
        /// </summary>
        public void CleanUp(double tolerance, ref double minDistance)
        {
            minDistance = Double.MaxValue;
            // The loop walks backwards so that removing index k + 1 does not skip points. If every
            // edge is within tolerance, minDistance stays at Double.MaxValue.
            for (int k = this.Count - 2; k >= 0; k--)
            {
                Point3d pt = this[k];
                double d = pt.DistanceTo(this[k + 1]);
                if (d <= tolerance)
                    this.RemoveAt(k + 1);
                else
                    minDistance = Math.Min(minDistance, d);
            }
            // The loop is reclosed if removals or an open input left its ends apart.
            if (First.DistanceTo(Last) > tolerance)
                Add(First);
        }

        
        void initStat()
        {
            // On an empty facet the cache stays NaN and is retried on the next access.
            if (Count == 0) return;

            mPt = CenterPoint();
            mRad = 0;
            for (int i = 0; i < Count; i++)
                mRad = Math.Max(mRad, mPt.DistanceTo(this[i]));
        }

        /// <summary>
        /// Destroys the current cache statistics related to this facet.
        /// This is done whenever a change to the boundary is made with purpose.
        /// </summary>
        public void DestroyCaches()
        {
            // Resetting only the radius is enough, because MidPoint also checks this value before
            // returning the cached point.
            mRad = Double.NaN;
        }

        #endregion methods


        #region properties

        /// <summary>
        /// Returns the center point of the current facet.
        /// The point is cached and only evaluated again
        /// after the caches have been destroyed.
        /// </summary>
        public Point3d MidPoint { get { if (double.IsNaN(mRad)) initStat(); return mPt; } }


        /// <summary>
        /// Indicates whether the current polygon
        /// facet is an original facet defining the Voronoi
        /// cell, or whether it was created in the process
        /// of slicing the space.
        /// </summary>
        public bool Original { get { return mOriginal; } set { mOriginal = value; } }

        /// <summary>
        /// Gets the largest distance from the current mid point to the
        /// vertices of the facet. The value is cached and only evaluated again
        /// after the caches have been destroyed.
        /// </summary>
        public double Radius { get { if (double.IsNaN(mRad)) initStat(); return mRad; } }

        #endregion properties

    }

}
