// Stand-in for Rhino (RhinoCommon), the CAD host that can't be had here: points, vectors, planes and transforms.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public double X, Y, Z;

        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);

        public double DistanceTo(Point3d other) => (this - other).Length;

        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator *(double s, Point3d p) => new Point3d(s * p.X, s * p.Y, s * p.Z);
        public static explicit operator Vector3d(Point3d p) => new Vector3d(p.X, p.Y, p.Z);

        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.###},{1:0.###},{2:0.###}", X, Y, Z);
    }

    public struct Vector3d
    {
        public double X, Y, Z;

        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }

        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d Unset => new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public bool IsTiny() => IsTiny(RhinoMath.ZeroTolerance);
        public bool IsTiny(double tolerance) => Math.Abs(X) <= tolerance && Math.Abs(Y) <= tolerance && Math.Abs(Z) <= tolerance;

        public bool Unitize()
        {
            double len = Length;
            if (!IsValid || len <= 0.0) return false;
            X /= len; Y /= len; Z /= len;
            return true;
        }

        public static double Multiply(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static Vector3d operator *(Vector3d a, double s) => new Vector3d(a.X * s, a.Y * s, a.Z * s);
        public static Vector3d operator *(double s, Vector3d a) => a * s;
        public static double operator *(Vector3d a, Vector3d b) => Multiply(a, b);

        internal Vector3d Unit() { var v = this; v.Unitize(); return v; }
    }

    public struct Interval
    {
        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }

        public double T0 { get; }
        public double T1 { get; }
        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);
        public double Length => T1 - T0;
        public bool IsIncreasing => T0 < T1;
    }

    public struct BoundingBox
    {
        public BoundingBox(IEnumerable<Point3d> points)
        {
            Min = new Point3d(double.MaxValue, double.MaxValue, double.MaxValue);
            Max = new Point3d(double.MinValue, double.MinValue, double.MinValue);
            foreach (var p in points)
            {
                Min = new Point3d(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z));
                Max = new Point3d(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z));
            }
        }

        public Point3d Min { get; }
        public Point3d Max { get; }
        public Vector3d Diagonal => Max - Min;

        public Point3d[] GetCorners()
        {
            var corners = new Point3d[8];
            for (int i = 0; i < 8; i++)
                corners[i] = new Point3d((i & 1) == 0 ? Min.X : Max.X, (i & 2) == 0 ? Min.Y : Max.Y, (i & 4) == 0 ? Min.Z : Max.Z);
            return corners;
        }
    }

    public struct Plane
    {
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            Origin = origin;
            ZAxis = Vector3d.CrossProduct(xDirection, yDirection).Unit();
            XAxis = xDirection.Unit();
            YAxis = Vector3d.CrossProduct(ZAxis, XAxis).Unit();
        }

        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d ZAxis { get; set; }

        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);

        public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;
        internal double DistanceTo(Point3d p) => (p - Origin) * ZAxis;

        internal void ClosestParameter(Point3d p, out double u, out double v)
        {
            u = (p - Origin) * XAxis;
            v = (p - Origin) * YAxis;
        }
    }

    /// <summary>A 4x4 affine transform, row-major, acting on column points.</summary>
    public struct Transform
    {
        private readonly double[] _m;

        private Transform(double[] m) { _m = m; }

        /// <summary>
        /// A default Transform reads as the identity in this stub, whereas in RhinoCommon a
        /// default-constructed Transform is all zeros.
        /// </summary>
        public double this[int row, int column] => _m == null ? (row == column ? 1.0 : 0.0) : _m[row * 4 + column];

        public static Transform Identity => new Transform(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 });

        public static Transform Translation(Vector3d v) =>
            new Transform(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });

        public static Transform Scale(Point3d anchor, double s) =>
            new Transform(new double[] { s, 0, 0, anchor.X * (1 - s), 0, s, 0, anchor.Y * (1 - s), 0, 0, s, anchor.Z * (1 - s), 0, 0, 0, 1 });

        /// <summary>Maps a point given in plane0's coordinates to the same coordinates in plane1.</summary>
        public static Transform PlaneToPlane(Plane plane0, Plane plane1)
        {
            var m = new double[16];
            Vector3d[] a = { plane0.XAxis, plane0.YAxis, plane0.ZAxis };
            Vector3d[] b = { plane1.XAxis, plane1.YAxis, plane1.ZAxis };
            for (int r = 0; r < 3; r++)
            {
                for (int c = 0; c < 3; c++)
                    m[r * 4 + c] = Get(b[0], r) * Get(a[0], c) + Get(b[1], r) * Get(a[1], c) + Get(b[2], r) * Get(a[2], c);
            }
            var o = (Vector3d)plane0.Origin;
            for (int r = 0; r < 3; r++)
                m[r * 4 + 3] = Get((Vector3d)plane1.Origin, r) - (m[r * 4] * o.X + m[r * 4 + 1] * o.Y + m[r * 4 + 2] * o.Z);
            m[15] = 1;
            return new Transform(m);
        }

        private static double Get(Vector3d v, int i) => i == 0 ? v.X : (i == 1 ? v.Y : v.Z);

        internal Point3d Apply(Point3d p) => new Point3d(
            this[0, 0] * p.X + this[0, 1] * p.Y + this[0, 2] * p.Z + this[0, 3],
            this[1, 0] * p.X + this[1, 1] * p.Y + this[1, 2] * p.Z + this[1, 3],
            this[2, 0] * p.X + this[2, 1] * p.Y + this[2, 2] * p.Z + this[2, 3]);
    }
}
