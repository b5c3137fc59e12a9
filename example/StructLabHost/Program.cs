// The example host: does Rhino's part for the StructLab plug-in and no more.
// It reads a scene into a new document (the user's drawn and selected curves and surfaces), loads the plug-in,
// runs the StructLab command, runs the UI loop until the panel's window is closed, then lists the document.
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.PlugIns;

namespace StructLabHost
{
    internal static class Program
    {
        /// <summary>
        /// New layers take these colours in turn, chosen by the layer count before the add: with 0
        /// layers the new one gets Red, with 6 it gets Blue (6 % 5 = 1).
        /// </summary>
        private static readonly Color[] LayerColors = { Color.Red, Color.Blue, Color.Green, Color.Orange, Color.Purple };

        [STAThread]
        private static int Main(string[] args)
        {
            // Exit codes: 2 for a wrong argument count or an absent file, 1 when the plug-in fails
            // to load, and 0 after the listing.
            if (args.Length != 1 || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: StructLabHost.exe <scene file>");
                return 2;
            }

            var doc = new RhinoDoc();
            RhinoDoc.ActiveDoc = doc;
            ReadScene(doc, args[0]);

            if (!PlugIn.LoadPlugIn(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StructLab.dll")))
                return 1;
            RhinoApp.RunScript("StructLab", true);

            // The last form open after the command is taken as the panel's window, and
            // Application.Run returns when it closes; with no form open, the listing follows at
            // once.
            var window = System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().LastOrDefault();
            if (window != null)
                System.Windows.Forms.Application.Run(window);

            List(doc);
            return 0;
        }

        /// <summary>One entry a line: "units Meters", "curve layer x,y,z ...", "surface layer x,y,z x4"; # comments.</summary>
        private static void ReadScene(RhinoDoc doc, string path)
        {
            foreach (var raw in File.ReadAllLines(path))
            {
                // Text after the first # is dropped, so blank and comment-only lines are skipped.
                var line = raw.Split('#')[0].Trim();
                if (line.Length == 0) continue;

                // A null separator splits on any whitespace and drops empty entries, so runs of
                // spaces or tabs count as one.
                var parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts[0] == "units")
                {
                    // The unit name is matched without regard to case, so meters gives Meters; an
                    // unknown name makes Enum.Parse throw.
                    doc.ModelUnitSystem = (UnitSystem)Enum.Parse(typeof(UnitSystem), parts[1], true);
                    continue;
                }

                // The points and the layer are resolved before the kind is checked, so an unknown
                // kind still adds its layer before the FormatException.
                var points = parts.Skip(2).Select(ParsePoint).ToList();
                var attributes = new ObjectAttributes { LayerIndex = LayerIndex(doc, parts[1]) };
                Guid id;
                if (parts[0] == "curve")
                    id = doc.Objects.AddCurve(new PolylineCurve(points), attributes);
                else if (parts[0] == "surface")
                    id = doc.Objects.AddBrep(Brep.CreatePlanarBreps(new[] { new PolylineCurve(points.Concat(points.Take(1))) }, doc.ModelAbsoluteTolerance)[0], attributes);
                else
                    throw new FormatException("Unknown scene entry: " + line);
                // Each added object is selected before any command runs, so every scene object
                // starts out selected.
                doc.Objects.Select(id);
            }
        }

        private static Point3d ParsePoint(string text)
        {
            // Invariant culture keeps '.' as the decimal mark: "1,2.5,0" gives (1, 2.5, 0); values
            // past the third are ignored, and fewer than three throw.
            var c = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return new Point3d(c[0], c[1], c[2]);
        }

        private static int LayerIndex(RhinoDoc doc, string name)
        {
            // A name matching an existing full path reuses that layer, so an entry naming a layer
            // seen earlier adds no new one.
            int index = doc.Layers.FindByFullPath(name, -1);
            return index >= 0 ? index : doc.Layers.Add(new Layer { Name = name, Color = LayerColors[doc.Layers.Count % LayerColors.Length] });
        }

        private static void List(RhinoDoc doc)
        {
            var objects = doc.Objects.ToList();
            Console.WriteLine("=== Document: {0} objects, units {1} ===", objects.Count, doc.ModelUnitSystem);
            foreach (var obj in objects)
            {
                var box = obj.Geometry.GetBoundingBox(true);
                var layer = doc.Layers[obj.Attributes.LayerIndex];
                Console.WriteLine("{0} on {1}", obj.Geometry.GetType().Name, layer.FullPath);
                if (obj.Geometry is Brep brep)
                    Console.WriteLine("  IsSolid: {0}", brep.IsSolid);
                var size = box.Diagonal;
                Console.WriteLine(FormattableString.Invariant($"  BoundingBox: {box.Min} to {box.Max}, size {size.X:0.###} x {size.Y:0.###} x {size.Z:0.###}"));
                // Only an object's own material is printed; an object that takes its material from
                // its layer shows none.
                if (obj.Attributes.MaterialSource == ObjectMaterialSource.MaterialFromObject && obj.Attributes.MaterialIndex >= 0)
                {
                    var material = doc.Materials[obj.Attributes.MaterialIndex];
                    var c = material.DiffuseColor;
                    Console.WriteLine("  Material: {0}, colour {1},{2},{3}", material.Name, c.R, c.G, c.B);
                }
                var strings = obj.Attributes.GetUserStrings();
                foreach (string key in strings)
                    Console.WriteLine("  {0} = {1}", key, strings[key]);
            }
        }
    }
}
