/*
 * Query helpers built as expression trees, so that sorting, paging and the left join stay
 * translatable by the LINQ provider, plus a lenient text-to-type conversion. Paginate builds an
 * OrderBy or OrderByDescending call from a property name at run time. LeftJoin chains GroupJoin,
 * DefaultIfEmpty and SelectMany, with the two private classes carrying each group and rewriting
 * the caller's result selector.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Renlaza.Common.Entities;

namespace Renlaza.Common.Extensions
{
    /// <summary>
    /// Extensiones de consultas y conversiones.
    /// </summary>
    public static class QueryableExtensions
    {
        /// <summary>
        /// Ordena por la columna de la búsqueda (nombre de propiedad, sin distinguir mayúsculas) y toma la página pedida.
        /// </summary>
        public static IQueryable<T> Paginate<T>(this IQueryable<T> query, BasicSearchInfo search)
        {
            // The name is matched case-insensitively against public instance properties. A null
            // search, an empty column or an unknown name leaves the query unordered rather than
            // failing.
            var property = string.IsNullOrEmpty(search?.ColumnOrder) ? null : typeof(T).GetProperty(search.ColumnOrder, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property != null)
            {
                var parameter = Expression.Parameter(typeof(T), "x");
                var selector = Expression.Lambda(Expression.Property(parameter, property), parameter);
                var method = search.SortDirection == SortDirectionCode.Descending ? nameof(Queryable.OrderByDescending) : nameof(Queryable.OrderBy);
                // Calls Queryable.OrderBy or OrderByDescending with type arguments T and the
                // property type through the provider. The selector is quoted because the Queryable
                // methods take expression trees, not delegates.
                query = query.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable), method, new[] { typeof(T), property.PropertyType }, query.Expression, Expression.Quote(selector)));
            }

            // Skip and Take apply only for positive values, so zero means no offset or no limit.
            // For example, StartIndex 20 and PageSize 10 return elements 20 to 29 of the ordered
            // sequence.
            if (search != null && search.StartIndex > 0)
            {
                query = query.Skip(search.StartIndex);
            }

            if (search != null && search.PageSize > 0)
            {
                query = query.Take(search.PageSize);
            }

            return query;
        }

        /// <summary>
        /// Left outer join: cada elemento de la izquierda con sus pares de la derecha, o con null si no tiene.
        /// </summary>
        public static IQueryable<TResult> LeftJoin<TOuter, TInner, TKey, TResult>(
            this IQueryable<TOuter> outer,
            IQueryable<TInner> inner,
            Expression<Func<TOuter, TKey>> outerKeySelector,
            Expression<Func<TInner, TKey>> innerKeySelector,
            Expression<Func<TOuter, TInner, TResult>> resultSelector)
        {
            var groups = outer.GroupJoin(inner, outerKeySelector, innerKeySelector, (o, i) => new LeftJoinGroup<TOuter, TInner> { Outer = o, Inner = i });
            var groupParameter = Expression.Parameter(typeof(LeftJoinGroup<TOuter, TInner>), "g");
            var innerParameter = Expression.Parameter(typeof(TInner), "i");
            // The result selector cannot be invoked inside the tree, so its body is inlined
            // instead. Its first parameter becomes g.Outer and its second becomes a fresh
            // parameter bound to each inner element.
            var body = new ParameterReplacer(resultSelector.Parameters[0], Expression.Property(groupParameter, nameof(LeftJoinGroup<TOuter, TInner>.Outer)))
                .Visit(new ParameterReplacer(resultSelector.Parameters[1], innerParameter).Visit(resultSelector.Body));
            // For a group with no matches, DefaultIfEmpty yields one default(TInner), so an
            // unmatched outer element still produces one result, with null on the inner side for
            // reference types.
            var collection = Expression.Lambda<Func<LeftJoinGroup<TOuter, TInner>, System.Collections.Generic.IEnumerable<TInner>>>(
                Expression.Call(typeof(Enumerable), nameof(Enumerable.DefaultIfEmpty), new[] { typeof(TInner) }, Expression.Property(groupParameter, nameof(LeftJoinGroup<TOuter, TInner>.Inner))),
                groupParameter);
            var result = Expression.Lambda<Func<LeftJoinGroup<TOuter, TInner>, TInner, TResult>>(body, groupParameter, innerParameter);
            return groups.SelectMany(collection, result);
        }

        /// <summary>
        /// Convierte el texto al tipo indicado; devuelve el valor por omisión si no es válido.
        /// </summary>
        public static T Parse<T>(this string value, T defaultValue = default(T))
        {
            try
            {
                // Null or whitespace returns defaultValue; otherwise the trimmed text is converted
                // with the invariant culture. For example, " 42 " becomes 42, while "abc" for int
                // reaches the catch and returns defaultValue.
                return string.IsNullOrWhiteSpace(value) ? defaultValue : (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value.Trim());
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        private class LeftJoinGroup<TOuter, TInner>
        {
            public TOuter Outer { get; set; }

            public System.Collections.Generic.IEnumerable<TInner> Inner { get; set; }
        }

        private class ParameterReplacer : ExpressionVisitor
        {
            private readonly ParameterExpression From;

            private readonly Expression To;

            public ParameterReplacer(ParameterExpression from, Expression to)
            {
                From = from;
                To = to;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                // Only this exact parameter instance is replaced; any other parameter passes
                // through unchanged.
                return node == From ? To : base.VisitParameter(node);
            }
        }
    }
}
