using System.Collections.Generic;
using System.Data;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// An animation: its frames in order.
    /// </summary>
    public interface IEvaluatedAnimationSequence : IEnumerable<IEvaluatedAnimationFrame>
    {
        string Name { get; }

        WorkInstructionBinding WorkInstructionBinding { get; }

        /// <summary>
        /// The row of the work instruction table the animation shows, or null.
        /// </summary>
        DataRow WorkInstructionRow { get; }

        /// <summary>
        /// The first frame that shows a view, or null.
        /// </summary>
        IEvaluatedAnimationFrame FirstValidFrame { get; }
    }

    /// <summary>
    /// A frame of an animation: the view it shows, for Time seconds, and what changes in it.
    /// </summary>
    public interface IEvaluatedAnimationFrame
    {
        INamedView OriginalView { get; }

        double Time { get; }

        ICameraSettings CameraSettings { get; }

        IList<int> EntityIdsToHide { get; }

        IList<int> EntityIdsToShow { get; }

        IList<FramePlacement> PlacementData { get; }

        IDictionary<ICadEntity, Color4f> ColorData { get; }

        IList<ICadPartOccurrence> FlashingSet { get; }
    }
}
