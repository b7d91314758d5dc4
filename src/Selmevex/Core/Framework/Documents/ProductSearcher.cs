/*
 * Evaluates a parsed query expression once per candidate entity and returns the entities for which
 * it yields true. Search parses the text once, makes each entity the interpreter's context in turn
 * and keeps the matches in scope order. Candidates builds the default scope from the product's
 * occurrences, filtered by the two flags set at construction.
 */
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Finds the entities of a document's product for which a query expression is true: its
    /// occurrences, and the components and instances they use.
    /// </summary>
    public class ProductSearcher
    {
        private readonly ICadDocument document;
        private readonly bool searchOccurrences;
        private readonly bool searchComponentsAndInstances;

        public ProductSearcher(ICadDocument document, bool searchOccurrences, bool searchComponentsAndInstances)
        {
            this.document = document;
            this.searchOccurrences = searchOccurrences;
            this.searchComponentsAndInstances = searchComponentsAndInstances;
        }

        /// <summary>
        /// Searches the given entities, or, where none are given, the product's.
        /// </summary>
        public IEnumerable<ICadEntity> Search(string queryExpression, IEnumerable<ICadEntity> searchScope = null)
        {
            var product = document.GetProduct();
            var expression = new QueryJsParser().Parse(queryExpression);
            var interpreter = new QueryJsInterpreter(product);
            var results = new List<ICadEntity>();
            foreach (var entity in searchScope ?? Candidates(product))
            {
                interpreter.ObjectContext = entity;
                // Only a boolean true selects the entity. A null result, which the interpreter
                // gives where the type does not apply, skips it, and so does any other non-bool
                // value.
                if (interpreter.Interpret(expression) is bool match && match)
                {
                    results.Add(entity);
                }
            }
            return results;
        }

        private IEnumerable<ICadEntity> Candidates(ICadProduct product)
        {
            // The root comes first and is left out when null; the other occurrences follow.
            var occurrences = new ICadOccurrence[] { product.RootOccurrence }.Where(o => o != null).Concat(product.AllOccurrencesExceptRoot).ToList();
            var candidates = new List<ICadEntity>();
            if (searchOccurrences)
            {
                candidates.AddRange(occurrences);
            }
            if (searchComponentsAndInstances)
            {
                var used = occurrences.OfType<ICadComponentOccurrence>();
                // Components come first, then the instances of the occurrences that have one.
                // Distinct keeps a component or instance once even when many occurrences use it.
                candidates.AddRange(used.Select(o => (ICadEntity)o.DagComponent).Concat(used.Where(o => o.Instance != null).Select(o => o.Instance)).Distinct());
            }
            return candidates;
        }
    }
}
