/*
 * An assembly: a component whose instances place other components inside it.
 */
using System.Collections.Generic;

namespace Selmevex.Core.Framework.Documents
{
    public interface ICadAssembly : ICadDagComponent
    {
        IEnumerable<ICadInstance> Instances { get; }

        void AddInstance(ICadInstance instance);
    }
}
