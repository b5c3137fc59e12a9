// Stand-in for Rhino (RhinoCommon), the CAD host that can't be had here: every curve is a chain of finely sampled points.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>
    /// Every curve is held as a list of points, with circles and arcs sampled at 64 segments per
    /// full turn; length, frames, orientation and joins are all computed from those points, and
    /// SetPoints resets the domain to run from zero to the polyline's length.
    /// </summary>
    public enum CurveOrientation { Undefined, Clockwise, CounterClockwise }

    [Flags]
    public enum CurveSimplifyOptions { None = 0, All = 31 }

    public abstract class GeometryBase
    {
        public virtual bool IsValid => true;
        public abstract BoundingBox GetBoundingBox(bool accurate);
        public virtual bool Transform(Transform xform) => false;
    }

    public abstract class Curve : GeometryBase
    {
        internal const double SegmentsPerTurn = 64;
        internal const double Tiny = 1e-9;

        internal List<Point3d> Points = new List<Point3d>();
        private Interval _domain;

        internal void SetPoints(IEnumerable<Point3d> points)
        {
            Points = new List<Point3d>();
            foreach (var p in points)
            {
                if (Points.Count == 0 || Points[Points.Count - 1].DistanceTo(p) > Tiny)
                    Points.Add(p);
            }
            _domain = new Interval(0.0, GetLength());
        }

        public Interval Domain
        {
            get => _domain;
            set => _domain = value;
        }

        public override bool IsValid => Points.Count >= 2 && GetLength() > 0.0;
        public bool IsClosed => Points.Count > 3 && Points[0].DistanceTo(Points[Points.Count - 1]) <= Tiny;

        /// <summary>The points of a closed curve without the repeated start, else all of them.</summary>
        internal List<Point3d> Ring => IsClosed ? Points.Take(Points.Count - 1).ToList() : new List<Point3d>(Points);

        public double GetLength()
        {
            double length = 0.0;
            for (int i = 1; i < Points.Count; i++)
                length += Points[i].DistanceTo(Points[i - 1]);
            return length;
        }

        public bool IsPlanar()
        {
            var normal = Brep.Newell(Points);
            if (!normal.Unitize()) return true;
            double tol = 1e-8 * (1.0 + GetBoundingBox(true).Diagonal.Length);
            return Points.All(p => Math.Abs((p - Points[0]) * normal) <= tol);
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Points);

        public override bool Transform(Transform xform)
        {
            Points = Points.Select(xform.Apply).ToList();
            return true;
        }

        public Curve DuplicateCurve()
        {
            var copy = (Curve)MemberwiseClone();
            copy.Points = new List<Point3d>(Points);
            return copy;
        }

        /// <summary>
        /// Only the point order flips and the domain is left as it was, where Rhino changes a
        /// domain of [a,b] to [-b,-a].
        /// </summary>
        public bool Reverse()
        {
            Points.Reverse();
            return true;
        }

        /// <summary>Moves the end onto the start when they are within tolerance, else closes with a segment.</summary>
        public bool MakeClosed(double tolerance)
        {
            if (IsClosed || Points.Count < 3) return IsClosed;
            if (Points[0].DistanceTo(Points[Points.Count - 1]) <= tolerance)
                Points[Points.Count - 1] = Points[0];
            else
                Points.Add(Points[0]);
            return true;
        }

        public CurveOrientation ClosedCurveOrientation(Plane upPlane)
        {
            if (!IsClosed) return CurveOrientation.Undefined;
            double area = 0.0;
            for (int i = 1; i < Points.Count; i++)
            {
                upPlane.ClosestParameter(Points[i - 1], out double u0, out double v0);
                upPlane.ClosestParameter(Points[i], out double u1, out double v1);
                area += u0 * v1 - u1 * v0;
            }
            if (Math.Abs(area) <= Tiny) return CurveOrientation.Undefined;
            return area > 0 ? CurveOrientation.CounterClockwise : CurveOrientation.Clockwise;
        }

        /// <summary>Leaves the curve as it is: nothing to simplify in a chain of points.</summary>
        public Curve Simplify(CurveSimplifyOptions options, double distanceTolerance, double angleToleranceRadians) => null;

        /// <summary>Origin on the curve, Z along the tangent, Y the world's up made perpendicular to it.</summary>
        public bool PerpendicularFrameAt(double t, out Plane plane)
        {
            plane = Plane.WorldXY;
            if (!IsValid) return false;

            double s = _domain.Length == 0 ? 0 : (t - _domain.T0) / _domain.Length * GetLength();
            int i = 0;
            double walked = 0.0;
            while (i < Points.Count - 2 && walked + Points[i + 1].DistanceTo(Points[i]) < s)
            {
                walked += Points[i + 1].DistanceTo(Points[i]);
                i++;
            }

            var tangent = (Points[i + 1] - Points[i]).Unit();
            double f = Math.Max(0.0, Math.Min(1.0, (s - walked) / Points[i + 1].DistanceTo(Points[i])));
            plane = PerpendicularPlane(Points[i] + (Points[i + 1] - Points[i]) * f, tangent);
            return true;
        }

        private static Plane PerpendicularPlane(Point3d origin, Vector3d tangent)
        {
            // Each frame is built from world Z, or world Y when the tangent is vertical, at that
            // point alone, where Rhino turns its perpendicular frames as little as possible from
            // one point to the next along the curve.
            var up = Math.Abs(tangent.Z) > 1.0 - 1e-9 ? Vector3d.YAxis : Vector3d.ZAxis;
            var y = (up - tangent * (up * tangent)).Unit();
            return new Plane(origin, Vector3d.CrossProduct(y, tangent), y);
        }

        /// <summary>Chains curves end to end within the tolerance.</summary>
        public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance)
        {
            var pool = inputCurves.Where(c => c != null && c.Points.Count > 1).Select(c => c.DuplicateCurve()).ToList();
            var result = new List<Curve>();
            while (pool.Count > 0)
            {
                var chain = new PolyCurve();
                chain.Append(pool[0]);
                pool.RemoveAt(0);
                bool grew = true;
                while (grew && !chain.IsClosed)
                {
                    grew = false;
                    foreach (var c in pool)
                    {
                        bool atEnd = true;
                        if (Near(chain.End, c.End, joinTolerance)) c.Reverse();
                        else if (Near(chain.Start, c.End, joinTolerance)) atEnd = false;
                        else if (Near(chain.Start, c.Start, joinTolerance)) { c.Reverse(); atEnd = false; }
                        else if (!Near(chain.End, c.Start, joinTolerance)) continue;

                        chain.Join(c, atEnd, true);
                        pool.Remove(c);
                        grew = true;
                        break;
                    }
                }
                if (chain.Points.Count > 3 && Near(chain.Start, chain.End, joinTolerance))
                    chain.Points[chain.Points.Count - 1] = chain.Start;
                result.Add(chain.SegmentCount == 1 ? chain.First : chain);
            }
            return result.ToArray();
        }

        internal Point3d Start => Points[0];
        internal Point3d End => Points[Points.Count - 1];
        private static bool Near(Point3d a, Point3d b, double tolerance) => a.DistanceTo(b) <= Math.Max(tolerance, Tiny);
    }

    public class LineCurve : Curve
    {
        public LineCurve(Point3d from, Point3d to) { SetPoints(new[] { from, to }); }
    }

    public class PolylineCurve : Curve
    {
        public PolylineCurve(IEnumerable<Point3d> points) { SetPoints(points); }
    }

    public class NurbsCurve : Curve
    {
        internal NurbsCurve(IEnumerable<Point3d> points) { SetPoints(points); }
    }

    public class ArcCurve : Curve
    {
        public ArcCurve(Arc arc) { SetPoints(arc.Sample()); }
    }

    public class PolyCurve : Curve
    {
        private readonly List<Curve> _segments = new List<Curve>();

        public int SegmentCount => _segments.Count;
        internal Curve First => _segments[0];

        public bool Append(Curve curve)
        {
            if (curve == null || curve.Points.Count < 2) return false;
            Join(curve.DuplicateCurve(), true, false);
            return true;
        }

        /// <summary>Adds a segment at the end or the start; a merged joint keeps one point.</summary>
        internal void Join(Curve curve, bool atEnd, bool mergeJoint)
        {
            var points = new List<Point3d>(Points);
            int skip = mergeJoint && points.Count > 0 ? 1 : 0;
            if (atEnd)
            {
                points.AddRange(curve.Points.Skip(skip));
                _segments.Add(curve);
            }
            else
            {
                points.InsertRange(0, curve.Points.Take(curve.Points.Count - skip));
                _segments.Insert(0, curve);
            }
            SetPoints(points);
        }
    }

    public class Polyline : List<Point3d>
    {
        public Polyline(IEnumerable<Point3d> points) : base(points) { }

        public NurbsCurve ToNurbsCurve() => new NurbsCurve(this);
    }

    public struct Circle
    {
        public Circle(Plane plane, double radius) { Plane = plane; Radius = radius; }

        public Plane Plane { get; }
        public double Radius { get; }

        public NurbsCurve ToNurbsCurve()
        {
            var plane = Plane;
            double r = Radius;
            // The circle becomes a 64-sided inscribed polygon closed by repeating its first point,
            // not the exact rational curve Rhino builds, so its length and enclosed area come out
            // slightly short of the true circle's.
            int n = (int)Curve.SegmentsPerTurn;
            var points = Enumerable.Range(0, n)
                .Select(i => plane.PointAt(r * Math.Cos(2 * Math.PI * i / n), r * Math.Sin(2 * Math.PI * i / n)))
                .ToList();
            points.Add(points[0]);
            return new NurbsCurve(points);
        }
    }

    public struct Arc
    {
        private readonly Point3d _start, _end;
        private readonly Plane _plane;
        private readonly double _radius, _angle;

        /// <summary>The arc from start through interior to end.</summary>
        public Arc(Point3d startPoint, Point3d pointOnInterior, Point3d endPoint)
        {
            _start = startPoint;
            _end = endPoint;
            var a = pointOnInterior - startPoint;
            var b = endPoint - startPoint;
            var n = Vector3d.CrossProduct(a, b);
            double nn = n * n;
            if (nn <= 1e-24)
            {
                _plane = Plane.WorldXY;
                _radius = _angle = 0.0;
                return;
            }

            // Circumcentre of the three points.
            var toCentre = (Vector3d.CrossProduct(n, a) * (b * b) + Vector3d.CrossProduct(b, n) * (a * a)) * (1.0 / (2.0 * nn));
            var centre = startPoint + toCentre;
            _radius = toCentre.Length;
            _plane = new Plane(centre, startPoint - centre, Vector3d.CrossProduct(n, startPoint - centre));
            _plane.ClosestParameter(endPoint, out double u, out double v);
            _angle = Math.Atan2(v, u);
            if (_angle <= 0) _angle += 2 * Math.PI;
        }

        public bool IsValid => _radius > 0.0;

        internal IEnumerable<Point3d> Sample()
        {
            if (!IsValid) return new[] { _start, _end };
            int n = Math.Max(2, (int)Math.Ceiling(_angle / (2 * Math.PI) * Curve.SegmentsPerTurn));
            var plane = _plane;
            double r = _radius, angle = _angle;
            var points = Enumerable.Range(0, n + 1)
                .Select(i => plane.PointAt(r * Math.Cos(angle * i / n), r * Math.Sin(angle * i / n)))
                .ToList();
            points[0] = _start;
            points[n] = _end;
            return points;
        }
    }
}
