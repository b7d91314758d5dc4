using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Primitives.TextGeneration
{
    /// <summary>
    /// Text drawn as line segments, for labels in the 3D scene.
    /// </summary>
    public static class TextGenerator
    {
        private static readonly PrivateFontCollection RegisteredFonts = new PrivateFontCollection();

        /// <summary>
        /// The outline of the text, 1 unit high with its baseline at y = 0, as pairs of points
        /// (each pair one segment) in the xy plane.
        /// </summary>
        public static List<Vector3d> AxisCoordinateText(string text)
        {
            var segments = new List<Vector3d>();
            if (string.IsNullOrEmpty(text))
            {
                return segments;
            }
            using (var path = new GraphicsPath())
            {
                var family = RegisteredFonts.Families.FirstOrDefault() ?? FontFamily.GenericSansSerif;
                path.AddString(text, family, (int)FontStyle.Regular, 1f, PointF.Empty, StringFormat.GenericTypographic);
                path.Flatten();
                if (path.PointCount == 0)
                {
                    return segments;
                }
                float ascent = family.GetCellAscent(FontStyle.Regular) / (float)family.GetEmHeight(FontStyle.Regular);
                var points = path.PathPoints;
                var types = path.PathTypes;
                int figureStart = 0;
                for (int i = 1; i <= points.Length; i++)
                {
                    bool closes = i == points.Length || (types[i] & (byte)PathPointType.PathTypeMask) == (byte)PathPointType.Start;
                    if (!closes)
                    {
                        segments.Add(ToPoint(points[i - 1], ascent));
                        segments.Add(ToPoint(points[i], ascent));
                    }
                    else
                    {
                        segments.Add(ToPoint(points[i - 1], ascent));
                        segments.Add(ToPoint(points[figureStart], ascent));
                        figureStart = i;
                    }
                }
            }
            return segments;
        }

        /// <summary>
        /// Makes the font file the text font when the family is not installed and the file is
        /// there.
        /// </summary>
        public static void RegisterCustomFontIfNeeded(string fontFamily, string fontFileName)
        {
            bool installed = new InstalledFontCollection().Families.Any(f => f.Name == fontFamily);
            if (!installed && RegisteredFonts.Families.All(f => f.Name != fontFamily) && File.Exists(fontFileName))
            {
                RegisteredFonts.AddFontFile(fontFileName);
            }
        }

        private static Vector3d ToPoint(PointF point, float ascent) => new Vector3d(point.X, ascent - point.Y, 0);
    }
}
