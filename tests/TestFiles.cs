/*
 * Gives each test class a unique folder under the temp path, with helpers that write files into it
 * and return their full paths. Dispose deletes the folder and everything in it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Selmevex.Core.Tests
{
    /// <summary>
    /// A fresh folder per test class, for the files a test reads and writes.
    /// </summary>
    public sealed class TestFiles : IDisposable
    {
        public TestFiles()
        {
            // A GUID in N format (32 hex digits, no dashes) keeps folders from separate runs
            // apart.
            Directory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "selmevex-tests-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(Directory);
        }

        public string Directory { get; }

        /// <summary>
        /// Only builds the path; no file is created.
        /// </summary>
        public string Path(string name) => System.IO.Path.Combine(Directory, name);

        public string Text(string name, string content)
        {
            File.WriteAllText(Path(name), content);
            return Path(name);
        }

        /// <summary>
        /// Writes a width-by-height image filled with red in the given format and returns its path.
        /// </summary>
        public string Image(string name, int width, int height, ImageFormat format)
        {
            using (var bitmap = new Bitmap(width, height))
            {
                using (var g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.Red);
                }
                bitmap.Save(Path(name), format);
            }
            return Path(name);
        }

        public void Dispose()
        {
            System.IO.Directory.Delete(Directory, true);
        }
    }
}
