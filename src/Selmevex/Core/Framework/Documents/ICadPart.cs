using System.Collections.Generic;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A part: its geometry is held by its bodies.
    /// </summary>
    public interface ICadPart : ICadDagComponent
    {
        IEnumerable<ICadBody> Bodies { get; }

        int BodiesCount { get; }

        /// <summary>
        /// The part's bounding box as imported; empty where the import gave none.
        /// </summary>
        BBox BBox { get; set; }

        /// <summary>
        /// The colour of faces that have none.
        /// </summary>
        Color4f DefaultColor { get; }

        int ModifiableBodiesCount { get; }

        ICadBody BodyByName(string name);

        /// <summary>
        /// The face with that id in the part's bodies, or null.
        /// </summary>
        ICadFace FindFaceByPid(int facePid);

        /// <summary>
        /// What identifies the part's geometry, for telling identical parts apart.
        /// </summary>
        string PartSignature { get; }

        void BuildPartSignatureFromBodies();

        /// <summary>
        /// Marks a part whose geometry could not be built: it gets a signature of its own.
        /// </summary>
        void QuarantineDudPart();

        bool HasGeometry { get; }

        /// <summary>
        /// The meshes of all bodies as one.
        /// </summary>
        PartMesh GetMesh();

        /// <summary>
        /// The mesh that every occurrence of the part shares.
        /// </summary>
        PartMesh GetSharableMesh();

        /// <summary>
        /// The colour most coloured faces have, else the default part colour.
        /// </summary>
        Color4f DominantColor { get; }

        /// <summary>
        /// Adds a body with the mesh as it is (its face ids are not offset).
        /// </summary>
        ICadBody AddNamedBodyWithoutFacePidOffsets(PartMesh mesh, string name);
    }

    public interface ICadBody : ICadEntity
    {
        new string Name { get; set; }

        string PublishedName { get; }

        ICadPart OwnerPart { get; }

        PartMesh GetMesh();
    }
}
