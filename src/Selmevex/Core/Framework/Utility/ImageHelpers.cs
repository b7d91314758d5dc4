using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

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

        /// <summary>
        /// A copy of the given size and pixel format.
        /// </summary>
        public static Image Resize(Image image, int width, int height, PixelFormat pixelFormat)
        {
            var resized = new Bitmap(width, height, pixelFormat);
            using (var graphics = Graphics.FromImage(resized))
            {
                graphics.DrawImage(image, 0, 0, width, height);
            }
            return resized;
        }

        /// <summary>
        /// The image scaled to fit the size, kept in proportion and centred on the background.
        /// </summary>
        public static Bitmap Resize(Image image, int width, int height, Color background)
        {
            var resized = new Bitmap(width, height);
            double scale = System.Math.Min((double)width / image.Width, (double)height / image.Height);
            int w = System.Math.Max(1, (int)System.Math.Round(image.Width * scale)), h = System.Math.Max(1, (int)System.Math.Round(image.Height * scale));
            using (var graphics = Graphics.FromImage(resized))
            {
                graphics.Clear(background);
                graphics.DrawImage(image, (width - w) / 2, (height - h) / 2, w, h);
            }
            return resized;
        }

        /// <summary>
        /// The JPEG quality of images saved without one.
        /// </summary>
        public const int DefaultJpgQuality = 90;

        public static long GetPngFileSize(Image image) => GetPngBytes(image).LongLength;

        public static long GetJpgFileSize(Image image, int quality) => GetJpgBytes(image, quality).LongLength;

        /// <summary>
        /// PNG where it is no larger than JPEG at the default quality, else JPEG.
        /// </summary>
        public static ImageFormat GetOptimalImageFormat(this Image image)
        {
            return GetPngFileSize(image) <= GetJpgFileSize(image, DefaultJpgQuality) ? ImageFormat.Png : ImageFormat.Jpeg;
        }

        public static void SaveImageAsJpgFile(Image image, string fileName, int quality) => File.WriteAllBytes(fileName, GetJpgBytes(image, quality));

        public static void SaveImageAsPngFile(Image image, string fileName) => File.WriteAllBytes(fileName, GetPngBytes(image));

        /// <summary>
        /// The side of the smallest power-of-two square that holds the image.
        /// </summary>
        public static int GetMipmapSizeRequiredForImage(int width, int height)
        {
            int size = 1;
            while (size < width || size < height)
            {
                size *= 2;
            }
            return size;
        }

        /// <summary>
        /// The image at the top left of a square of the size GetMipmapSizeRequiredForImage gives.
        /// </summary>
        public static Image CreateMipmapImage(Image image)
        {
            int size = GetMipmapSizeRequiredForImage(image.Width, image.Height);
            var mipmap = new Bitmap(size, size, PixelFormat.Format24bppRgb);
            using (var graphics = Graphics.FromImage(mipmap))
            {
                graphics.Clear(Color.White);
                graphics.DrawImage(image, 0, 0, image.Width, image.Height);
            }
            return mipmap;
        }

        /// <summary>
        /// The image as a bitmap that Crop cuts tiles from.
        /// </summary>
        public static Bitmap ImageToBitmapSource(Image image) => new Bitmap(image);

        public static Image Crop(Bitmap source, System.Windows.Int32Rect area)
        {
            return source.Clone(new Rectangle(area.X, area.Y, area.Width, area.Height), source.PixelFormat);
        }

        private static byte[] GetJpgBytes(Image image, long quality)
        {
            var codec = ImageCodecInfo.GetImageEncoders().First(c => c.MimeType == "image/jpeg");
            using (var parameters = new EncoderParameters(1))
            using (var stream = new MemoryStream())
            {
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, quality);
                image.Save(stream, codec, parameters);
                return stream.ToArray();
            }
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
