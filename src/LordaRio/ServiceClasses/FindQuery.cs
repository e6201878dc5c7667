namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// A search of the browsed items: the query text, parsed by the TinyPG grammar.
    /// </summary>
    public class FindQuery
    {
        public string Query;

        public FindQuery(string query)
        {
            Query = query;
        }
    }
}
