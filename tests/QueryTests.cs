/*
 * Runs query expressions over the sample frame assembly and compares the names of the matching
 * elements. Names maps each hit to its PublishedName when it is an ICadDagBase, otherwise to its
 * OccurrenceName attribute. Its flag widens the search to components and instances. The theories
 * check how attributes of an occurrence, its component and its instance combine, and which message
 * and source index each faulty expression reports.
 */
using System.Linq;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
using Xunit;

namespace Selmevex.Core.Tests
{
    public class QueryTests
    {
        private static string[] Names(string expression, bool componentsAndInstances = false)
        {
            var document = ProductBuilder.FrameWithBoltsAndNut();
            return new ProductSearcher(document, true, componentsAndInstances).Search(expression)
                .Select(e => e is ICadDagBase dag ? dag.PublishedName : (string)e.GetAttributeValue(StandardAttributeIds.OccurrenceName))
                .ToArray();
        }

        /// <summary>
        /// Expected names are joined with | in result order, and duplicates stay, as with the two
        /// Bolt occurrences. Both double and single quotes delimit strings.
        /// </summary>
        [Theory]
        [InlineData("Occurrence.Name == \"Bolt\" || Occurrence.Name == 'Frame'", "Frame|Bolt|Bolt")]
        [InlineData("!(Component.Layer == \"Steel\") && Component.Name != \"My Assembly\"", "Frame|Nut, M8")]
        [InlineData("Occurrence.SourceImport + 1 > 0.5 && Occurrence.Name < \"C\"", "Bolt|Bolt")]
        [InlineData("Instance.Name + \"!\" == \"Nut, M8!\"", "Nut, M8")]
        [InlineData("Component.Layer == null", "My Assembly|Frame")]
        public void QueriesCombineAttributesOfTheOccurrenceItsComponentAndItsInstance(string expression, string names)
        {
            Assert.Equal(names, string.Join("|", Names(expression)));
        }

        [Fact]
        public void ComponentsAndInstancesAreSearchedWhenAsked()
        {
            Assert.Equal(new[] { "BoltPart" }, Names("Component.Layer == \"Steel\" && Instance.Name == null", true));
        }

        [Theory]
        [InlineData("Occurrence.Name = \"Bolt\"", 16, "Unexpected '='")]
        [InlineData("Occurrence.Name == \"Bolt", 19, "Unterminated string")]
        [InlineData("(Occurrence.Name == 1", 21, "')' expected")]
        [InlineData("Occurrence.", 11, "Attribute name expected")]
        [InlineData("Part.Name == 1", 0, "Unknown type 'Part'")]
        [InlineData("Occurrence.Colour == 1", 0, "Unknown attribute 'Occurrence.Colour'")]
        [InlineData("Occurrence.Name && true", 16, "A true or false value is expected from '(Occurrence.Name && true)'")]
        public void FaultsNameTheirPlaceInTheExpression(string expression, int sourceIndex, string message)
        {
            var fault = Assert.Throws<QueryJsException>(() => Names(expression));

            Assert.Equal(message, fault.Message);
            Assert.Equal(sourceIndex, fault.SourceIndex);
        }
    }
}
