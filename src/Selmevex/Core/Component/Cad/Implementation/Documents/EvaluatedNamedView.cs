/*
 * Evaluates a named view against a CadProduct. The fingerprints in the view's show list and colour
 * overrides are resolved through FindEntityByFingerprint. Each resolved entity is expanded to the
 * occurrences below it, using a subtree map shared with the caller and filled on demand.
 */
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Component.Cad.Implementation.Documents
{
    /// <summary>
    /// What a view shows: the part occurrences (all, or those at and under the entities the view
    /// lists)
    /// and its colour overrides. The views here move nothing, set no opacity and flash nothing.
    /// </summary>
    public class EvaluatedNamedView : IEvaluatedNamedView
    {
        private readonly CadProduct product;
        private readonly INamedView view;
        /// <summary>
        /// Holds the subtree of each occurrence, keyed by occurrence id. A map passed in by the
        /// caller is filled in place, so later evaluations that share it reuse computed subtrees;
        /// passing null gives a private map.
        /// </summary>
        private readonly Dictionary<int, ICadOccurrence[]> subtrees;

        public EvaluatedNamedView(CadProduct product, INamedView view, Dictionary<int, ICadOccurrence[]> occurrenceIdToSubtreeMap)
        {
            this.product = product;
            this.view = view;
            subtrees = occurrenceIdToSubtreeMap ?? new Dictionary<int, ICadOccurrence[]>();
        }

        public IEnumerable<KeyValuePair<ICadEntity, bool>> GetOnlyFullyVisibleOccurrences()
        {
            // An empty show list means every occurrence. Otherwise fingerprints that resolve to
            // nothing are dropped, and each resolved entity contributes itself, if it is an
            // occurrence, plus its subtree.
            IEnumerable<ICadOccurrence> shown = view.EntitiesToShow.Count == 0
                ? product.Occurrences
                : view.EntitiesToShow.Select(product.FindEntityByFingerprint).Where(entity => entity != null)
                    .SelectMany(entity => new[] { entity }.OfType<ICadOccurrence>().Concat(Subtree(entity)));
            // Keeps only non-deleted part occurrences, each once, and marks every one of them
            // fully visible.
            return shown.OfType<ICadPartOccurrence>().Where(o => !o.IsDeleted).Distinct()
                .Select(o => new KeyValuePair<ICadEntity, bool>(o, true)).ToList();
        }

        public IEnumerable<KeyValuePair<ICadEntity, PlacementInfo>> GetPlacement() => Enumerable.Empty<KeyValuePair<ICadEntity, PlacementInfo>>();

        public IEnumerable<KeyValuePair<ICadEntity, Color4f>> GetAllColorOverrides()
        {
            // Overrides whose fingerprint resolves to no entity are dropped.
            return view.ColorOverrides.Select(p => new KeyValuePair<ICadEntity, Color4f>(product.FindEntityByFingerprint(p.Key), p.Value))
                .Where(p => p.Key != null).ToList();
        }

        public IEnumerable<KeyValuePair<ICadEntity, float>> GetAllOpacityOverrides() => Enumerable.Empty<KeyValuePair<ICadEntity, float>>();

        public IEnumerable<ICadEntity> GetAllFlash() => Enumerable.Empty<ICadEntity>();

        private IEnumerable<ICadOccurrence> Subtree(ICadEntity entity)
        {
            if (!(entity is ICadOccurrence occurrence))
            {
                // An entity that is not an occurrence, such as a part, expands to each of its
                // occurrences and everything under them. A part used twice gives both part
                // occurrences and their subtrees.
                return product.GetOccurrencesForEntity(entity.Id).SelectMany(o => new[] { o }.Concat(Subtree(o)));
            }
            if (!subtrees.TryGetValue(occurrence.Id, out ICadOccurrence[] subtree))
            {
                // Computed at most once per occurrence id, then cached.
                subtrees[occurrence.Id] = subtree = occurrence.GetSubtreeOccurrences().ToArray();
            }
            return subtree;
        }
    }
}
