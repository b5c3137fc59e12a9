namespace StructLab.Geometry
{
    /// <summary>
    /// Where a Lines section sits on its rail: centred, on an edge or on a corner of a 3x3 grid.
    /// AlignmentMode is the Surfaces tab's choice: centred on the surface, or on its top or bottom.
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
    /// <summary>
    /// Has only three values because surface placement offers no left, right or corner positions.
    /// </summary>
    public enum AlignmentMode { Centered, Top, Bottom }
}
