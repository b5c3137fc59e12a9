using System;
using Rhino.Geometry;
using StructLab.Geometry;
using StructLab.Models;
using StructLab.Services;
using Xunit;

namespace StructLab.Tests
{
    public class PublicCallsTests
    {
        [Fact]
        public void TryCreateRhsSolidAlongRail_sweeps_an_open_or_closed_rail_into_one_solid()
        {
            var profile = ProfileCatalogProvider.Rhs.TryGet("RHS 200x100x8");
            var rail = new LineCurve(new Point3d(0, 0, 0), new Point3d(3000, 0, 0));

            Assert.True(HollowSectionGeometryFactory.TryCreateRhsSolidAlongRail(profile, rail, out var brep, out var log), log);
            Assert.True(brep.IsSolid);
            var size = brep.GetBoundingBox(true).Diagonal;
            Assert.Equal(new[] { 3000.0, 100, 200 }, new[] { size.X, size.Y, size.Z });

            var ring = new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(3000, 0, 0), new Point3d(3000, 3000, 0), new Point3d(0, 3000, 0), new Point3d(0, 0, 0) });
            Assert.True(HollowSectionGeometryFactory.TryCreateRhsSolidAlongRail(profile, ring, out brep, out log), log);
            Assert.True(brep.IsSolid);
            Assert.Contains(brep.Vertices, v => Math.Abs(v.Location.Z - (profile.H / 2 - profile.T)) < 1e-6);
        }

        [Fact]
        public void Public_calls_refuse_bad_input_with_their_reason()
        {
            var rail = new LineCurve(new Point3d(0, 0, 0), new Point3d(3000, 0, 0));
            Assert.False(HollowSectionGeometryFactory.TryCreateRhsSolidAlongRail(null, rail, out _, out var log));
            Assert.Equal("Null profile.", log);
            Assert.False(HollowSectionGeometryFactory.TryCreateRhsSolidAlongRail(new RhsProfile(), null, out _, out log));
            Assert.Equal("Rail is null/invalid.", log);

            var tooThick = new RhsProfile { H = 40, B = 20, T = 10 };
            var ex = Assert.Throws<InvalidOperationException>(() => HollowSectionGeometryFactory.BuildRhsSectionCurves(tooThick));
            Assert.EndsWith("Wall too thick for B/H.", ex.Message);

            var openPart = Plate(0).ToBrep();
            Assert.False(SurfaceAlignment.AlignBrepToSurface(openPart, Plate(0), AlignmentMode.Top, 0.001, 100, out _, out var reason));
            Assert.Equal("Part must be a closed solid Brep.", reason);
        }

        [Theory]
        [InlineData(AlignmentMode.Centered, 0)]
        [InlineData(AlignmentMode.Top, -100)]
        [InlineData(AlignmentMode.Bottom, 100)]
        public void AlignBrepToSurface_seats_a_solid_half_its_thickness_along_the_target_normal(AlignmentMode mode, double dz)
        {
            var part = Brep.CreateFromOffsetFace(Plate(0).ToBrep().Faces[0], 100, 0.001, true, true);

            Assert.True(SurfaceAlignment.AlignBrepToSurface(part, Plate(500), mode, 0.001, 100, out var xform, out _));
            Assert.Equal(new[] { 0.0, 0, dz }, new[] { xform[0, 3], xform[1, 3], xform[2, 3] });
            Assert.Equal(new[] { 1.0, 1, 1 }, new[] { xform[0, 0], xform[1, 1], xform[2, 2] });

            Assert.True(SurfaceAlignment.AlignBrepToSurface(part, Plate(500), mode, 0.001, out xform, out _));
            Assert.Equal(0.0, xform[2, 3]);
        }

        [Fact]
        public void SurfaceAlignment_helpers_read_a_vertical_plate_by_its_large_faces_and_keep_the_target_normal()
        {
            var diamond = new PolylineCurve(new[] { new Point3d(0, 0, -1000), new Point3d(0, 50, 0), new Point3d(0, 0, 1000), new Point3d(0, -50, 0), new Point3d(0, 0, -1000) });
            var part = Brep.CreateFromOffsetFace(Brep.CreatePlanarBreps(new[] { diamond }, 0.001)[0].Faces[0], 10, 0.001, false, true);
            Assert.True(SurfaceAlignment.TryGetTopBottomFaces(part, 0.001, out var top, out var bottom));
            Assert.Equal(new[] { 1.0, -1 }, new[] { top.NormalAt(0, 0).X, bottom.NormalAt(0, 0).X });

            var plane = new Plane(Point3d.Origin, new Vector3d(1, 0, -1), Vector3d.YAxis);
            var normal = plane.ZAxis;
            SurfaceAlignment.StabilizePlaneAxes(Plate(0).ToBrep().Faces[0], ref plane);
            Assert.True((plane.ZAxis - normal).Length < 1e-9);
        }

        private static PlaneSurface Plate(double z) =>
            new PlaneSurface(new Plane(new Point3d(0, 0, z), Vector3d.XAxis, Vector3d.YAxis), new Interval(0, 1000), new Interval(0, 500));
    }
}
