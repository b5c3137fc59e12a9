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
    }
}
