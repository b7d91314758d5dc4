// Stand-in for the CAD translation library behind CadFileFormat.ReadHoopsFile. That library is a
// CAD system's reader and is not rebuilt here: this stand-in opens the file and hands back a plain
// model tree, a root holding one part named after the file, with no geometry and no colours.
using System;
using System.Collections.Generic;
using System.IO;

namespace CadTranslation
{
    /// <summary>
    /// A node of a model tree: an assembly when it has children, else a part. The transform
    /// places the node in its parent (16 values, row by row); null is the identity.
    /// </summary>
    public sealed class ModelNode
    {
        public string Name { get; set; }

        public List<ModelNode> Children { get; } = new List<ModelNode>();

        public double[] Transform { get; set; }

        /// <summary>
        /// An override colour (red, green, blue, alpha from 0 to 1), or null.
        /// </summary>
        public float[] Color { get; set; }
    }

    public static class ModelReader
    {
        /// <summary>
        /// Reads a model file in the named format; null, with the reason in error, where the file
        /// cannot be opened.
        /// </summary>
        public static ModelNode Read(string fileName, string format, IDictionary<string, object> options, out string error)
        {
            try
            {
                using (File.OpenRead(fileName))
                {
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                error = $"Cannot open {format} file '{fileName}': {e.Message}";
                return null;
            }
            error = null;
            var root = new ModelNode { Name = Path.GetFileNameWithoutExtension(fileName) };
            root.Children.Add(new ModelNode { Name = root.Name });
            return root;
        }
    }
}
