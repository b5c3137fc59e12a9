using System.IO;
using System.Linq;
using StructLab.Services;
using Xunit;

namespace StructLab.Tests
{
    public class PanelTests
    {
        private const int Lines = 0;

        [Fact]
        public void Loading_registers_the_panel_that_the_StructLab_command_opens()
        {
            using (var s = new Session().Open())
            {
                Assert.Equal("StructLab", s.Form.Text);
                Assert.Equal(new[] { "Lines", "Surfaces" }, s.Pages.Cast<System.Windows.Forms.TabPage>().Select(p => p.Text));
                Assert.Equal("Beam", s.Input(Lines, "Element Type").Text);
                Assert.Equal("Suspended Slab", s.Input(1, "Element Name").Text);
            }
        }

        [Fact]
        public void Lines_choices_fill_the_next_list_and_show_the_rows_of_the_shape()
        {
            using (var s = new Session().Open())
            {
                s.Set(Lines, "Element Type", "Brace");
                Assert.Equal(new[] { "Brace", "Cross-brace (X-brace)", "K-brace", "Cable brace", "Rod brace" }, s.Items(Lines, "Element Name"));
                Assert.Equal("Brace", s.Input(Lines, "Element Name").Text);

                Assert.True(s.Shown(Lines, "Width (mm)") && s.Shown(Lines, "Height (mm)"));
                Assert.False(s.Shown(Lines, "Diameter (mm)") || s.Shown(Lines, "Profile Type"));

                s.Set(Lines, "Section shape", "Circular");
                Assert.True(s.Shown(Lines, "Diameter (mm)"));
                Assert.False(s.Shown(Lines, "Width (mm)") || s.Shown(Lines, "Profile Size"));

                s.Set(Lines, "Section shape", "Structural Profile");
                Assert.True(s.Shown(Lines, "Profile Type") && s.Shown(Lines, "Profile Size"));
                Assert.False(s.Shown(Lines, "Diameter (mm)") || s.Shown(Lines, "Height (mm)"));

                foreach (var type in s.Items(Lines, "Profile Type"))
                {
                    s.Set(Lines, "Profile Type", type);
                    var sizes = s.Items(Lines, "Profile Size");
                    Assert.NotEmpty(sizes);
                    Assert.All(sizes, size => Assert.NotNull(Lookup(type, size)));
                }
            }
        }

        [Fact]
        public void Every_material_of_the_panel_finds_its_family_render_material()
        {
            var families = new[] { "Solid Timber", "Glulam", "Baubuche", "LVL", "CLT", "OSB", "Concrete", "Steel" };
            using (var s = new Session().Open())
            {
                foreach (var material in s.Items(Lines, "Material").Concat(s.Items(1, "Material")))
                {
                    var file = Path.GetFileNameWithoutExtension(MaterialLoader.FindBestRmtlPath(material));
                    Assert.Equal(families.Single(f => material.StartsWith(f)), file);
                }
            }
        }

        [Fact]
        public void Catalogue_look_up_ignores_case_and_answers_null_for_an_unknown_name()
        {
            Assert.Equal("HEA 200", ProfileCatalogProvider.Instance.TryGet("hea 200").Name);
            Assert.Equal(300, ProfileCatalogProvider.Ipe.TryGet("ipe 300").H);
            Assert.Equal(8, ProfileCatalogProvider.Rhs.TryGet("rhs 200X100X8").T);
            Assert.Equal(168.3, ProfileCatalogProvider.Chs.TryGet("chs 168.3x6.3").D);
            Assert.Null(ProfileCatalogProvider.Heb.TryGet("HEB 999"));
            Assert.Null(ProfileCatalogProvider.Shs.TryGet("RHS 200x100x8"));
            Assert.Null(ProfileCatalogProvider.Hem.TryGet(null));
        }

        private static object Lookup(string type, string size)
        {
            switch (type)
            {
                case "HEA": return ProfileCatalogProvider.Instance.TryGet(size);
                case "HEB": return ProfileCatalogProvider.Heb.TryGet(size);
                case "HEM": return ProfileCatalogProvider.Hem.TryGet(size);
                case "IPE": return ProfileCatalogProvider.Ipe.TryGet(size);
                case "RHS": return ProfileCatalogProvider.Rhs.TryGet(size);
                case "SHS": return ProfileCatalogProvider.Shs.TryGet(size);
                default: return ProfileCatalogProvider.Chs.TryGet(size);
            }
        }
    }
}
