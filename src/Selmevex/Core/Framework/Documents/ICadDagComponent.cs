using System.Collections.Generic;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// An assembly or a part, with its GD&amp;T and supplemental geometry.
    /// </summary>
    public interface ICadDagComponent : ICadDagBase
    {
        IEnumerable<ICadGdtAnnotation> GdtAnnotations { get; }

        /// <summary>
        /// How many occurrences that are not deleted use the component.
        /// </summary>
        int PostDeleteUseCount { get; }

        /// <summary>
        /// The component occurrences of the component.
        /// </summary>
        IEnumerable<ICadComponentOccurrence> Occurrences { get; }

        IEnumerable<INamedView> Views { get; }

        void AddView(INamedView view);

        /// <summary>
        /// The box around the component's geometry; with includeInstances, an assembly's
        /// instances placed in it count.
        /// </summary>
        Utility.Math.BBox CalculateBoundingBox(bool includeInstances);

        IEnumerable<ICadSupplementalGeometry> SupplementalGeometry { get; }

        ICadGdtAnnotation CreateCadGdtAnnotation(string persistentId, GdtType gdtType);

        void AddGdt(ICadGdtAnnotation gdt);

        ICadSupplementalGeometry CreateCadGeometry(string persistentId, SupplementalGeometryType supplementalGeometryType);

        void AddGeometry(ICadSupplementalGeometry supplementalGeometry);
    }
}
