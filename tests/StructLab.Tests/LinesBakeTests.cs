using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Eto.Forms;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using StructLab.Geometry;
using Xunit;

namespace StructLab.Tests
{
    public class LinesBakeTests
    {
        /// <summary>
        /// Tab index of the line tool; the data of the failure test uses tab 1 for the surface
        /// tool.
        /// </summary>
        private const int Lines = 0;

        [Fact]
        public void Rectangular_bake_sweeps_each_selected_curve_onto_its_rendered_layer()
        {
            using (var s = new Session())
            {
                var beam = s.AddCurve("Beams", 0, 0, 0, 4000, 0, 0);
                var column = s.AddCurve("Cols", 0, 0, 0, 0, 0, 3000);
                // The last test bakes with no sizes set and still gets 200x300, so these two
                // values match what the dialog starts with.
                s.Open().Set(Lines, "Width (mm)", "200").Set(Lines, "Height (mm)", "300").Bake(Lines);

                Assert.Equal(Tuple.Create("Created 2 brep(s) on render layer(s).", MessageBoxType.Information), s.Messages.Single());
                Assert.Equal(new[] { "Bake Geometry" }, s.Doc.UndoRecords);
                var baked = s.Baked();
                Assert.Equal(new[] { "Rendered::Beams", "Rendered::Cols" }, baked.Select(s.LayerOf));
                Assert.All(baked, o => Assert.True(((Brep)o.Geometry).IsSolid));
                // The beam runs 4000 along world X, so its 200 width lies on world Y and its 300
                // height on world Z. The vertical column instead keeps the section's 200 on world
                // X and its 300 on world Y.
                AssertSize(new Vector3d(4000, 200, 300), baked[0]);
                AssertSize(new Vector3d(200, 300, 3000), baked[1]);
                Assert.Equal(Color.Blue, s.Doc.Layers[baked[0].Attributes.LayerIndex].Color);
                Assert.Equal(Color.Red, s.Doc.Layers[baked[1].Attributes.LayerIndex].Color);

                var expected = new[]
                {
                    "Geometry Type=Line", "SectionDimensions=200x300 mm", "Material=Glulam GL24h", "SectionShape=Rectangular",
                    "Alignment=Centered", "ElementType=Beam", "ElementName=Beam"
                };
                Assert.Equal(expected, UserStrings(baked[0]));
                // The source curve gets the same user strings as the solid, less the leading
                // Geometry Type.
                Assert.Equal(expected.Skip(1), UserStrings(s.Find(beam)));
                Assert.Equal("Beams", s.LayerOf(s.Find(beam)));
                Assert.Equal("Cols", s.LayerOf(s.Find(column)));
            }
        }

        [Fact]
        public void Circular_bake_sweeps_the_diameter()
        {
            using (var s = new Session())
            {
                s.AddCurve("Beams", 0, 0, 0, 3000, 0, 0);
                s.Open().Set(Lines, "Section shape", "Circular").Set(Lines, "Diameter (mm)", "150").Bake(Lines);

                var solid = s.Baked().Single();
                Assert.True(((Brep)solid.Geometry).IsSolid);
                AssertSize(new Vector3d(3000, 150, 150), solid);
                Assert.Equal("150 mm", solid.Attributes.GetUserString("SectionDimensions"));
                Assert.Equal("Circular", solid.Attributes.GetUserString("SectionShape"));
            }
        }

        [Theory]
        [InlineData("IPE", "IPE 300", 150, 300)]
        [InlineData("RHS", "RHS 200x100x8", 100, 200)]
        [InlineData("SHS", "SHS 100x100x5", 100, 100)]
        [InlineData("CHS", "CHS 168.3x6.3", 168.3, 168.3)]
        public void Catalogue_profile_bake_gives_one_solid_of_the_catalogue_outer_size(string type, string size, double width, double height)
        {
            using (var s = new Session())
            {
                // An L of two legs, 2000 along X, then 1500 along Y. The first leg is centred on y
                // = 0, so Min.Y is -width/2. The second leg sits at x = 2000, so Max.X is 2000 +
                // width/2. The profile height is the Z extent.
                s.AddCurve("Beams", 0, 0, 0, 2000, 0, 0, 2000, 1500, 0);
                s.Open().Set(Lines, "Section shape", "Structural Profile").Set(Lines, "Profile Type", type).Set(Lines, "Profile Size", size).Bake(Lines);

                var solid = s.Baked().Single();
                Assert.True(((Brep)solid.Geometry).IsSolid);
                var box = solid.Geometry.GetBoundingBox(true);
                Assert.Equal(height, box.Diagonal.Z, 6);
                Assert.Equal(-width / 2, box.Min.Y, 6);
                Assert.Equal(2000 + width / 2, box.Max.X, 6);
                Assert.Equal(type, solid.Attributes.GetUserString("ProfileType"));
                Assert.Equal(size, solid.Attributes.GetUserString("ProfileSize"));
            }
        }

        [Fact]
        public void Bake_gives_the_solid_a_document_material_linked_to_the_family_render_material()
        {
            using (var s = new Session())
            {
                s.AddCurve("Beams", 0, 0, 0, 1000, 0, 0);
                s.Open().Set(Lines, "Material", "Steel S355").Bake(Lines);

                var attributes = s.Baked().Single().Attributes;
                Assert.Equal(ObjectMaterialSource.MaterialFromObject, attributes.MaterialSource);
                var material = s.Doc.Materials[attributes.MaterialIndex];
                Assert.Equal("Steel S355", material.Name);
                var render = Enumerable.Range(0, s.Doc.RenderMaterials.Count).Select(i => s.Doc.RenderMaterials[i]).Single();
                Assert.Equal(render.Id, material.RenderMaterialInstanceId);
                Assert.Equal("Steel S355", render.Name);

                var file = Path.Combine(Path.GetDirectoryName(typeof(StructLabPlugin).Assembly.Location), "Materials", "Steel.rmtl");
                // The expected colour is read from the shipped material file, so editing that file
                // does not break the test.
                var rgb = ((string)XDocument.Load(file).Root.Attribute("diffuse")).Split(',').Select(int.Parse).ToArray();
                Assert.Equal(Color.FromArgb(rgb[0], rgb[1], rgb[2]).ToArgb(), material.DiffuseColor.ToArgb());
            }
        }

        [Fact]
        public void A_document_in_metres_scales_the_typed_millimetres()
        {
            using (var s = new Session(UnitSystem.Meters))
            {
                s.AddCurve("Beams", 0, 0, 0, 4, 0, 0);
                s.Open().Bake(Lines);

                // The document is in metres, so the typed 200x300 mm becomes 0.2 by 0.3, while the
                // user string keeps the typed millimetres.
                AssertSize(new Vector3d(4, 0.2, 0.3), s.Baked().Single());
                Assert.Equal("200x300 mm", s.Baked().Single().Attributes.GetUserString("SectionDimensions"));
            }
        }

        [Theory]
        [InlineData("Centered")]
        [InlineData("Top")]
        [InlineData("Bottom")]
        [InlineData("Left")]
        [InlineData("Right")]
        [InlineData("Top-Left")]
        [InlineData("Top-Right")]
        [InlineData("Bottom-Left")]
        [InlineData("Bottom-Right")]
        public void Rectangles_and_circles_are_placed_by_the_alignment_as_AlignmentUtil_places_sections(string alignment)
        {
            using (var s = new Session())
            {
                s.AddCurve("Beams", 0, 0, 0, 1000, 0, 0);
                s.Open().Set(Lines, "Alignment", alignment).Bake(Lines);
                // A second bake in the same session: baked[0] is the rectangle and baked[1] the
                // circle, which the sections array below follows.
                s.Set(Lines, "Section shape", "Circular").Set(Lines, "Diameter (mm)", "100").Bake(Lines);

                // Dropping the hyphen turns names such as Top-Left into the enum's TopLeft.
                var align = (Alignment)Enum.Parse(typeof(Alignment), alignment.Replace("-", ""));
                var baked = s.Baked();
                var sections = new[] { new Vector3d(200, 300, 0), new Vector3d(100, 100, 0) };
                for (int i = 0; i < 2; i++)
                {
                    // Along a rail on world X, the section's x is world Y and its y world Z.
                    var expected = AlignmentUtil.GetTranslation(new BoundingBox(new[] { Point3d.Origin, Point3d.Origin + sections[i] }), align);
                    var box = baked[i].Geometry.GetBoundingBox(true);
                    Assert.Equal(expected.X, (box.Min.Y + box.Max.Y) / 2, 6);
                    Assert.Equal(expected.Y, (box.Min.Z + box.Max.Z) / 2, 6);
                }
            }
        }

        [Theory]
        [InlineData(0, "Width (mm)", "abc", "Please enter a valid width (mm).")]
        [InlineData(0, "Height (mm)", "0", "Please enter a valid height (mm).")]
        [InlineData(0, "Diameter (mm)", "-5", "Please enter a valid diameter (mm).")]
        [InlineData(1, "Thickness (mm)", "thick", "Please enter a valid thickness (mm).")]
        [InlineData(0, null, null, "Please select one or more curves in Rhino and try again.")]
        [InlineData(1, null, null, "Please select one or more single surfaces in Rhino and try again.")]
        public void A_bad_size_or_no_selection_bakes_nothing_and_tells_the_user(int tab, string field, string value, string message)
        {
            using (var s = new Session())
            {
                if (field != null)
                {
                    s.AddCurve("Beams", 0, 0, 0, 1000, 0, 0);
                    s.AddSurface("Slabs", 0, 0, 0, 1000, 0, 0, 1000, 1000, 0, 0, 1000, 0);
                }
                s.Open();
                // The diameter is tried with Circular chosen, as in the circular bake test.
                if (field == "Diameter (mm)") s.Set(tab, "Section shape", "Circular");
                if (field != null) s.Set(tab, field, value);
                s.Bake(tab);

                Assert.Equal(message, s.Messages.Single().Item1);
                // With nothing selected the dialog only informs; a size it cannot read is a
                // warning.
                Assert.Equal(field == null ? MessageBoxType.Information : MessageBoxType.Warning, s.Messages.Single().Item2);
                Assert.Empty(s.Baked());
            }
        }

        private static void AssertSize(Vector3d expected, RhinoObject obj)
        {
            var size = Session.Size(obj);
            Assert.Equal(expected.X, size.X, 6);
            Assert.Equal(expected.Y, size.Y, 6);
            Assert.Equal(expected.Z, size.Z, 6);
        }

        private static string[] UserStrings(RhinoObject obj)
        {
            var strings = obj.Attributes.GetUserStrings();
            // The key order decides the order that the first test expects.
            return strings.AllKeys.Select(k => k + "=" + strings[k]).ToArray();
        }
    }
}
