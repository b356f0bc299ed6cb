using Renlaza.Common.Entities;
using Renlaza.Common.Exceptions;
using Renlaza.Common.Extensions;
using Renlaza.Common.Util;
using Renlaza.MultiTenant.Tenants;
using Renlaza.MultiTenant.Tenants.Models;
using Renlaza.MultiTenant.Tenants.Repositories;
using MediatR;
using Unity;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Threading.Tasks;

namespace Renlaza.MultiTenant.Infraestructure.Data.Repositories
{
    /// <summary>
    /// Modela la entidad Tenant
    /// </summary>
    internal class TenantRepository : AsyncRepositoryBase<TenantInfo, MultiTenantContext>, ITenantRepository
    {
        /// <summary>
        /// Inicializa la clase <see cref="TenantRepository"/>
        /// </summary>
        /// <param name="contextFactory">Clase de gestion contextual para acceso de datos</param>
        public TenantRepository(
            IDbContextFactory<MultiTenantContext> contextFactory
            ) : base(contextFactory)
        {
        }

        /// <summary>
        /// <inheritdoc cref="ITenantRepository.GetByAlias(string)"/>
        /// </summary>
        /// <param name="alias">Alias del Tenant</param>
        /// <returns>El cliente buscado</returns>
        public async Task<TenantInfo> GetByAlias(string alias)
        {
            // Null means either that no tenant has that alias or that a failure occurred which
            // HandleException did not rethrow.
            TenantInfo tenant = null;
            try
            {
                using (var context = this.CreateContext())
                {
                    // Alias must match exactly, and whether case matters depends on the database
                    // collation. With duplicate aliases, which tenant comes back is not defined,
                    // because there is no ordering.
                    tenant = await context.Tenant.FirstOrDefaultAsync(x => x.Alias == alias);
                }
            }
            catch (System.Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }
            return tenant;
        }
    }
}
