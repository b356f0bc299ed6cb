using Renlaza.Common.Exceptions;
using Renlaza.Common.Util;
using Renlaza.MultiTenant.Tenants;
using Renlaza.MultiTenant.Tenants.Repositories;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Threading.Tasks;

namespace Renlaza.MultiTenant.Infraestructure.Data.Repositories
{
    /// <summary>
    /// Clase tipo repositorio de acciones que se ejecutan sobre cada cliente
    /// </summary>
    internal class DeployActionRepository : AsyncRepositoryBase<TenantDeployActionInfo, MultiTenantContext>, ITenantDeployActionRepository
    {
        /// <summary>
        /// Inicializa la instancia de <see cref="DeployActionRepository"/>
        /// </summary>
        /// <param name="contextFactory">Clase que contiene las propiedades que retorna un repositorios principal</param>
        public DeployActionRepository(IDbContextFactory<MultiTenantContext> contextFactory) : base(contextFactory)
        { }

        /// <summary>
        /// <inheritdoc cref="ITenantDeployActionRepository.GetByTenant(int)"/>
        /// </summary>
        /// <param name="tenantId">Id del cliente a buscar</param>
        /// <returns></returns>
        public async Task<IEnumerable<TenantDeployActionInfo>> GetByTenant(int tenantId)
        {
            // This stays null if the query throws and HandleException returns instead of
            // rethrowing. Callers must handle null as well as an empty list.
            IEnumerable<TenantDeployActionInfo> result = null;

            try
            {
                // The list is fully materialized before the context is disposed at the end of this
                // block.
                using (var context = CreateContext())
                {
                    // When the tenant has no deploy actions this gives an empty list, not null.
                    result = await context.TenantDeployAction.Where(x => x.TenantId == tenantId).ToListAsync();
                }
            }
            catch (System.Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }

            return result;

        }
    }
}
