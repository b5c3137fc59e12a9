using System.Runtime.CompilerServices;

namespace StructLab.Geometry
{
    /// <summary>
    /// Two stages that work together GLOBALLY:
    /// 1) ALIGNMENT (Centered/Top/Bottom) - synchronous, e.g: instantiation of rule.
    ///    positions the definition to match the TARGET FRAME.
    ///    a) The TARGET FRAME is simply a flat plane.
    /// 2) FITTING (Pattern) - later, matches pitch/curvature on the target FRAME.
    /// 
    /// For, in this case a simple 3x3 spatial orientation matrices, we use an enum.
    /// </summary>
    public enum Alignment
    {
        Centered,
        Top,
        Bottom,
        Left,
        Right,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
    public enum AlignmentMode { Centered, Top, Bottom }
}
