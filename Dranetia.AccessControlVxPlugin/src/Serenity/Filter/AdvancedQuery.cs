/*
 * Builds a filter query string by chaining expressions. The constructor renders the first
 * expression, and each And or Or appends a connective followed by the next expression's text. Each
 * call returns the same instance so calls can chain, and ToString returns the accumulated string.
 */
namespace Dranetia.Serenity.Filter
{
    public class AdvancedQuery
    {
        private const string AND = "and";
        private const string OR = "or";

        /// <summary>
        /// Holds the rendered text, not the expressions, so later changes to an expression object
        /// do not alter it.
        /// </summary>
        private string _query;

        public AdvancedQuery(QueryExpression expression)
        {
            _query = expression.ToString();
        }

        public AdvancedQuery(string field, ExpressionOp op, string value)
            : this(new BinaryExpression(field, op, value))
        {
        }

        public AdvancedQuery(string field, UnaryExpressionType unaryType)
            : this(new UnaryExpression(field, unaryType))
        {
        }

        public AdvancedQuery And(string field, ExpressionOp op, string value)
        {
            AddBinaryExpression(AND, field, op, value);
            return this;
        }

        public AdvancedQuery And(string field, UnaryExpressionType unaryType)
        {
            AddUnaryExpression(AND, field, unaryType);
            return this;
        }

        public AdvancedQuery And(QueryExpression expression)
        {
            AddExpression(AND, expression);
            return this;
        }

        public AdvancedQuery Or(string field, ExpressionOp op, string value)
        {
            AddBinaryExpression(OR, field, op, value);
            return this;
        }

        public AdvancedQuery Or(string field, UnaryExpressionType unaryType)
        {
            AddUnaryExpression(OR, field, unaryType);
            return this;
        }

        public AdvancedQuery Or(QueryExpression expression)
        {
            AddExpression(OR, expression);
            return this;
        }

        public override string ToString()
        {
            return _query;
        }

        private void AddBinaryExpression(string connective, string field, ExpressionOp op, string value)
        {
            AddExpression(connective, new BinaryExpression(field, op, value));
        }

        private void AddUnaryExpression(string connective, string field, UnaryExpressionType unaryType)
        {
            AddExpression(connective, new UnaryExpression(field, unaryType));
        }

        private void AddExpression(string connective, QueryExpression expression)
        {
            // The connective is joined with no spaces and no extra grouping. Starting from a eq
            // 'x' and then calling And with b exists gives "(a eq 'x')and(b exists)".
            _query += $"{connective}{expression}";
        }
    }
}
