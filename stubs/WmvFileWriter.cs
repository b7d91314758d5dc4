// Replacement for the WMV encoder behind WmvExportFormat: it hands the frames on to Debian's
// ffmpeg, which encodes them as a WMV (wmv2) video of the given size and frame rate.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Selmevex.Core.Component.Cad.Prc
{
    public sealed class WmvFileWriter : IDisposable
    {
        private readonly uint width;
        private readonly uint height;
        private readonly Process encoder;

        public WmvFileWriter(uint width, uint height, uint frameRate, string fileName)
        {
            this.width = width;
            this.height = height;
            var start = new ProcessStartInfo("ffmpeg",
                $"-y -loglevel error -f rawvideo -pix_fmt bgra -s {width}x{height} -r {frameRate} -i - -c:v wmv2 -pix_fmt yuv420p \"{fileName}\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardError = true,
            };
            encoder = Process.Start(start);
        }

        /// <summary>
        /// Adds one frame, scaled to the video's size.
        /// </summary>
        public void WriteFrame(Image frame)
        {
            using (var scaled = new Bitmap((int)width, (int)height, PixelFormat.Format32bppArgb))
            {
                using (var graphics = Graphics.FromImage(scaled))
                {
                    graphics.DrawImage(frame, 0, 0, (int)width, (int)height);
                }
                var data = scaled.LockBits(new Rectangle(0, 0, (int)width, (int)height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                var bytes = new byte[(int)width * 4];
                try
                {
                    for (int row = 0; row < height; row++)
                    {
                        Marshal.Copy(data.Scan0 + row * data.Stride, bytes, 0, bytes.Length);
                        encoder.StandardInput.BaseStream.Write(bytes, 0, bytes.Length);
                    }
                }
                finally
                {
                    scaled.UnlockBits(data);
                }
            }
        }

        /// <summary>
        /// Finishes the video; a failed encoding throws with ffmpeg's message.
        /// </summary>
        public void Dispose()
        {
            encoder.StandardInput.Close();
            string errors = encoder.StandardError.ReadToEnd();
            encoder.WaitForExit();
            int exitCode = encoder.ExitCode;
            encoder.Dispose();
            if (exitCode != 0)
            {
                throw new IOException("ffmpeg could not encode the video: " + errors.Trim());
            }
        }
    }
}
