using System.Data.Common;
using System.Data.Entity;

namespace Renlaza.Common.Util
{
    /// <summary>
    /// Contexto de datos sobre una conexión y un esquema.
    /// </summary>
    public abstract class DbContextBase : DbContext
    {
        /// <summary>
        /// Crea el contexto; la conexión se cierra con el contexto.
        /// </summary>
        /// <param name="connection">Conexión a la base de datos</param>
        /// <param name="schema">Esquema de las tablas</param>
        protected DbContextBase(DbConnection connection, string schema)
            : base(connection, true)
        {
            Schema = schema;
        }

        /// <summary>
        /// Esquema de las tablas.
        /// </summary>
        public string Schema { get; }
    }
}
