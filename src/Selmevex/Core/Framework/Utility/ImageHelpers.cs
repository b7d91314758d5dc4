using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Selmevex.Core.Framework.Utility
{
    public static class ImageHelpers
    {
        /// <summary>
        /// The encoding of stored images unless a caller asks for another.
        /// </summary>
        public static ImageFormat DefaultFormat => ImageFormat.Png;

        /// <summary>
        /// Reads an image and re-encodes it in the given format. A file that cannot be read gives a
        /// 1x1 placeholder and success false, so the caller can keep a page for it.
        /// </summary>
        public static Image ReadImageFromFile(string fileName, ImageFormat format, out bool success)
        {
            try
            {
                using (var original = Image.FromStream(new MemoryStream(File.ReadAllBytes(fileName))))
                {
                    success = true;
                    return Image.FromStream(new MemoryStream(GetBytes(original, format)));
                }
            }
            catch (IOException)
            {
            }
            catch (System.ArgumentException)
            {
            }
            catch (System.UnauthorizedAccessException)
            {
            }
            success = false;
            return new Bitmap(1, 1);
        }

        /// <summary>
        /// Reads an image; a file that cannot be read throws.
        /// </summary>
        public static Image ReadImageFromFile(string fileName)
        {
            using (var original = Image.FromStream(new MemoryStream(File.ReadAllBytes(fileName))))
            {
                return new Bitmap(original);
            }
        }

        /// <summary>
        /// A copy scaled so that its longer side is maxSize, keeping its proportions.
        /// </summary>
        public static Image Resize(Image image, int maxSize)
        {
            double scale = (double)maxSize / System.Math.Max(image.Width, image.Height);
            return new Bitmap(image, System.Math.Max(1, (int)System.Math.Round(image.Width * scale)), System.Math.Max(1, (int)System.Math.Round(image.Height * scale)));
        }

        public static byte[] GetPngBytes(Image image) => GetBytes(image, ImageFormat.Png);

        public static byte[] GetBytes(Image image, ImageFormat format)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, format);
                return stream.ToArray();
            }
        }
    }
}
