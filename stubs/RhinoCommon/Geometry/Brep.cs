// Stand-in for Rhino (RhinoCommon), the CAD host that can't be had here: a plain polyhedral kernel.
// A Brep is a set of planar polygon faces, each an outer loop and possibly holes; surfaces are planar.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    /// <summary>
    /// Every face here lies flat in a fixed frame, and edges are found by welding loop corners that
    /// sit within a tolerance onto shared indices; IsSolid, JoinBreps, CapPlanarHoles, NakedEdges
    /// and BrepPlane all read those welded edges rather than any surface geometry.
    /// </summary>
    public abstract class Surface : GeometryBase
    {
        internal Plane Frame = Plane.WorldXY;
        internal Interval U, V;

        public Interval Domain(int direction) => direction == 0 ? U : V;
        /// <summary>
        /// The frame's Z axis is returned for every parameter, where Rhino evaluates the surface at
        /// the given point.
        /// </summary>
        public Vector3d NormalAt(double u, double v) => Frame.ZAxis;
        /// <summary>
        /// This always gives true and ignores the tolerance, where Rhino tests the surface against
        /// it.
        /// </summary>
        public bool IsPlanar(double tolerance) => true;

        public bool TryGetPlane(out Plane plane)
        {
            plane = Frame;
            return true;
        }

        public bool FrameAt(double u, double v, out Plane frame)
        {
            frame = Frame;
            frame.Origin = Frame.PointAt(u, v);
            return true;
        }

        public bool ClosestPoint(Point3d testPoint, out double u, out double v)
        {
            Frame.ClosestParameter(testPoint, out u, out v);
            u = Math.Max(U.Min, Math.Min(U.Max, u));
            v = Math.Max(V.Min, Math.Min(V.Max, v));
            return true;
        }

        public abstract Brep ToBrep();
    }

    public class PlaneSurface : Surface
    {
        public PlaneSurface(Plane plane, Interval xExtents, Interval yExtents)
        {
            Frame = plane;
            U = xExtents;
            V = yExtents;
        }

        private List<Point3d> Corners() => new List<Point3d>
        {
            Frame.PointAt(U.T0, V.T0), Frame.PointAt(U.T1, V.T0), Frame.PointAt(U.T1, V.T1), Frame.PointAt(U.T0, V.T1)
        };

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Corners());
        public override Brep ToBrep() => new Brep(new[] { new BrepFace(new List<List<Point3d>> { Corners() }) });
    }

    public sealed class BrepFace : Surface
    {
        internal List<List<Point3d>> Loops;

        internal BrepFace(List<List<Point3d>> loops)
        {
            Loops = loops;
            var n = Brep.Newell(loops[0]).Unit();
            var x = (loops[0][1] - loops[0][0]).Unit();
            Frame = new Plane(loops[0][0], x, Vector3d.CrossProduct(n, x));
            var uv = loops[0].Select(p => { Frame.ClosestParameter(p, out double a, out double b); return new[] { a, b }; }).ToList();
            U = new Interval(uv.Min(c => c[0]), uv.Max(c => c[0]));
            V = new Interval(uv.Min(c => c[1]), uv.Max(c => c[1]));
        }

        internal BrepFace Map(Func<Point3d, Point3d> f) => new BrepFace(Loops.Select(l => l.Select(f).ToList()).ToList());
        internal BrepFace Flipped() => new BrepFace(Loops.Select(l => Enumerable.Reverse(l).ToList()).ToList());

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Loops.SelectMany(l => l));
        public override Brep ToBrep() => new Brep(new[] { Map(p => p) });
    }

    public sealed class BrepFaceList : IEnumerable<BrepFace>
    {
        private readonly List<BrepFace> _faces;

        internal BrepFaceList(List<BrepFace> faces) { _faces = faces; }

        public int Count => _faces.Count;
        public BrepFace this[int index] => _faces[index];
        public IEnumerator<BrepFace> GetEnumerator() => _faces.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class BrepVertex
    {
        internal BrepVertex(Point3d location) { Location = location; }

        public Point3d Location { get; }
    }

    public sealed class Brep : GeometryBase
    {
        private const double Tiny = 1e-9;
        private List<BrepFace> _faces;

        internal Brep(IEnumerable<BrepFace> faces) { _faces = faces.ToList(); }

        public BrepFaceList Faces => new BrepFaceList(_faces);
        public IEnumerable<BrepVertex> Vertices
        {
            get
            {
                var welder = new Welder(Tiny);
                foreach (var p in _faces.SelectMany(f => f.Loops).SelectMany(l => l)) welder.Id(p);
                return welder.Points.Select(p => new BrepVertex(p)).ToList();
            }
        }

        /// <summary>
        /// This only checks that there is at least one face, where Rhino's IsValid also checks
        /// topology and geometry.
        /// </summary>
        public override bool IsValid => _faces.Count > 0;

        /// <summary>True when every edge is shared by exactly two faces.</summary>
        public bool IsSolid
        {
            get
            {
                var edges = Edges(new Welder(Tiny));
                return edges.Count > 0 && edges.Values.All(e => e.Count == 2);
            }
        }

        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(_faces.SelectMany(f => f.Loops).SelectMany(l => l));

        public override bool Transform(Transform xform)
        {
            _faces = _faces.Select(f => f.Map(xform.Apply)).ToList();
            return true;
        }

        public void Append(Brep other) => _faces.AddRange(other._faces);

        /// <summary>Leaves the faces as they are.</summary>
        public bool MergeCoplanarFaces(double tolerance) => false;

        /// <summary>Closes each planar loop of open edges with a face.</summary>
        public Brep CapPlanarHoles(double tolerance)
        {
            var caps = new List<BrepFace>();
            foreach (var loop in Chain(NakedEdges(tolerance), tolerance))
            {
                var n = Newell(loop).Unit();
                if (loop.Count > 2 && loop.All(p => Math.Abs((p - loop[0]) * n) <= tolerance))
                    caps.Add(new BrepFace(new List<List<Point3d>> { loop }));
            }
            return caps.Count == 0 ? null : new Brep(_faces.Concat(caps));
        }

        /// <summary>Faces from closed planar loops: the largest loop a boundary, loops inside it its holes.</summary>
        public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance)
        {
            var loops = inputLoops.Where(c => c != null && c.IsClosed && c.IsPlanar()).Select(c => c.Ring)
                .OrderByDescending(l => Newell(l).Length).ToList();
            var faces = new List<BrepFace>();
            foreach (var loop in loops)
            {
                var host = faces.FirstOrDefault(f => loop.All(p => Math.Abs(f.Frame.DistanceTo(p)) <= tolerance) && Inside(f, loop[0]));
                if (host != null) host.Loops.Add(loop);
                else faces.Add(new BrepFace(new List<List<Point3d>> { loop }));
            }
            return faces.Count == 0 ? null : faces.Select(f => new Brep(new[] { f })).ToArray();
        }

        /// <summary>Joins breps that share edges: one brep for each connected group.</summary>
        public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance)
        {
            var breps = brepsToJoin.Where(b => b != null && b.IsValid).ToList();
            var welder = new Welder(tolerance);
            var group = Enumerable.Range(0, breps.Count).ToArray();
            Func<int, int> root = null;
            root = i => group[i] == i ? i : (group[i] = root(group[i]));
            var owner = new Dictionary<(int, int), int>();
            for (int i = 0; i < breps.Count; i++)
            {
                foreach (var key in breps[i].Edges(welder).Keys)
                {
                    if (owner.TryGetValue(key, out int j)) group[root(i)] = root(j);
                    else owner[key] = i;
                }
            }

            return Enumerable.Range(0, breps.Count).GroupBy(root)
                .Select(g => new Brep(g.SelectMany(i => breps[i]._faces).Select(f => f.Map(p => welder.Points[welder.Id(p)]))))
                .ToArray();
        }

        /// <summary>Not available in this kernel: reports failure.</summary>
        public static Brep[] CreateBooleanDifference(Brep firstBrep, Brep secondBrep, double tolerance) => null;

        /// <summary>Thickens a planar face by the signed distance, to one side or to both, into a solid whose faces point out.</summary>
        public static Brep CreateFromOffsetFace(BrepFace face, double offsetDistance, double offsetTolerance, bool bothSides, bool createSolid)
        {
            // offsetTolerance and createSolid are never read, so the result is always a closed set
            // of side, top and bottom faces, where Rhino returns only the offset surface when
            // createSolid is false.
            if (face == null || Math.Abs(offsetDistance) <= Tiny) return null;
            var n = face.Frame.ZAxis;
            var bottom = face.Map(p => p - n * (bothSides ? offsetDistance : 0.0));
            var top = face.Map(p => p + n * offsetDistance);
            var faces = new List<BrepFace> { bottom.Flipped(), top };
            for (int l = 0; l < bottom.Loops.Count; l++)
            {
                var b = bottom.Loops[l];
                var t = top.Loops[l];
                for (int i = 0; i < b.Count; i++)
                {
                    int j = (i + 1) % b.Count;
                    faces.Add(new BrepFace(new List<List<Point3d>> { new List<Point3d> { b[i], b[j], t[j], t[i] } }));
                }
            }
            return new Brep(offsetDistance > 0 ? faces : faces.Select(f => f.Flipped()));
        }

        internal static Vector3d Newell(IList<Point3d> loop)
        {
            var n = Vector3d.Zero;
            for (int i = 0; i < loop.Count; i++)
            {
                var a = loop[i];
                var b = loop[(i + 1) % loop.Count];
                n += new Vector3d((a.Y - b.Y) * (a.Z + b.Z), (a.Z - b.Z) * (a.X + b.X), (a.X - b.X) * (a.Y + b.Y));
            }
            return n;
        }

        internal List<Tuple<Point3d, Point3d>> NakedEdges(double tolerance) =>
            Edges(new Welder(tolerance)).Values.Where(e => e.Count == 1).Select(e => e[0]).ToList();

        private Dictionary<(int, int), List<Tuple<Point3d, Point3d>>> Edges(Welder welder)
        {
            var edges = new Dictionary<(int, int), List<Tuple<Point3d, Point3d>>>();
            foreach (var loop in _faces.SelectMany(f => f.Loops))
            {
                for (int i = 0; i < loop.Count; i++)
                {
                    var a = loop[i];
                    var b = loop[(i + 1) % loop.Count];
                    int ia = welder.Id(a), ib = welder.Id(b);
                    if (ia == ib) continue;
                    var key = (Math.Min(ia, ib), Math.Max(ia, ib));
                    if (!edges.TryGetValue(key, out var list)) edges[key] = list = new List<Tuple<Point3d, Point3d>>();
                    list.Add(Tuple.Create(a, b));
                }
            }
            return edges;
        }

        /// <summary>Chains edges into closed loops of points.</summary>
        private static List<List<Point3d>> Chain(List<Tuple<Point3d, Point3d>> edges, double tolerance)
        {
            var curves = Curve.JoinCurves(edges.Select(e => new LineCurve(e.Item1, e.Item2)), tolerance);
            return curves.Where(c => c.IsClosed).Select(c => c.Ring).ToList();
        }

        private static bool Inside(BrepFace face, Point3d p)
        {
            face.Frame.ClosestParameter(p, out double x, out double y);
            bool inside = false;
            var loop = face.Loops[0];
            for (int i = 0, j = loop.Count - 1; i < loop.Count; j = i++)
            {
                face.Frame.ClosestParameter(loop[i], out double xi, out double yi);
                face.Frame.ClosestParameter(loop[j], out double xj, out double yj);
                if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi) inside = !inside;
            }
            return inside;
        }

        /// <summary>Gives points within the tolerance of each other one index.</summary>
        private sealed class Welder
        {
            private readonly double _size;
            private readonly Dictionary<(long, long, long), List<int>> _cells = new Dictionary<(long, long, long), List<int>>();
            internal readonly List<Point3d> Points = new List<Point3d>();

            internal Welder(double tolerance) { _size = Math.Max(tolerance, Tiny); }

            internal int Id(Point3d p)
            {
                long cx = (long)Math.Floor(p.X / _size), cy = (long)Math.Floor(p.Y / _size), cz = (long)Math.Floor(p.Z / _size);
                for (long dx = -1; dx <= 1; dx++)
                    for (long dy = -1; dy <= 1; dy++)
                        for (long dz = -1; dz <= 1; dz++)
                        {
                            if (!_cells.TryGetValue((cx + dx, cy + dy, cz + dz), out var ids)) continue;
                            foreach (int id in ids)
                                if (Points[id].DistanceTo(p) <= _size) return id;
                        }

                if (!_cells.TryGetValue((cx, cy, cz), out var cell)) _cells[(cx, cy, cz)] = cell = new List<int>();
                cell.Add(Points.Count);
                Points.Add(p);
                return Points.Count - 1;
            }
        }
    }

    public sealed class AreaMassProperties
    {
        private AreaMassProperties(double area, Point3d centroid) { Area = area; Centroid = centroid; }

        public double Area { get; }
        public Point3d Centroid { get; }

        /// <summary>Area and centroid of a planar face, its holes taken out.</summary>
        public static AreaMassProperties Compute(BrepFace face)
        {
            if (face == null) return null;
            double area = 0.0, mx = 0.0, my = 0.0;
            for (int l = 0; l < face.Loops.Count; l++)
            {
                var uv = face.Loops[l].Select(p => { face.Frame.ClosestParameter(p, out double u, out double v); return new[] { u, v }; }).ToList();
                double a = 0.0, cx = 0.0, cy = 0.0;
                for (int i = 0; i < uv.Count; i++)
                {
                    var p = uv[i];
                    var q = uv[(i + 1) % uv.Count];
                    double cross = p[0] * q[1] - q[0] * p[1];
                    a += cross / 2;
                    cx += (p[0] + q[0]) * cross / 6;
                    cy += (p[1] + q[1]) * cross / 6;
                }
                double sign = (l == 0) == (a > 0) ? 1.0 : -1.0;
                area += sign * a;
                mx += sign * cx;
                my += sign * cy;
            }
            if (Math.Abs(area) <= Tiny) return null;
            return new AreaMassProperties(Math.Abs(area), face.Frame.PointAt(mx / area, my / area));
        }

        private const double Tiny = 1e-12;
    }

    /// <summary>Carries a section along a rail: between rail points it is extruded, at each bend mitred.</summary>
    public sealed class SweepOneRail
    {
        /// <summary>
        /// AngleToleranceRadians, SweepTolerance and GlobalShapeBlending are stored but never read
        /// by PerformSweep, which builds flat mitred quads between projected copies of the section
        /// instead of Rhino's smooth swept surfaces.
        /// </summary>
        public double AngleToleranceRadians { get; set; }
        public double SweepTolerance { get; set; }
        public bool GlobalShapeBlending { get; set; }
        public bool ClosedSweep { get; set; }

        public Brep[] PerformSweep(Curve rail, Curve crossSection)
        {
            if (rail == null || crossSection == null || !rail.IsValid || crossSection.Points.Count < 2) return new Brep[0];

            var path = rail.Points;
            bool closed = ClosedSweep && rail.IsClosed;
            bool sectionClosed = crossSection.IsClosed;
            var ring = crossSection.Ring;
            Func<int, Vector3d> dir = k => (path[k] - path[k - 1]).Unit();

            if (closed)
                ring = Project(ring, dir(1), (dir(path.Count - 1) + dir(1)).Unit(), path[0]);
            var rings = new List<List<Point3d>> { ring };
            for (int k = 1; k < path.Count; k++)
            {
                var d = dir(k);
                var n = k < path.Count - 1 ? (d + dir(k + 1)).Unit() : (closed ? (d + dir(1)).Unit() : d);
                rings.Add(Project(rings[k - 1], d, n, path[k]));
            }
            if (closed) rings[rings.Count - 1] = rings[0];

            var faces = new List<BrepFace>();
            int m = ring.Count;
            for (int k = 0; k + 1 < rings.Count; k++)
            {
                for (int i = 0; i < (sectionClosed ? m : m - 1); i++)
                {
                    int j = (i + 1) % m;
                    var quad = new List<Point3d> { rings[k][i], rings[k][j], rings[k + 1][j], rings[k + 1][i] };
                    faces.Add(new BrepFace(new List<List<Point3d>> { quad }));
                }
            }
            return new[] { new Brep(faces) };
        }

        /// <summary>Moves each point along the direction onto the plane through origin with the normal.</summary>
        private static List<Point3d> Project(List<Point3d> points, Vector3d direction, Vector3d normal, Point3d origin) =>
            points.Select(q => q + direction * (((origin - q) * normal) / (direction * normal))).ToList();
    }
}

namespace Rhino.Geometry.Intersect
{
    public static class Intersection
    {
        /// <summary>The brep's open boundary edges that lie on the plane, chained into curves.</summary>
        public static bool BrepPlane(Brep brep, Plane plane, double tolerance, out Curve[] intersectionCurves, out Point3d[] intersectionPoints)
        {
            intersectionPoints = new Point3d[0];
            // Only open boundary edges that lie on the plane are returned, and never any points,
            // where Rhino cuts the whole brep with the plane; a plane through the middle of a
            // closed solid therefore gives no curves here.
            var onPlane = brep.NakedEdges(tolerance)
                .Where(e => Math.Abs(plane.DistanceTo(e.Item1)) <= tolerance && Math.Abs(plane.DistanceTo(e.Item2)) <= tolerance)
                .Select(e => (Curve)new LineCurve(e.Item1, e.Item2));
            intersectionCurves = Curve.JoinCurves(onPlane, tolerance);
            return true;
        }
    }
}
