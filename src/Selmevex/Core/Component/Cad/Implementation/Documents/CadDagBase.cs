using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Component.Cad.Implementation.Documents
{
    public abstract class CadDagBase : CadEntity, ICadDagBase
    {
        private string publishedName;

        protected CadDagBase(CadProduct product, DynamicObjectType objectType) : base(product, objectType)
        {
        }

        public string Name { get; set; }

        public string PublishedName
        {
            get => publishedName ?? Name;
            set => publishedName = value;
        }

        public void ResetPublishedName(string name) => publishedName = name;

        public override object GetAttributeValue(DynamicAttributeId attributeId)
        {
            return attributeId == StandardAttributeIds.Name ? PublishedName : base.GetAttributeValue(attributeId);
        }
    }

    public class CadAssembly : CadDagBase, ICadAssembly
    {
        private readonly System.Collections.Generic.List<ICadInstance> instances = new System.Collections.Generic.List<ICadInstance>();

        public CadAssembly(CadProduct product) : base(product, StandardDynamicObjectTypes.ComponentType)
        {
        }

        public System.Collections.Generic.IEnumerable<ICadInstance> Instances => instances;

        public void AddInstance(ICadInstance instance) => instances.Add(instance);
    }

    public class CadPart : CadDagBase, ICadPart
    {
        public CadPart(CadProduct product) : base(product, StandardDynamicObjectTypes.ComponentType)
        {
        }
    }

    public class CadInstance : CadDagBase, ICadInstance
    {
        public CadInstance(CadProduct product) : base(product, StandardDynamicObjectTypes.InstanceType)
        {
        }

        public ICadDagComponent ReferencedEntity { get; set; }

        public Framework.Utility.Math.Matrix4x4 InstanceTransform { get; private set; } = new Framework.Utility.Math.Matrix4x4();

        public void SetTransform(Framework.Utility.Math.Matrix4x4 transform) => InstanceTransform = transform;
    }
}
