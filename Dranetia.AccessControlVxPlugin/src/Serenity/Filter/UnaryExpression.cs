/*
 * Renders an existence test on one or more fields as "(fields exists)" or "(fields nexists)".
 */
namespace Dranetia.Serenity.Filter
{
    using System.Collections.Generic;
    using System.Linq;

    public class UnaryExpression : QueryExpression
    {
        public UnaryExpression()
        {
        }

        public UnaryExpression(string field, UnaryExpressionType expressionType)
        {
            Fields.Add(field);
            UnaryExpressionType = expressionType;
        }

        public UnaryExpression(IEnumerable<string> fields, UnaryExpressionType expressionType)
        {
            Fields.AddRange(fields);
            UnaryExpressionType = expressionType;
        }

        public UnaryExpressionType UnaryExpressionType { get; set; }

        public override string ToString()
        {
            // With no fields the expression renders as an empty string, so appending it to
            // AdvancedQuery adds only the connective.
            if (!Fields.Any())
            {
                return string.Empty;
            }
            var fields = GetFieldString();
            // Every type other than Exists renders as nexists.
            var op = UnaryExpressionType == UnaryExpressionType.Exists ? "exists" : "nexists";
            return $"({fields} {op})";
        }
    }
}
