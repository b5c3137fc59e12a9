/*
 * Moves a section curve drawn in world XY by half its bounding-box width, half its height, or
 * both, according to an Alignment value. ApplyAlignment measures the curve's box, asks
 * GetTranslation for the offset and returns a translated duplicate, so the input curve is not
 * transformed. Any Alignment value that neither switch nor the corner checks handle gives a zero
 * vector and an unmoved copy.
 */
using Rhino.Geometry;

namespace StructLab.Geometry
{
    public static class AlignmentUtil
    {
        public static Curve ApplyAlignment(Curve sectionCurveWorldXY, Alignment selectedAlignment)
        {
            if (sectionCurveWorldXY == null)
                return null;

            // Passing true asks for an accurate box around the curve itself rather than around its
            // control points.
            var bbox = sectionCurveWorldXY.GetBoundingBox(true);
            var v = GetTranslation(bbox, selectedAlignment);

            // The zero-offset case still duplicates, so the caller gets a separate curve whichever
            // branch runs.
            if (v.IsTiny())
                return sectionCurveWorldXY.DuplicateCurve();

            var moved = sectionCurveWorldXY.DuplicateCurve();
            moved.Transform(Transform.Translation(v));

            return moved;
        }

        public static Vector3d GetTranslation(BoundingBox referenceBBoxWorldXY, Alignment selectedAlignment)
        {
            // Diagonal is max minus min, so X is the box width and Y its height; a 200 by 300 box
            // gives width 200 and height 300.
            var width = referenceBBoxWorldXY.Diagonal.X;
            var height = referenceBBoxWorldXY.Diagonal.Y;

            var x = 0.0;
            var y = 0.0;

            switch (selectedAlignment)
            {
                // With width 200, Left gives x = -100 and Right gives x = +100, so the curve moves
                // half its width along X.
                case Alignment.Left:
                    x = -width * 0.50;
                    break;

                case Alignment.Right:
                    x = width * 0.50;
                    break;
            }

            // This switch sets only y, for Top and Bottom; Top moves down by half the height. The
            // four corner values match neither switch and are set by the if blocks below.
            switch (selectedAlignment)
            {
                case Alignment.Top:
                    y = -height * 0.50;
                    break;

                case Alignment.Bottom:
                    y = height * 0.50;
                    break;
            }

            if (selectedAlignment == Alignment.TopLeft)
            {
                x = -width * 0.50;
                y = -height * 0.50;
            }

            if (selectedAlignment == Alignment.TopRight)
            {
                x = width * 0.50;
                y = -height * 0.50;
            }

            if (selectedAlignment == Alignment.BottomLeft)
            {
                x = -width * 0.50;
                y = height * 0.50;
            }

            if (selectedAlignment == Alignment.BottomRight)
            {
                x = width * 0.50;
                y = height * 0.50;
            }

            return new Vector3d(x, y, 0.0);
        }
    }
}
