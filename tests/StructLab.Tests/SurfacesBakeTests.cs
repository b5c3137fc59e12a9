using System.Linq;
using Rhino.Geometry;
using Xunit;

namespace StructLab.Tests
{
    public class SurfacesBakeTests
    {
        private const int Surfaces = 1;

        [Theory]
        [InlineData("Centered", 2900, 3100)]
        [InlineData("Top", 2800, 3000)]
        [InlineData("Bottom", 3000, 3200)]
        public void Surfaces_bake_thickens_each_selected_surface_to_the_side_of_the_alignment(string alignment, double bottom, double top)
        {
            using (var s = new Session())
            {
                var slab = s.AddSurface("Slabs", 0, 0, 3000, 4000, 0, 3000, 4000, 3000, 3000, 0, 3000, 3000);
                s.Open().Set(Surfaces, "Thickness (mm)", "200").Set(Surfaces, "Alignment", alignment).Bake(Surfaces);

                Assert.Equal("Created 1 solid surface(s).", s.Messages.Single().Item1);
                var solid = s.Baked().Single();
                Assert.Equal("Rendered::Slabs", s.LayerOf(solid));
                Assert.True(((Brep)solid.Geometry).IsSolid);
                var box = solid.Geometry.GetBoundingBox(true);
                Assert.Equal(new[] { 0.0, 0.0, bottom, 4000, 3000, top }, new[] { box.Min.X, box.Min.Y, box.Min.Z, box.Max.X, box.Max.Y, box.Max.Z }.Select(v => System.Math.Round(v, 6)));

                var strings = solid.Attributes.GetUserStrings();
                Assert.Equal(
                    new[] { "Geometry Type=Surface", "WallThickness=200 mm", "Material=Glulam GL24h", "ElementType=Floor / Slab", "ElementName=Suspended Slab", "Alignment=" + alignment },
                    strings.AllKeys.Select(k => k + "=" + strings[k]));
                Assert.Equal("Slabs", s.LayerOf(s.Find(slab)));
                Assert.Equal("200 mm", s.Find(slab).Attributes.GetUserString("WallThickness"));
                Assert.Equal("Glulam GL24h", s.Doc.Materials[solid.Attributes.MaterialIndex].Name);
            }
        }
    }
}
