using Selmevex.Core.Component.Cad.Implementation.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// The product's workspace ("My Assembly"): it holds the tables that imports add as
    /// attributes.
    /// </summary>
    public class Workspace : CadEntity
    {
        public Workspace(CadProduct product) : base(product, StandardDynamicObjectTypes.WorkspaceType)
        {
        }

        public override EntityType TypeOfEntity => EntityType.Workspace;
    }
}
