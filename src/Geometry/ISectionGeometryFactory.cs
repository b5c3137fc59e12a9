/*
 * Draws the outline of a doubly symmetric I-shaped section as one closed planar curve in world XY,
 * centred on the origin. It uses B for the flange width, H for the overall depth, Tf for the
 * flange depth, Tw for the web thickness and R1 for the web-to-flange fillet radius.
 * GenerateHeaProfileCurve lays out corner and fillet points, chains lines and QuarterFilletArcCw
 * fillets around the outline, and then joins, closes and simplifies the loop. It writes a check
 * line to the Rhino command line, and profilePlane always comes back as world XY.
 */
using System;
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;
using StructLab.Models;

namespace StructLab.Geometry
{
    public static class ISectionGeometryFactory
    {
        /// <summary>
        /// The midpoint is the start radius rotated -45° (clockwise) about center. If the start
        /// point is not at distance r from center within 1e-6, the direction is unitised and
        /// rescaled to r. For example, center (0,0), start (0,1) and r=1 give midpoint (0.707,
        /// 0.707), on the way to end (1,0).
        /// </summary>
        private static ArcCurve QuarterFilletArcCw(Point3d start, Point3d end, Point3d center, double r)
        {
            var v = start - center;
            var tangentCorrectNeeded = false;

            if (Math.Abs(v.Length - r) > 1e-6)
            {
                v.Unitize();
                tangentCorrectNeeded = true;
            }

            double angle = -RhinoMath.ToRadians(45.0);

            var mid = new Vector3d(
                v.X * Math.Cos(angle) - v.Y * Math.Sin(angle),
                v.X * Math.Sin(angle) + v.Y * Math.Cos(angle),
                0.0);

            if (tangentCorrectNeeded)
                mid *= r;

            var pm = center + mid;

            return new ArcCurve(new Arc(start, pm, end));
        }

        /// <summary>
        /// The path goes top-right p0 to top-left p1, down the left flange tip, right under the top
        /// flange to the web, and down the web's left face. It continues along the bottom flange
        /// and back up the web's right face, so the loop is counter-clockwise. For example, H=200,
        /// B=200, Tf=10, Tw=6 and R=18 give innerHalfH=90, p8=(-21,90) and p9=(-3,72), with centre
        /// p10=(-21,72).
        /// </summary>
        public static Curve GenerateHeaProfileCurve(SectionProfile p, out Plane profilePlane)
        {
            profilePlane = Plane.WorldXY;

            double halfH = 0.5 * p.H;
            double halfB = 0.5 * p.B;
            double innerHalfH = halfH - p.Tf;

            double TwHalf = 0.5 * p.Tw;
            // A negative R1 is treated as 0, which selects the sharp-corner branches below.
            double R = p.R1 < 0.0 ? 0.0 : p.R1;

            var p0 = new Point3d(halfB, halfH, 0.0);
            var p1 = new Point3d(-halfB, halfH, 0.0);
            var p2 = new Point3d(-halfB, innerHalfH, 0.0);
            var p3 = new Point3d(-halfB, -innerHalfH, 0.0);
            var p4 = new Point3d(-halfB, -halfH, 0.0);
            var p5 = new Point3d(halfB, -halfH, 0.0);
            var p6 = new Point3d(halfB, -innerHalfH, 0.0);
            var p7 = new Point3d(halfB, innerHalfH, 0.0);

            var p8 = new Point3d(-(TwHalf + R), innerHalfH, 0.0);
            var p9 = new Point3d(-TwHalf, innerHalfH - R, 0.0);
            var p10 = new Point3d(-(TwHalf + R), innerHalfH - R, 0.0);

            var p11 = new Point3d(-TwHalf, -innerHalfH + R, 0.0);
            var p12 = new Point3d(-(TwHalf + R), -innerHalfH, 0.0);
            var p13 = new Point3d(-(TwHalf + R), -innerHalfH + R, 0.0);

            var p14 = new Point3d(TwHalf + R, -innerHalfH, 0.0);
            var p15 = new Point3d(TwHalf, -innerHalfH + R, 0.0);
            var p16 = new Point3d(TwHalf + R, -innerHalfH + R, 0.0);

            var p17 = new Point3d(TwHalf, innerHalfH - R, 0.0);
            var p18 = new Point3d(TwHalf + R, innerHalfH, 0.0);
            var p19 = new Point3d(TwHalf + R, innerHalfH - R, 0.0);

            var segs = new List<Curve>();

            segs.Add(new LineCurve(p0, p1));
            segs.Add(new LineCurve(p1, p2));

            // Without fillets, the web corners are used directly, and p12 is reassigned so that
            // the next line starts at the web's bottom-left corner.
            if (R > 0.0)
            {
                segs.Add(new LineCurve(p2, p8));
                segs.Add(QuarterFilletArcCw(p8, p9, p10, R));
                segs.Add(new LineCurve(p9, p11));
                segs.Add(QuarterFilletArcCw(p11, p12, p13, R));
            }
            else
            {
                var rightEdgeTop = new Point3d(-TwHalf, innerHalfH, 0.0);
                var rightEdgeBot = new Point3d(-TwHalf, -innerHalfH, 0.0);

                segs.Add(new LineCurve(p2, rightEdgeTop));
                segs.Add(new LineCurve(rightEdgeTop, rightEdgeBot));

                p12 = rightEdgeBot;
            }

            segs.Add(new LineCurve(p12, p3));
            segs.Add(new LineCurve(p3, p4));
            segs.Add(new LineCurve(p4, p5));
            segs.Add(new LineCurve(p5, p6));
            segs.Add(new LineCurve(p6, p14));

            if (R > 0.0)
            {
                segs.Add(QuarterFilletArcCw(p14, p15, p16, R));
                segs.Add(new LineCurve(p15, p17));
                segs.Add(QuarterFilletArcCw(p17, p18, p19, R));
            }
            else
            {
                var leftEdgeBot = new Point3d(TwHalf, -innerHalfH, 0.0);
                var leftEdgeTop = new Point3d(TwHalf, innerHalfH, 0.0);

                segs.Add(new LineCurve(leftEdgeBot, leftEdgeTop));
                // This reassignment of p18 plays the same role, so the closing line leaves from
                // the web's top-right corner.
                p18 = leftEdgeTop;
            }

            segs.Add(new LineCurve(p18, p7));
            segs.Add(new LineCurve(p7, p0));

            // If joining fails, a PolyCurve fallback is used. MakeClosed and Simplify follow, and
            // the unsimplified curve is kept when Simplify returns null.
            var joined = Curve.JoinCurves(segs.ToArray(), 1e-6);
            Curve crv;

            if (joined != null && joined.Length > 0)
            {
                crv = joined[0];
            }
            else
            {
                var pc = new PolyCurve();

                foreach (var s in segs)
                    pc.Append(s);

                crv = pc;
            }

            crv.MakeClosed(1e-6);

            var simplified = crv.Simplify(
                CurveSimplifyOptions.All,
                1e-6,
                1e-6);

            if (simplified != null)
                crv = simplified;

            // The count reported is 1 unless the final curve is a PolyCurve.
            int segCount = 1;

            if (crv is PolyCurve polyCurve)
                segCount = polyCurve.SegmentCount;

            RhinoApp.WriteLine(
                $"[HEA] Check: Closed={crv.IsClosed}, Planar={crv.IsPlanar()}, Segs={segCount}");

            profilePlane = Plane.WorldXY;

            return crv;
        }
    }
}
