using Selmevex.Core.Component.Cad.Implementation.Documents;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Tests
{
    /// <summary>
    /// Builds documents through the model's own calls, as an import does.
    /// </summary>
    public static class ProductBuilder
    {
        /// <summary>
        /// Root: a "Frame" assembly holding two bolts (at x = 10 and x = 20, the frame itself at
        /// y = 5), and a nut at the root. The bolt part is on layer "Steel", the nut part on "Brass".
        /// </summary>
        public static ICadDocument FrameWithBoltsAndNut()
        {
            var document = (ICadDocument)CoreToolkitFactory.Instance.GetDocument(EFactoryTypes.CadDocument);
            var product = document.GetProduct();
            var root = product.CreateRootAssembly();
            var frame = product.CreateCadAssembly();
            frame.Name = "FrameAssembly";
            var bolt = Part(product, "BoltPart", "Steel");
            var nut = Part(product, "NutPart", "Brass");
            Place(product, root, frame, "Frame", Translation(0, 5, 0));
            Place(product, frame, bolt, "Bolt", Translation(10, 0, 0));
            Place(product, frame, bolt, "Bolt", Translation(20, 0, 0));
            Place(product, root, nut, "Nut, M8", Translation(0, 0, 1));
            product.RebuildOccurrenceTree();
            return document;
        }

        public static ICadPart Part(ICadProduct product, string name, string layer)
        {
            var part = product.CreateCadPart();
            part.Name = name;
            ((CadEntity)part).AddImportedAttributeValue("Layer", layer, 1);
            return part;
        }

        public static ICadInstance Place(ICadProduct product, ICadAssembly owner, ICadDagComponent component, string name, Matrix4x4 transform)
        {
            var instance = product.CreateCadInstance();
            instance.ReferencedEntity = component;
            instance.Name = instance.PublishedName = name;
            instance.SetTransform(transform);
            owner.AddInstance(instance);
            return instance;
        }

        public static Matrix4x4 Translation(double x, double y, double z)
        {
            var matrix = new Matrix4x4();
            matrix.SetTranslate(x, y, z);
            return matrix;
        }
    }
}
