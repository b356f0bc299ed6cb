using System.Runtime.Serialization;

namespace Renlaza.Common.Entities
{
    /// <summary>
    /// Parámetros básicos de una búsqueda paginada.
    /// </summary>
    [DataContract]
    public class BasicSearchInfo
    {
        /// <summary>
        /// Columna por la que se ordena.
        /// </summary>
        [DataMember(Name = "columnOrder")]
        public string ColumnOrder { get; set; }

        /// <summary>
        /// Tamaño de página (0 para todos los registros).
        /// </summary>
        [DataMember(Name = "pageSize")]
        public int PageSize { get; set; }

        /// <summary>
        /// Texto a buscar.
        /// </summary>
        [DataMember(Name = "search")]
        public string Search { get; set; }

        /// <summary>
        /// Dirección de ordenamiento.
        /// </summary>
        [DataMember(Name = "sortDirection")]
        public SortDirectionCode SortDirection { get; set; }

        /// <summary>
        /// Índice del primer registro.
        /// </summary>
        [DataMember(Name = "startIndex")]
        public int StartIndex { get; set; }
    }

    /// <summary>
    /// Resultado de una búsqueda paginada.
    /// </summary>
    /// <typeparam name="T">Tipo de los registros</typeparam>
    [DataContract]
    public class ListDataInfo<T>
    {
        /// <summary>
        /// Total de registros que cumplen la búsqueda.
        /// </summary>
        [DataMember(Name = "count")]
        public int Count { get; set; }

        /// <summary>
        /// Registros de la página.
        /// </summary>
        [DataMember(Name = "data")]
        public System.Collections.Generic.List<T> Data { get; set; }
    }
}
