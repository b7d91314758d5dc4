using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Component.Cad.Implementation.Documents
{
    public class CadNamedView : CadEntity, INamedView
    {
        private string publishedName;

        public CadNamedView(CadProduct product, string name, RenderMode renderMode, ICadDagComponent owner)
            : base(product, StandardDynamicObjectTypes.ViewType)
        {
            Name = name;
            RenderMode = renderMode;
            Owner = owner;
        }

        public string Name { get; set; }

        public string PublishedName => publishedName ?? Name;

        public RenderMode RenderMode { get; }

        public ICadDagComponent Owner { get; }

        public override EntityType TypeOfEntity => EntityType.View;

        public System.Collections.Generic.IList<ICadSupplementalGeometry> SectionCapGeometry { get; } = new System.Collections.Generic.List<ICadSupplementalGeometry>();

        public void ResetPublishedName(string name) => publishedName = name;

        public override object GetAttributeValue(DynamicAttributeId attributeId)
        {
            return attributeId == StandardAttributeIds.Name ? PublishedName : base.GetAttributeValue(attributeId);
        }
    }
}
