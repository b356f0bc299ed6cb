using System;
using System.Linq.Expressions;
using Renlaza.Common.Entities;

namespace Renlaza.Common.Entities
{
    /// <summary>
    /// Orden y página de una consulta.
    /// </summary>
    public class PaginationInfo : BasicSearchInfo
    {
    }
}

namespace Renlaza.Common.Util.Expressions
{
    /// <summary>
    /// Búsqueda paginada con un filtro sobre la entidad.
    /// </summary>
    /// <typeparam name="T">Tipo de la entidad</typeparam>
    public class SearchExpression<T> : PaginationInfo
    {
        /// <summary>
        /// Filtro de los registros; nulo para todos.
        /// </summary>
        public Expression<Func<T, bool>> Expression { get; set; }

        /// <summary>
        /// Copia el orden y la página de otra búsqueda (la columna solo si la trae).
        /// </summary>
        /// <param name="search">Búsqueda de origen</param>
        public void Copy(BasicSearchInfo search)
        {
            if (search == null)
            {
                return;
            }

            ColumnOrder = string.IsNullOrEmpty(search.ColumnOrder) ? ColumnOrder : search.ColumnOrder;
            SortDirection = search.SortDirection;
            StartIndex = search.StartIndex;
            PageSize = search.PageSize;
            Search = search.Search;
        }
    }
}
