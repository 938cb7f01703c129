using System;
using System.Linq.Expressions;

namespace CALLAREL.PhotoTag.Data.Helpers
{
    /// <summary>
    /// Joins filters on one entity into a single filter; an And chain starts from True, an Or
    /// chain from False. Each added term is rewritten onto the parameter of the filter it joins,
    /// so the result keeps one parameter and compiles as it is.
    /// </summary>
    public static class PredicateBuilder
    {
        public static Expression<Func<T, bool>> True<T>()
        {
            return Always<T>(true);
        }

        public static Expression<Func<T, bool>> False<T>()
        {
            return Always<T>(false);
        }

        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> filter, Expression<Func<T, bool>> term)
        {
            return Join(filter, term, ExpressionType.AndAlso);
        }

        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> filter, Expression<Func<T, bool>> term)
        {
            return Join(filter, term, ExpressionType.OrElse);
        }

        private static Expression<Func<T, bool>> Always<T>(bool answer)
        {
            return Expression.Lambda<Func<T, bool>>(Expression.Constant(answer), Expression.Parameter(typeof(T), "entity"));
        }

        private static Expression<Func<T, bool>> Join<T>(Expression<Func<T, bool>> filter, Expression<Func<T, bool>> term, ExpressionType joinType)
        {
            ParameterExpression entity = filter.Parameters[0];
            Expression termBody = new ParameterSwap(term.Parameters[0], entity).Visit(term.Body);

            return Expression.Lambda<Func<T, bool>>(Expression.MakeBinary(joinType, filter.Body, termBody), entity);
        }

        /// <summary>
        /// Puts the shared parameter wherever a term's own parameter stood.
        /// </summary>
        private class ParameterSwap : ExpressionVisitor
        {
            private readonly ParameterExpression _termParameter;
            private readonly ParameterExpression _sharedParameter;

            public ParameterSwap(ParameterExpression termParameter, ParameterExpression sharedParameter)
            {
                _termParameter = termParameter;
                _sharedParameter = sharedParameter;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                if (node == _termParameter)
                {
                    return _sharedParameter;
                }

                return node;
            }
        }
    }
}
