// Stand-in for Rhino (RhinoCommon), the CAD host that can't be had here: render materials read from .rmtl files.
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Rhino.DocObjects;

namespace Rhino.Render
{
    public abstract class RenderContent
    {
        public string Name { get; set; } = string.Empty;
        public Guid Id { get; } = Guid.NewGuid();

        /// <summary>Reads a render material file: &lt;material name="..." diffuse="r,g,b" /&gt;.</summary>
        public static RenderContent LoadFromFile(string filename)
        {
            var root = XDocument.Load(filename).Root;
            if (root == null || root.Name.LocalName != "material") return null;

            var rgb = ((string)root.Attribute("diffuse") ?? "128,128,128").Split(',')
                .Select(s => int.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();
            return new RenderMaterial
            {
                Name = (string)root.Attribute("name") ?? string.Empty,
                DiffuseColor = Color.FromArgb(rgb[0], rgb[1], rgb[2])
            };
        }
    }

    public class RenderMaterial : RenderContent
    {
        internal Color DiffuseColor { get; set; }

        /// <summary>The classic material that stands for this render material in the document.</summary>
        public Material SimulateMaterial() => new Material { Name = Name, DiffuseColor = DiffuseColor, RenderMaterialInstanceId = Id };
    }
}
