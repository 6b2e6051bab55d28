/*
 * Maps each ExpressionOp value to the short operator token that BinaryExpression writes between
 * its fields and its values.
 */
namespace Dranetia.Serenity.Filter
{
    using System;

    internal static class ExpressionOpExtensions
    {
        public static string ToOpString(this ExpressionOp op)
        {
            switch (op)
            {
                case ExpressionOp.Equal:
                    return "eq";
                case ExpressionOp.Like:
                    return "likei";
                case ExpressionOp.NotEqual:
                    return "ne";
                case ExpressionOp.GreaterThan:
                    return "gt";
                case ExpressionOp.GreaterThanOrEqual:
                    return "gte";
                case ExpressionOp.LessThan:
                    return "lt";
                case ExpressionOp.LessThanOrEqual:
                    return "lte";
                default:
                    // Any value without a token, such as an undefined integer cast to
                    // ExpressionOp, throws instead of producing text.
                    throw new ArgumentOutOfRangeException(nameof(op), op, null);
            }
        }
    }
}
