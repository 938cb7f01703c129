/*
 * Query and string helpers: OrderBy builds a sort from text at run time, and IsInteger tests
 * whether a string parses as an int.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace CALLAREL.PhotoTag.Data.Helpers
{
    public static class Extensions
    {
        /// <summary>
        /// Sorts by a property named in text, "Name" or "Name ASC" ascending and "Name DESC"
        /// descending.
        /// </summary>
        public static IQueryable<T> OrderBy<T>(this IQueryable<T> source, string sortExpression)
        {
            // "Name DESC" splits into Name and DESC; any other second word sorts ascending, and an
            // empty expression leaves parts empty, so parts[0] throws.
            var parts = sortExpression.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            bool descending = parts.Length > 1 && parts[1].Equals("DESC", StringComparison.OrdinalIgnoreCase);

            var parameter = Expression.Parameter(typeof(T), "item");
            var property = Expression.Property(parameter, parts[0]);
            // Builds Queryable.OrderBy(source, item => item.Name), keyed by the property's own
            // type, so the provider receives an ordinary sort.
            var call = Expression.Call(typeof(Queryable), descending ? "OrderByDescending" : "OrderBy",
                new[] { typeof(T), property.Type }, source.Expression, Expression.Quote(Expression.Lambda(property, parameter)));

            return source.Provider.CreateQuery<T>(call);
        }

        public static bool IsInteger(this string text)
        {
            int value;
            return int.TryParse(text, out value);
        }
    }
}
