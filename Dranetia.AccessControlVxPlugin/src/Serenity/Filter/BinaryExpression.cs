namespace Dranetia.Serenity.Filter
{
    using System.Collections.Generic;
    using System.Linq;

    public class BinaryExpression : QueryExpression
    {
        public BinaryExpression()
        {
        }

        public BinaryExpression(string field, ExpressionOp op, params string[] values)
        {
            Fields.Add(field);
            Op = op;
            Values.AddRange(values);
        }

        /// <summary>
        /// ToArray routes the sequence into the params constructor.
        /// </summary>
        public BinaryExpression(string field, ExpressionOp op, IEnumerable<string> values)
            : this(field, op, values.ToArray())
        {
        }

        public BinaryExpression(IEnumerable<string> fields, ExpressionOp op, IEnumerable<string> values)
        {
            Fields.AddRange(fields);
            Op = op;
            Values.AddRange(values);
        }

        public List<string> Values { get; } = new List<string>();

        public ExpressionOp Op { get; set; }

        /// <summary>
        /// Each value is wrapped in single quotes, with its own quotes doubled, and joined by commas.
        /// Fields ["a","b"] with Like and values ["x","y"] give "(a,b likei 'x','y')".
        /// </summary>
        public override string ToString()
        {
            var fields = GetFieldString();
            var op = Op.ToOpString();
            var values = string.Join(",", Values.Select(v => "'" + v.Replace("'", "''") + "'"));
            return $"({fields} {op} {values})";
        }
    }
}
