using StructLab.Models;
using Rhino;
using System;

namespace StructLab.Services
{
    /// <summary>
    /// Validação defensiva para impedir geometria degenerada durante sweeps/sólidos.
    /// </summary>
    internal static class ProfileValidator
    {
        public static void Validate(SectionProfile p)
        {
            // A null profile passes without error.
            if (p == null) return;

            if (p.H <= 0 || p.B <= 0 || p.Tw <= 0 || p.Tf <= 0)
                throw new ArgumentOutOfRangeException(nameof(p), "Profile dimensions must be > 0 for H, B, Tw, Tf.");

            // r1 negativo não faz sentido
            if (p.R1 < 0)
            {
                RhinoApp.WriteLine("[HEA] r1 < 0 detected. Clamping to 0.");
                // This clamps the value on the profile that was passed in.
                p.R1 = 0;
            }

            // Proteção adicional (menos crítica): r1 muito grande vs h_inner
            double hInner = p.H - 2.0 * p.Tf;
            // Only warns. For example, H=100 and Tf=10 give an inner depth of 80, so r1=90 is
            // logged but kept.
            if (hInner > 0 && p.R1 > hInner)
            {
                RhinoApp.WriteLine($"[HEA] Large r1={p.R1} vs inner depth={hInner}. Geometry will still be built.");
            }
        }
    }
}
