namespace Dranetia.Serenity.Filter
{
    /// <summary>
    /// The comparison of a binary query expression.
    /// </summary>
    public enum ExpressionOp
    {
        Equal,
        NotEqual,
        Like,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual
    }

    /// <summary>
    /// The test of a unary query expression.
    /// </summary>
    public enum UnaryExpressionType
    {
        Exists,
        NotExists
    }
}
