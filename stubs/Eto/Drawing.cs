// Replaces Eto.Forms on Windows Forms (stand-in): the Eto.Drawing types the StructLab panel uses.
using Sd = System.Drawing;

namespace Eto.Drawing
{
    /// <summary>
    /// Wraps System.Drawing colours, sizes and fonts; Font keeps only its family, size and style
    /// until ToSd builds a System.Drawing font measured in points, and SystemFonts.Bold copies the
    /// default UI font's family and size.
    /// </summary>
    public struct Color
    {
        internal readonly Sd.Color Value;

        private Color(Sd.Color value)
        {
            Value = value;
        }

        // Eto's argument order: red, green, blue, alpha (0-255).
        public static Color FromArgb(int red, int green, int blue, int alpha = 255)
        {
            return new Color(Sd.Color.FromArgb(alpha, red, green, blue));
        }
    }

    public static class Colors
    {
        public static Color White => Color.FromArgb(255, 255, 255);
        public static Color Red => Color.FromArgb(255, 0, 0);
    }

    public struct Size
    {
        public Size(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }

        internal Sd.Size ToSd() => new Sd.Size(Width, Height);
        internal static Size Of(Sd.Size s) => new Size(s.Width, s.Height);
    }

    public struct Padding
    {
        internal readonly int All;

        public Padding(int all)
        {
            All = all;
        }
    }

    [System.Flags]
    public enum FontStyle
    {
        None = 0,
        Bold = 1,
        Italic = 2
    }

    public class Font
    {
        private readonly float _size;
        private readonly FontStyle _style;

        public Font(string family, float size, FontStyle style = FontStyle.None)
        {
            FamilyName = family;
            _size = size;
            _style = style;
        }

        public string FamilyName { get; }

        internal Sd.Font ToSd()
        {
            var style = Sd.FontStyle.Regular;
            if ((_style & FontStyle.Bold) != 0) style |= Sd.FontStyle.Bold;
            if ((_style & FontStyle.Italic) != 0) style |= Sd.FontStyle.Italic;
            return new Sd.Font(FamilyName, _size, style, Sd.GraphicsUnit.Point);
        }
    }

    public static class SystemFonts
    {
        public static Font Bold()
        {
            var f = Sd.SystemFonts.DefaultFont;
            return new Font(f.FontFamily.Name, f.SizeInPoints, FontStyle.Bold);
        }
    }
}
