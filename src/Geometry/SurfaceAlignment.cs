using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;

namespace StructLab.Geometry
{
    /// <summary>
    /// Computes the translation that places a solid relative to a target surface. No rotation is
    /// applied.
    /// </summary>
    public static class SurfaceAlignment
    {

        /// Overload without a thickness hint: no offset is applied, so the result is always the identity transform.
        public static bool AlignBrepToSurface(Brep part, Surface target, AlignmentMode mode, double tol, out Transform xform, out string reason)
        {
            // No thickness hint: no offset is applied.
            return AlignCore(part, target, mode, tol, 0.0, out xform, out reason);
        }

        /// Solid-aware overload.
        /// Mode: Bottom (push up by half thickness) or Top (push down by half thickness).
        /// 'halfHint' must be the solid half-thickness measured ALONG the part's Z axis (probe it).

        public static bool AlignBrepToSurface(
            Brep part, Surface target, AlignmentMode mode, double tol,
            double halfHint, out Transform xform, out string reason)
        {
            // A halfHint of zero or less gives the identity, the same as Centered.
            return AlignCore(part, target, mode, tol, halfHint, out xform, out reason);
        }


        // Target may be flat or curved.

        private static bool AlignCore(
            Brep part,
            Surface target,
            AlignmentMode mode,
            double tol,
            double halfHint,
            out Transform xform,
            out string reason)
        {
            // Every failure return leaves xform as the identity.
            xform = Transform.Identity;
            reason = string.Empty;

            try
            {
                if (part == null || !part.IsValid) { reason = "Invalid part."; return false; }
                if (!part.IsSolid) { reason = "Part must be a closed solid Brep."; return false; }
                if (target == null || !target.IsValid) { reason = "Invalid target surface."; return false; }
                if (tol <= 0) { tol = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 1e-6; }

                // Target normal at the center of the surface domain
                var dom = target.Domain(0);
                var dom2 = target.Domain(1);
                double u0 = 0.5 * (dom.T0 + dom.T1);
                double v0 = 0.5 * (dom2.T0 + dom2.T1);
                // Normal at the centre of the UV domain. It can be invalid at a singular point, so
                // a sampled average is the next fallback.
                Vector3d nTgt = target.NormalAt(u0, v0);
                if (!nTgt.IsValid || nTgt.IsTiny())
                {
                    nTgt = GetAverageTargetNormal(target);
                }
                // If that failed too, fall back to world Z
                if (!nTgt.IsValid || nTgt.IsTiny()) nTgt = Vector3d.ZAxis;
                nTgt.Unitize();

                // --- Placement behavior depends on AlignmentMode ---

                // 1) Centered (or no thickness hint): leave the part where it is.
                if (mode == AlignmentMode.Centered || halfHint <= 0.0)
                {
                    // Reached only after part and target are validated, so invalid input still
                    // fails in Centered mode.
                    xform = Transform.Identity;
                    return true;
                }

                // 2) TOP / BOTTOM: translate by half thickness along the target normal,
                // oriented so that +Z of the normal points upward.
                double signTarget = Math.Sign(nTgt.Z);
                // Math.Sign is 0 only for a normal with exactly zero Z, which is then treated as
                // upward.
                if (signTarget == 0.0) signTarget = 1.0;

                // Bottom: lift the part so its bottom half sits above the surface; Top: lower it.
                double direction = mode == AlignmentMode.Bottom ? 1.0 : -1.0;
                // The offset sign makes Bottom always move toward +Z. Example: normal (0,0,-1),
                // Bottom, halfHint 5 gives signTarget -1 and offset (0,0,5). A horizontal normal
                // gives a purely horizontal shift.
                var offset = nTgt * (direction * signTarget * halfHint);

                xform = Transform.Translation(offset);
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are reported through reason and not rethrown.
                reason = "Exception: " + ex.Message;
                return false;
            }
        }



        /// reference axis that is INDEPENDENT of the target normal and roughly matches
        /// the part's long, flat face orientation.
        private static Vector3d GetVerticalReferenceAxis(Brep part, Vector3d dir)
        {
            // A direction with |Z| ≥ 0.10 maps to world Z. Otherwise faces are weighted by area
            // times |normal X| or |normal Y|, and a face whose area cannot be computed weighs 1.
            if (Math.Abs(dir.Z) >= 0.10) return Vector3d.ZAxis;

            double areaX = 0.0;
            double areaY = 0.0;

            foreach (var face in part.Faces)
            {
                Vector3d n;
                Point3d c;
                if (!TryGetFaceAreaNormal(face, out n, out c)) continue;
                var amp = AreaMassProperties.Compute(face);
                double a = amp != null ? amp.Area : 1.0;

                areaX += Math.Abs(n.X) * a;
                areaY += Math.Abs(n.Y) * a;
            }

            // When X-facing area dominates, the Y axis is returned, and ties also give Y.
            return areaX >= areaY ? Vector3d.YAxis : Vector3d.XAxis;
        }

        /// <summary>
        /// Computes a representative mid plane point and half thickness ALONG nDir,
        /// using brep vertices and/or bounding box corners.
        /// </summary>
        private static bool TryComputeMidAndHalfAlong(Brep part, Vector3d nDir, out Point3d midPoint, out double half)
        {
            // Projects points onto the unit direction, and half is half their spread. Example:
            // projections from 2 to 12 give half = 5. midPoint averages the two extreme points and
            // is not projected.
            midPoint = Point3d.Unset;
            half = 0.0;

            try
            {
                nDir.Unitize();
                // A zero-length direction returns false.
                if (nDir.IsTiny()) return false;

                double minS = double.PositiveInfinity;
                double maxS = double.NegativeInfinity;

                Point3d minP = Point3d.Unset;
                Point3d maxP = Point3d.Unset;

                // First: walk brep vertices
                foreach (var v in part.Vertices)
                {
                    var p = v.Location;
                    double s = Vector3d.Multiply((Vector3d)p, nDir);

                    if (s < minS) { minS = s; minP = p; }
                    if (s > maxS) { maxS = s; maxP = p; }
                }

                // Fallback: use bounding-box corners (helps if vertices are weird/few)
                if (!minP.IsValid || !maxP.IsValid)
                {
                    // Reached only when the Brep has no vertices at all.
                    var bbox = part.GetBoundingBox(true);
                    var corners = bbox.GetCorners();
                    for (int i = 0; i < corners.Length; i++)
                    {
                        var p = corners[i];
                        double s = Vector3d.Multiply((Vector3d)p, nDir);

                        if (s < minS) { minS = s; minP = p; }
                        if (s > maxS) { maxS = s; maxP = p; }
                    }
                }

                if (!minP.IsValid || !maxP.IsValid) return false;

                midPoint = 0.5 * (minP + maxP);      // world-space mid-plane reference
                half = 0.5 * (maxS - minS);          // true half-thickness along nDir

                // If this collapses to near zero, treat as “no usable thickness”
                return half >= RhinoMath.ZeroTolerance;
            }
            catch
            {
                midPoint = Point3d.Unset;
                half = 0.0;
                return false;
            }
        }



        /// <summary>
        /// Top is the face with the largest Normal·Z and bottom the one with the smallest. When
        /// both |DotZ| &lt; 0.10, the X or Y pair is used instead, chosen by area-weighted spread.
        /// Returns false when no distinct pair is found.
        /// </summary>
        internal static bool TryGetTopBottomFaces(Brep part, double tol, out BrepFace top, out BrepFace bottom)
        {
            top = null;
            bottom = null;

            try
            {
                var infos = new List<FaceInfo>();

                foreach (var f in part.Faces)
                {
                    if (!TryGetFaceAreaNormal(f, out Vector3d n, out Point3d c))
                        continue;

                    var amp = AreaMassProperties.Compute(f);
                    // Faces whose area cannot be computed get 0, so they add nothing to the spread
                    // sums.
                    double area = amp != null ? amp.Area : 0.0;
                    n.Unitize();

                    infos.Add(new FaceInfo
                    {
                        Face = f,
                        Area = area,
                        Centroid = c,
                        Normal = n,
                        DotZ = n * Vector3d.ZAxis
                    });
                }

                if (infos.Count == 0) return false;

                // 1) Best +Z and best -Z
                FaceInfo posZ = null, negZ = null;
                foreach (var fi in infos)
                {
                    if (posZ == null || fi.DotZ > posZ.DotZ) posZ = fi;
                    if (negZ == null || fi.DotZ < negZ.DotZ) negZ = fi;
                }

                // 2) If neither is really vertical, choose pair along thickness axis
                if (Math.Abs(posZ?.DotZ ?? 0.0) < 0.10 && Math.Abs(negZ?.DotZ ?? 0.0) < 0.10)
                {
                    double sumAx = 0.0, sumAy = 0.0;
                    double maxPosX = double.NegativeInfinity;
                    double minNegX = double.PositiveInfinity;
                    double maxPosY = double.NegativeInfinity;
                    double minNegY = double.PositiveInfinity;

                    FaceInfo posXBest = null, negXBest = null;
                    FaceInfo posYBest = null, negYBest = null;

                    foreach (var fi in infos)
                    {
                        // weighted “spread” along X and Y
                        sumAx += Math.Abs(fi.Normal.X) * fi.Area;
                        sumAy += Math.Abs(fi.Normal.Y) * fi.Area;

                        if (fi.Normal.X > maxPosX) { maxPosX = fi.Normal.X; posXBest = fi; }
                        if (fi.Normal.X < minNegX) { minNegX = fi.Normal.X; negXBest = fi; }

                        if (fi.Normal.Y > maxPosY) { maxPosY = fi.Normal.Y; posYBest = fi; }
                        if (fi.Normal.Y < minNegY) { minNegY = fi.Normal.Y; negYBest = fi; }
                    }

                    // Ties in spread choose the Y pair.
                    if (sumAy >= sumAx)
                    {
                        posZ = posYBest ?? posZ;
                        negZ = negYBest ?? negZ;
                    }
                    else
                    {
                        posZ = posXBest ?? posZ;
                        negZ = negXBest ?? negZ;
                    }
                }

                if (posZ == null) return false;

                // 3) Fallback: top = posZ, bottom = most opposite normal
                if (negZ == null || ReferenceEquals(posZ.Face, negZ.Face) || (posZ.Normal * negZ.Normal) > -0.80)
                {
                    FaceInfo oppositeBest = null;
                    // Starts at 1.0, so a face exactly parallel to top is never picked.
                    double bestDot = 1.0;
                    foreach (var fi in infos)
                    {
                        if (ReferenceEquals(fi.Face, posZ.Face)) continue;
                        double dot = posZ.Normal * fi.Normal;
                        if (dot < bestDot)
                        {
                            bestDot = dot;
                            oppositeBest = fi;
                        }
                    }

                    if (oppositeBest != null)
                        negZ = oppositeBest;
                }

                top = posZ.Face;
                bottom = negZ.Face;
                return top != null && bottom != null && !ReferenceEquals(top, bottom);
            }
            catch
            {
                top = null;
                bottom = null;
                return false;
            }
        }



        /// Area-weighted face normal/centroid using surface centroid + param normal,
        /// falling back to the face plane normal or world Z if needed.
        internal static bool TryGetFaceAreaNormal(BrepFace face, out Vector3d n, out Point3d c)
        {
            // Returns the normal at the point closest to the area centroid. A curved face's
            // centroid can lie off the face, and if ClosestPoint fails the domain centre is used.
            n = Vector3d.Unset;
            c = Point3d.Unset;

            try
            {
                if (face == null) return false;

                var amp = AreaMassProperties.Compute(face);
                if (amp == null || !amp.Centroid.IsValid) return false;

                c = amp.Centroid;

                double u, v;
                if (!face.ClosestPoint(c, out u, out v))
                {
                    var dom = face.Domain(0);
                    var dom2 = face.Domain(1);
                    u = 0.5 * (dom.T0 + dom.T1);
                    v = 0.5 * (dom2.T0 + dom2.T1);
                }

                n = face.NormalAt(u, v);

                if (!n.IsValid || n.IsTiny())
                {
                    Plane p;
                    // Planar faces fall back to their plane normal, and anything else to world Z.
                    n = face.TryGetPlane(out p) ? p.ZAxis : Vector3d.ZAxis;
                }

                n.Unitize();
                return true;
            }
            catch { return false; }
        }

        /// Approximates the average normal of a target surface by sampling a grid of UV points.
        private static Vector3d GetAverageTargetNormal(Surface srf)
        {
            // Prefer robust plane detection for “plane-like” NURBS
            if (srf.IsPlanar(1e-6) && srf.TryGetPlane(out var plane))
            {
                // A surface planar within 1e-6 uses its plane normal directly.
                var n = plane.ZAxis;
                if (!n.IsValid || n.IsTiny()) n = Vector3d.ZAxis;
                n.Unitize();
                return n;
            }

            // Otherwise: average normals across a grid, but DON'T trust the very first sample alone
            var dom = srf.Domain(0);
            var dom2 = srf.Domain(1);

            // 6×6 samples at cell centres. Example: domain [0,1] gives u = 1/12, 3/12, … 11/12.
            // Opposing normals can cancel, and a tiny sum falls back to world Z.
            int n1 = 6, n2 = 6;
            var sum = Vector3d.Zero;

            for (int i = 0; i < n1; i++)
            {
                double u = dom.T0 + dom.Length * ((i + 0.5) / n1);
                for (int j = 0; j < n2; j++)
                {
                    double v = dom2.T0 + dom2.Length * ((j + 0.5) / n2);
                    var nn = srf.NormalAt(u, v);
                    if (!nn.IsValid || nn.IsTiny()) continue;
                    nn.Unitize();
                    sum += nn;
                }
            }

            if (sum.IsTiny()) return Vector3d.ZAxis;
            sum.Unitize();
            return sum;
        }

        /// In-place: gently adjust the target-frame X (and recompute Y) so the plane orientation is calmer;
        /// never allow Z to drift more than a small angle from the raw target normal.
        internal static void StabilizePlaneAxes(BrepFace face, ref Plane plane)
        {
            // Keeps the plane's origin and Z and only replaces X and Y with the face frame's axes.
            // If FrameAt fails, the plane is unchanged.
            if (face == null) return;

            double u, v;
            if (!face.ClosestPoint(plane.Origin, out u, out v))
            {
                var dom = face.Domain(0);
                var dom2 = face.Domain(1);
                u = 0.5 * (dom.T0 + dom.T1);
                v = 0.5 * (dom2.T0 + dom2.T1);
            }

            Plane raw;
            if (face.FrameAt(u, v, out raw))
            {
                var x = raw.XAxis;
                x.Unitize();

                // Only accept this X if it isn’t almost parallel to the target Z
                if (Math.Abs(x * plane.ZAxis) > 0.95)
                    x = raw.YAxis;

                // If still awful, construct a sane X from world axes
                if (Math.Abs(x * plane.ZAxis) > 0.95)
                {
                    // Crosses Z with a world axis that is not near-parallel to it, so the product
                    // is never near zero.
                    var any = Math.Abs(plane.ZAxis.X) < 0.9 ? Vector3d.XAxis : Vector3d.YAxis;
                    x = Vector3d.CrossProduct(plane.ZAxis, any);
                }

                // Removes the Z component so X is exactly perpendicular to Z. Y = Z × X keeps the
                // frame right-handed.
                x -= plane.ZAxis * (x * plane.ZAxis);
                x.Unitize();
                var y = Vector3d.CrossProduct(plane.ZAxis, x);
                y.Unitize();
                plane = new Plane(plane.Origin, x, y);
            }
        }

        /// Per-face data used for top/bottom face selection.
        internal sealed class FaceInfo
        {
            public BrepFace Face;
            public double Area;
            public Point3d Centroid;
            public Vector3d Normal;   // unit
            public double DotZ;       // Normal·Z, used for top/bottom selection
        }
    }
}
