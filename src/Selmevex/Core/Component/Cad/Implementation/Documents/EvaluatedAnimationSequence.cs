using System.Collections.Generic;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Component.Cad.Implementation.Documents
{
    public class EvaluatedAnimationSequence : List<IEvaluatedAnimationFrame>, IEvaluatedAnimationSequence
    {
        public EvaluatedAnimationSequence(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class EvaluatedAnimationFrame : IEvaluatedAnimationFrame
    {
        public EvaluatedAnimationFrame(INamedView originalView, double time)
        {
            OriginalView = originalView;
            Time = time;
        }

        public INamedView OriginalView { get; }

        public double Time { get; }
    }
}
