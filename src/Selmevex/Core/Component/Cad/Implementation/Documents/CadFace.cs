using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Component.Cad.Implementation.Documents
{
    /// <summary>
    /// A face of a part's bodies, made when something refers to it.
    /// </summary>
    public class CadFace : CadEntity, ICadFace
    {
        public CadFace(CadProduct product, ICadPart part, int facePid) : base(product, StandardDynamicObjectTypes.BodyType)
        {
            OwnerPartId = part.Id;
            FacePid = facePid;
            ActionId = part.ActionId;
        }

        public override EntityType TypeOfEntity => EntityType.Face;

        public int OwnerPartId { get; }

        public int FacePid { get; }
    }
}
