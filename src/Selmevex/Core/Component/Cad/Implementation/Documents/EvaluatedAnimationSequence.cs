/*
 * An animation sequence is an ordered list of evaluated frames with a name and a work-instruction
 * binding. Each frame pairs a named view with a time. It carries entity ids to hide and show,
 * placements, per-entity colours and part occurrences to flash, all starting empty for callers to
 * fill.
 */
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

        public WorkInstructionBinding WorkInstructionBinding { get; } = new WorkInstructionBinding();

        public System.Data.DataRow WorkInstructionRow { get; set; }

        /// <summary>
        /// Skips frames without a view. Gives null for an empty sequence or when no frame has a
        /// view.
        /// </summary>
        public IEvaluatedAnimationFrame FirstValidFrame => System.Linq.Enumerable.FirstOrDefault(this, f => f.OriginalView != null);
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

        /// <summary>
        /// The view itself serves as the camera settings, so a frame without a view has none.
        /// </summary>
        public ICameraSettings CameraSettings => OriginalView;

        public IList<int> EntityIdsToHide { get; } = new List<int>();

        public IList<int> EntityIdsToShow { get; } = new List<int>();

        public IList<FramePlacement> PlacementData { get; } = new List<FramePlacement>();

        public IDictionary<ICadEntity, Framework.Utility.Math.Color4f> ColorData { get; } = new Dictionary<ICadEntity, Framework.Utility.Math.Color4f>();

        public IList<ICadPartOccurrence> FlashingSet { get; } = new List<ICadPartOccurrence>();
    }
}
