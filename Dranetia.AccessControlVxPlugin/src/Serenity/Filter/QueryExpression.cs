/*
 * Base for query expressions: holds the field names, which subclasses render comma-separated.
 */
namespace Dranetia.Serenity.Filter
{
    using System.Collections.Generic;
    using System.Linq;

    public abstract class QueryExpression
    {
        public List<string> Fields { get; } = new List<string>();

        protected string GetFieldString()
        {
            return string.Join(",", Fields);
        }
    }
}
