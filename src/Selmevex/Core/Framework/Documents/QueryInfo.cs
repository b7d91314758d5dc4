namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A saved query of a product: a name and the expression that selects its entities.
    /// </summary>
    public class QueryInfo
    {
        public QueryInfo(string name, string queryExpression)
        {
            Name = name;
            QueryExpression = queryExpression;
        }

        public string Name { get; }

        public string QueryExpression { get; }
    }
}
