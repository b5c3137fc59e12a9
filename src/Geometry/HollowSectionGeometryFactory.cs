/*
 * Builds rectangular hollow section geometry from an RhsProfile: a counter-clockwise outer loop
 * and a clockwise inner loop centred on the world origin in the XY plane, and optionally a solid
 * swept along a rail. The loops come from the private BuildRhsSectionCurves, which checks the
 * dimensions and calls CreateFilletedRectangle; that method chains lines and QuarterArc corners,
 * then FixOrientation sets the direction. TryCreateRhsSolidAlongRail moves both loops to the
 * rail's start frame, sweeps each one with SweepOne, and then either joins the two tubes for a
 * closed rail or adds planar annular caps at both ends before joining. Failures return false with
 * a log message, while the array overload throws instead.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;
using StructLab.Models;

namespace StructLab.Geometry
{
    public static class HollowSectionGeometryFactory
    {
        /// <summary>
        /// The result holds the outer loop at index 0 and the inner loop at index 1. A dimension
        /// check that fails becomes an InvalidOperationException carrying the builder's message.
        /// </summary>
        public static Curve[] BuildRhsSectionCurves(RhsProfile p)
        {
            Curve outer;
            Curve inner;
            string log;

            if (!BuildRhsSectionCurves(p, out outer, out inner, out log))
                throw new InvalidOperationException("Failed to build RHS section curves: " + log);

            return new[] { outer, inner };
        }

        public static bool TryCreateRhsSolidAlongRail(RhsProfile p, Curve rail, out Brep brep, out string log)
        {
            brep = null;
            log = "";

            if (p == null)
            {
                log = "Null profile.";
                return false;
            }

            if (rail == null || !rail.IsValid)
            {
                log = "Rail is null/invalid.";
                return false;
            }

            // With no active document, the method uses 0.0001 as the absolute tolerance and one
            // degree as the angle tolerance.
            double tol = RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.0001;
            double angTol = RhinoDoc.ActiveDoc?.ModelAngleToleranceRadians ?? RhinoMath.ToRadians(1.0);

            Curve outerWxy;
            Curve innerWxy;
            string sectionLog;

            if (!BuildRhsSectionCurves(p, out outerWxy, out innerWxy, out sectionLog))
            {
                log = "Profile build failed: " + sectionLog;
                return false;
            }

            // Setting Domain changes the rail object passed in: a non-increasing domain is
            // reparameterised to run from 0 to the curve length.
            if (!rail.Domain.IsIncreasing)
                rail.Domain = new Interval(0.0, rail.GetLength());

            double t0 = rail.Domain.T0;
            double t1 = rail.Domain.T1;

            Plane startPlane;

            // The section is drawn in world XY and is mapped onto the plane perpendicular to the
            // rail at its start. This makes the sweep begin with the profile square to the rail.
            if (!rail.PerpendicularFrameAt(t0, out startPlane))
            {
                log = "Could not compute start frame on rail.";
                return false;
            }

            // PlaneToPlane sends the world origin to the frame origin and world X and Y to the
            // frame axes, so the section centre lands on the rail's start point.
            Transform toStart = Transform.PlaneToPlane(Plane.WorldXY, startPlane);

            var outerStart = outerWxy.DuplicateCurve();
            outerStart.Transform(toStart);

            var innerStart = innerWxy.DuplicateCurve();
            innerStart.Transform(toStart);

            // The outer and inner loops are swept separately into two tube surfaces, and either
            // sweep failing aborts the method.
            Brep outerTube = SweepOne(rail, outerStart, tol, angTol);

            if (outerTube == null)
            {
                log = "Outer sweep failed.";
                return false;
            }

            Brep innerTube = SweepOne(rail, innerStart, tol, angTol);

            if (innerTube == null)
            {
                log = "Inner sweep failed.";
                return false;
            }

            // A closed rail has no open ends, so the two tubes alone must bound the volume. The
            // join result must report IsSolid before the method returns true.
            if (rail.IsClosed)
            {
                var joined = Brep.JoinBreps(new List<Brep> { outerTube, innerTube }, tol);

                if (joined == null || joined.Length == 0)
                {
                    log = "Join failed (closed rail).";
                    return false;
                }

                brep = joined[0];

                // Any further pieces from the join are appended into the first Brep as extra
                // components, so the method still returns a single Brep.
                for (int i = 1; i < joined.Length; i++)
                    brep.Append(joined[i]);

                if (!brep.IsSolid)
                {
                    log = "Joined result is not solid (closed rail).";
                    return false;
                }

                return true;
            }

            Plane endPlane;

            if (!rail.PerpendicularFrameAt(t1, out endPlane))
            {
                log = "Could not compute end frame on rail.";
                return false;
            }

            // Each cap is rebuilt from the untransformed XY loops and placed directly on its own
            // end frame.
            var capStart = CreateAnnularCap(outerWxy, innerWxy, startPlane, tol);
            var capEnd = CreateAnnularCap(outerWxy, innerWxy, endPlane, tol);

            if (capStart == null || capEnd == null)
            {
                log = "Failed to create planar caps.";
                return false;
            }

            // For an open rail, the two tubes and two caps are joined. Only the first join result
            // is kept here, and it must be solid.
            var result = Brep.JoinBreps(
                new List<Brep>
                {
                    outerTube,
                    innerTube,
                    capStart,
                    capEnd
                },
                tol);

            if (result == null || result.Length == 0)
            {
                log = "JoinBreps returned no result.";
                return false;
            }

            brep = result[0];

            if (!brep.IsSolid)
            {
                log = "Result is not solid.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// The loops are valid only if B, H and T are positive and 2T is less than both B and H;
        /// negative Ro and Ri are clamped to 0. For example, B=100, H=50 and T=5 give an outer
        /// rectangle of ±50 by ±25 and an inner rectangle of ±45 by ±20.
        /// </summary>
        private static bool BuildRhsSectionCurves(
            RhsProfile p,
            out Curve outer,
            out Curve inner,
            out string log)
        {
            outer = null;
            inner = null;
            log = "";

            double B = p.B;
            double H = p.H;
            double t = p.T;

            double ro = Math.Max(0.0, p.Ro);
            double ri = Math.Max(0.0, p.Ri);

            if (B <= 0 || H <= 0 || t <= 0)
            {
                log = "Non-positive B/H/T.";
                return false;
            }

            // For example, H=10 and T=5 give 2T=10, which is not below H, so the profile is
            // rejected.
            if (t * 2.0 >= B || t * 2.0 >= H)
            {
                log = "Wall too thick for B/H.";
                return false;
            }

            double halfB = 0.5 * B;
            double halfH = 0.5 * H;

            // The outer loop is forced counter-clockwise and the inner loop clockwise, so the two
            // loops always run in opposite directions.
            outer = CreateFilletedRectangle(
                x0: -halfB,
                y0: -halfH,
                x1: halfB,
                y1: halfH,
                r: ro,
                ccw: true);

            if (outer == null || !outer.IsClosed)
            {
                log = "Outer loop build failed.";
                return false;
            }

            double innerHalfB = halfB - t;
            double innerHalfH = halfH - t;

            if (innerHalfB <= 0.0 || innerHalfH <= 0.0)
            {
                log = "Inner rectangle collapsed.";
                return false;
            }

            inner = CreateFilletedRectangle(
                x0: -innerHalfB,
                y0: -innerHalfH,
                x1: innerHalfB,
                y1: innerHalfH,
                r: ri,
                ccw: false);

            if (inner == null || !inner.IsClosed)
            {
                log = "Inner loop build failed.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// ClosedSweep follows the rail, so a closed rail yields a tube closed along its length.
        /// Only the first Brep the sweep returns is used, and null means failure.
        /// </summary>
        private static Brep SweepOne(Curve rail, Curve sectionAtStartPlane, double tol, double angTol)
        {
            var sweep = new SweepOneRail
            {
                AngleToleranceRadians = angTol,
                SweepTolerance = tol,
                GlobalShapeBlending = true,
                ClosedSweep = rail.IsClosed
            };

            var breps = sweep.PerformSweep(rail, sectionAtStartPlane);

            if (breps == null || breps.Length == 0)
                return null;

            return breps[0];
        }

        private static Brep CreateAnnularCap(
            Curve outerWxy,
            Curve innerWxy,
            Plane plane,
            double tol)
        {
            var outer = outerWxy.DuplicateCurve();
            var inner = innerWxy.DuplicateCurve();

            // The XY loops are moved onto the end plane, and CreatePlanarBreps turns the outer
            // boundary with the inner loop inside it into one face with a hole.
            var toPlane = Transform.PlaneToPlane(Plane.WorldXY, plane);

            outer.Transform(toPlane);
            inner.Transform(toPlane);

            var capBreps = Brep.CreatePlanarBreps(
                new List<Curve> { outer, inner },
                tol);

            if (capBreps == null || capBreps.Length == 0)
                return null;

            return capBreps[0];
        }

        /// <summary>
        /// Builds a three-point arc between start and end around center, with the middle point at
        /// the start radius rotated 45 degrees toward end. The sign of (-vs.Y, vs.X)·ve picks the
        /// direction. For example, center (0,0), start (1,0) and end (0,1) give a dot product of 1,
        /// so the rotation is +45° and the midpoint is (0.707, 0.707).
        /// </summary>
        private static ArcCurve QuarterArc(
            Point3d start,
            Point3d end,
            Point3d center)
        {
            var vs = start - center;
            var ve = end - center;

            double r = vs.Length;

            if (r <= RhinoMath.ZeroTolerance)
                return new ArcCurve(new Arc(start, end, end));

            vs.Unitize();
            ve.Unitize();

            double angle = Vector3d.Multiply(new Vector3d(-vs.Y, vs.X, 0.0), ve) > 0.0
                ? RhinoMath.ToRadians(45.0)
                : -RhinoMath.ToRadians(45.0);

            var mid = new Vector3d(
                vs.X * Math.Cos(angle) - vs.Y * Math.Sin(angle),
                vs.X * Math.Sin(angle) + vs.Y * Math.Cos(angle),
                0.0);

            var pm = center + mid * r;

            return new ArcCurve(new Arc(start, pm, end));
        }
        /// <summary>
        /// The radius is clamped to between 0 and half the shorter side. For example, w=100, h=50
        /// and r=30 give rr=25.
        /// </summary>
        private static Curve CreateFilletedRectangle(
    double x0,
    double y0,
    double x1,
    double y1,
    double r,
    bool ccw)
        {
            double w = Math.Abs(x1 - x0);
            double h = Math.Abs(y1 - y0);

            double rr = Math.Max(0.0, Math.Min(r, 0.5 * Math.Min(w, h)));

            // With a negligible radius, the result is a sharp-cornered closed polyline.
            if (rr <= 1e-12)
            {
                var poly = new Polyline(new[]
                {
                    new Point3d(x0, y0, 0.0),
                    new Point3d(x1, y0, 0.0),
                    new Point3d(x1, y1, 0.0),
                    new Point3d(x0, y1, 0.0),
                    new Point3d(x0, y0, 0.0)
                }).ToNurbsCurve();

                FixOrientation(poly, ccw);

                return poly;
            }

            // The segments start on the top edge and run right, down, left and up, so this raw
            // loop is clockwise; FixOrientation reverses it when ccw is requested.
            var segs = new List<Curve>
            {
                new LineCurve(new Point3d(x0 + rr, y1, 0.0), new Point3d(x1 - rr, y1, 0.0)),
                QuarterArc(new Point3d(x1 - rr, y1, 0.0), new Point3d(x1, y1 - rr, 0.0), new Point3d(x1 - rr, y1 - rr, 0.0)),
                new LineCurve(new Point3d(x1, y1 - rr, 0.0), new Point3d(x1, y0 + rr, 0.0)),
                QuarterArc(new Point3d(x1, y0 + rr, 0.0), new Point3d(x1 - rr, y0, 0.0), new Point3d(x1 - rr, y0 + rr, 0.0)),
                new LineCurve(new Point3d(x1 - rr, y0, 0.0), new Point3d(x0 + rr, y0, 0.0)),
                QuarterArc(new Point3d(x0 + rr, y0, 0.0), new Point3d(x0, y0 + rr, 0.0), new Point3d(x0 + rr, y0 + rr, 0.0)),
                new LineCurve(new Point3d(x0, y0 + rr, 0.0), new Point3d(x0, y1 - rr, 0.0)),
                QuarterArc(new Point3d(x0, y1 - rr, 0.0), new Point3d(x0 + rr, y1, 0.0), new Point3d(x0 + rr, y1 - rr, 0.0))
            };

            // If joining returns nothing, the segments are appended in order to a PolyCurve.
            // MakeClosed then closes any end gap within 1e-6.
            var joined = Curve.JoinCurves(segs, 1e-6);
            Curve crv = joined != null && joined.Length > 0 ? joined[0] : null;

            if (crv == null)
            {
                var pc = new PolyCurve();

                foreach (var s in segs)
                    pc.Append(s);

                crv = pc;
            }

            crv.MakeClosed(1e-6);

            FixOrientation(crv, ccw);

            return crv;
        }

        /// <summary>
        /// The orientation is measured in world XY, and the curve is reversed only when it is
        /// opposite to the requested direction. An undefined orientation is left as it is.
        /// </summary>
        private static void FixOrientation(Curve crv, bool ccw)
        {
            var actual = crv.ClosedCurveOrientation(Plane.WorldXY);

            if (ccw && actual == CurveOrientation.Clockwise)
                crv.Reverse();

            if (!ccw && actual == CurveOrientation.CounterClockwise)
                crv.Reverse();
        }
    }
}
