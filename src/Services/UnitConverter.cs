/*
 * Scales a millimetre length into the active document's model units, assuming millimetres when no
 * document is open; for example, 25 mm in a metre model gives 0.025.
 */
using Rhino;

namespace StructLab.Services
{
    internal static class UnitConverter
    {
        public static double MmToModel(double mm)
        {
            var doc = RhinoDoc.ActiveDoc;
            var modelUnits = doc?.ModelUnitSystem ?? UnitSystem.Millimeters;

            return RhinoMath.UnitScale(UnitSystem.Millimeters, modelUnits) * mm;
        }
    }
}
