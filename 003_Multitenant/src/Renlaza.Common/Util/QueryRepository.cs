using System.Data.Entity;
using System.Linq.Expressions;
using System.Data.Entity.Infrastructure;
using Renlaza.Common.Exceptions;

namespace Renlaza.Common.Util
{
    /// <summary>
    /// Base para implementar métodos de consulta compleja en Entity Framework.
    /// </summary>
    /// <typeparam name="TContextType">Tipo de contexto de datos Entity Framework</typeparam>
    public class QueryRepository<TContextType>
        where TContextType : DbContextBase
    {
        /// <summary>
        /// Factoría del contexto de datos.
        /// </summary>
        private readonly IDbContextFactory<TContextType> ContextFactory;

        /// <summary>
        /// Constructor de la clase QueryRepository.
        /// </summary>
        /// <param name="contextFactory">Factoría del contexto de datos</param>
        public QueryRepository(IDbContextFactory<TContextType> contextFactory)
        {
            // Contexts are not cached; each CreateContext call goes to this factory.
            this.ContextFactory = contextFactory;
        }

        /// <summary>
        /// Crea una instancia del contexto de datos.
        /// </summary>
        /// <returns>Contexto de datos inicializado</returns>
        public TContextType CreateContext()
        {
            // Returns a new context on every call. The caller owns it and must dispose it.
            return this.ContextFactory.Create();
        }
    }
}
