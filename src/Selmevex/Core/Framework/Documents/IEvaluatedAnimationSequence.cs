using System.Collections.Generic;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// An animation: its frames in order.
    /// </summary>
    public interface IEvaluatedAnimationSequence : IEnumerable<IEvaluatedAnimationFrame>
    {
        string Name { get; }
    }

    /// <summary>
    /// A frame of an animation: the view it shows, for Time seconds.
    /// </summary>
    public interface IEvaluatedAnimationFrame
    {
        INamedView OriginalView { get; }

        double Time { get; }
    }
}
