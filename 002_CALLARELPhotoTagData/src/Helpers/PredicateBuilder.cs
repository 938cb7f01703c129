using System;
using System.Linq;
using System.Linq.Expressions;

namespace CALLAREL.PhotoTag.Data.Helpers
{
    /// <summary>
    /// Builds filters term by term; start from True for And chains and from False for Or chains.
    /// </summary>
    public static class PredicateBuilder
    {
        public static Expression<Func<T, bool>> True<T>() { return item => true; }

        public static Expression<Func<T, bool>> False<T>() { return item => false; }

        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> expr1, Expression<Func<T, bool>> expr2)
        {
            var invoked = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());
            return Expression.Lambda<Func<T, bool>>(Expression.OrElse(expr1.Body, invoked), expr1.Parameters);
        }

        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> expr1, Expression<Func<T, bool>> expr2)
        {
            var invoked = Expression.Invoke(expr2, expr1.Parameters.Cast<Expression>());
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(expr1.Body, invoked), expr1.Parameters);
        }
    }
}
