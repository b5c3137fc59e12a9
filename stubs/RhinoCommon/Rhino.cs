// Stand-in for Rhino (RhinoCommon), the CAD host that can't be had here: the application, the document and its units.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Commands;
using Rhino.DocObjects;

namespace Rhino
{
    public enum UnitSystem { None, Microns, Millimeters, Centimeters, Meters, Kilometers, Inches, Feet }

    public static class RhinoMath
    {
        public const double UnsetValue = -1.23432101234321e+308;
        public const double ZeroTolerance = 2.3283064365386963e-10;

        public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
        public static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);

        /// <summary>The factor that converts a length in one unit system to another.</summary>
        public static double UnitScale(UnitSystem from, UnitSystem to) => Metres(from) / Metres(to);

        private static double Metres(UnitSystem u)
        {
            switch (u)
            {
                case UnitSystem.Microns: return 1e-6;
                case UnitSystem.Millimeters: return 1e-3;
                case UnitSystem.Centimeters: return 1e-2;
                case UnitSystem.Kilometers: return 1e3;
                case UnitSystem.Inches: return 0.0254;
                case UnitSystem.Feet: return 0.3048;
                default: return 1.0;
            }
        }
    }

    public static class RhinoApp
    {
        /// <summary>Rhino's command history: standard output here.</summary>
        public static void WriteLine(string message) => Console.WriteLine(message);

        /// <summary>Runs a command by its name, as the user types it.</summary>
        public static bool RunScript(string script, bool echo)
        {
            // Only one command name, with leading underscores or hyphens dropped, is matched here;
            // Rhino's RunScript runs a whole macro, with options and several commands.
            var name = (script ?? string.Empty).Trim().TrimStart('_', '-');
            var command = Command.Registered.FirstOrDefault(c => string.Equals(c.EnglishName, name, StringComparison.OrdinalIgnoreCase));
            if (command == null)
            {
                WriteLine("Unknown command: " + name);
                return false;
            }

            if (echo) WriteLine("Command: " + command.EnglishName);
            return command.RunCommand(RhinoDoc.ActiveDoc, RunMode.Interactive) == Result.Success;
        }
    }

    public sealed class RhinoDoc
    {
        private uint _nextUndo = 1;
        private readonly Dictionary<uint, string> _openUndo = new Dictionary<uint, string>();

        public static RhinoDoc ActiveDoc { get; set; }

        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;
        public double ModelAbsoluteTolerance { get; set; } = 0.001;
        public double ModelAngleToleranceRadians { get; set; } = RhinoMath.ToRadians(1.0);

        public LayerTable Layers { get; } = new LayerTable();
        public ObjectTable Objects { get; } = new ObjectTable();
        public MaterialTable Materials { get; } = new MaterialTable();
        public RenderMaterialTable RenderMaterials { get; } = new RenderMaterialTable();
        public ViewTable Views { get; } = new ViewTable();

        /// <summary>Descriptions of the undo records ended so far, oldest first.</summary>
        public List<string> UndoRecords { get; } = new List<string>();

        public uint BeginUndoRecord(string description)
        {
            uint sn = _nextUndo++;
            _openUndo[sn] = description;
            return sn;
        }

        public bool EndUndoRecord(uint undoRecordSerialNumber)
        {
            if (!_openUndo.TryGetValue(undoRecordSerialNumber, out var description)) return false;
            _openUndo.Remove(undoRecordSerialNumber);
            UndoRecords.Add(description);
            return true;
        }
    }

    public sealed class ViewTable
    {
        /// <summary>No screen to redraw here.</summary>
        public void Redraw()
        {
        }
    }
}
