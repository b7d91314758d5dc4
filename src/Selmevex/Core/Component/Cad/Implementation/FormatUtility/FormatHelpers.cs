using System.Collections.Generic;
using System.IO;
using System.Linq;
using Selmevex.Core.Component.Cad.Implementation.Documents;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Component.Cad.Implementation.FormatUtility
{
    public static class FormatHelpers
    {
        /// <summary>
        /// The name of the component attribute that restructuring groups parts by.
        /// </summary>
        public const string LayerAttributeName = "Layer";

        /// <summary>
        /// A new document whose root assembly holds one assembly per layer, named after it, with
        /// an instance of each part occurrence of that layer at the occurrence's place; parts
        /// without a layer stand under the root. The saved queries come along.
        /// </summary>
        public static ICadDocument CopyAndRestructureByLayer(ICadDocument cadDocument)
        {
            var source = cadDocument.GetProduct();
            var copy = new CadDocument();
            var target = copy.GetProduct();
            var root = target.CreateRootAssembly();
            root.Name = source.RootAssembly?.Name ?? root.Name;
            var layers = new Dictionary<string, ICadAssembly>();
            var parts = new Dictionary<ICadDagComponent, ICadPart>();
            var layerAttribute = StandardDynamicObjectTypes.ComponentType.Attributes.FirstOrDefault(a => a.DisplayName == LayerAttributeName);

            foreach (var occurrence in source.AllOccurrencesExceptRoot.OfType<ICadPartOccurrence>())
            {
                string layer = layerAttribute == null ? "" : occurrence.DagComponent.GetAttributeValueAsText(layerAttribute.Id);
                ICadAssembly owner = root;
                if (layer.Length > 0 && !layers.TryGetValue(layer, out owner))
                {
                    owner = layers[layer] = target.CreateCadAssembly();
                    owner.Name = layer;
                    AddInstance(target, root, owner, layer, new Framework.Utility.Math.Matrix4x4(), occurrence.ActionId);
                }
                if (!parts.TryGetValue(occurrence.DagComponent, out ICadPart part))
                {
                    part = parts[occurrence.DagComponent] = CopyPart(target, occurrence.DagComponent);
                }
                AddInstance(target, owner, part, (string)occurrence.GetAttributeValue(StandardAttributeIds.OccurrenceName),
                    occurrence.GetFullyResolvedTransform(), occurrence.ActionId);
            }

            foreach (var query in source.Queries)
            {
                target.Queries.Add(query);
            }
            target.RebuildOccurrenceTree();
            return copy;
        }

        /// <summary>
        /// Creo saves each version as name.prt.N: of the file's versions beside it, the one with
        /// the highest N (the file itself where it has no number and no numbered sibling). A name
        /// that none of the extension patterns fits is returned as it is.
        /// </summary>
        public static string GetLatestProEVersion(string fileName, string[] extensionPatterns)
        {
            string withoutVersion = int.TryParse(Path.GetExtension(fileName).TrimStart('.'), out _)
                ? Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName))
                : fileName;
            string extension = Path.GetExtension(withoutVersion).ToLowerInvariant();
            string directory = Path.GetDirectoryName(Path.GetFullPath(withoutVersion));
            if (!extensionPatterns.Any(p => p.TrimEnd('*').ToLowerInvariant() == extension) || !Directory.Exists(directory))
            {
                return fileName;
            }
            string prefix = Path.GetFileName(withoutVersion) + ".";
            var latest = Directory.GetFiles(directory, prefix + "*")
                .Where(f => Path.GetFileName(f).Length > prefix.Length)
                .Select(f => (File: f, Version: int.TryParse(Path.GetFileName(f).Substring(prefix.Length), out int n) ? n : -1))
                .Where(v => v.Version >= 0)
                .OrderByDescending(v => v.Version)
                .FirstOrDefault();
            return latest.File ?? fileName;
        }

        private static ICadPart CopyPart(ICadProduct target, ICadDagComponent original)
        {
            var part = target.CreateCadPart();
            part.Name = original.Name;
            part.ResetPublishedName(original.PublishedName);
            part.ActionId = original.ActionId;
            foreach (var attribute in StandardDynamicObjectTypes.ComponentType.OwnAttributes.Where(a => a.Id != StandardAttributeIds.Name))
            {
                ((CadEntity)part).SetAttributeValue(attribute.Id, original.GetAttributeValue(attribute.Id));
            }
            return part;
        }

        private static void AddInstance(ICadProduct target, ICadAssembly owner, ICadDagComponent component, string name,
                                        Framework.Utility.Math.Matrix4x4 transform, int actionId)
        {
            var instance = target.CreateCadInstance();
            instance.ReferencedEntity = component;
            instance.Name = instance.PublishedName = name;
            instance.SetTransform(transform);
            instance.ActionId = actionId;
            owner.AddInstance(instance);
        }
    }
}
