using Renlaza.Common.Entities;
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
    /// Modela el repositorio de la entidad de aplicaciones por tenant
    /// </summary>
    internal class TenantApplicationRepository : AsyncRepositoryBase<TenantApplicationInfo, MultiTenantContext>, ITenantApplicationRepository
    {
        /// <summary>
        /// Inicializa la instancia de <see cref="TenantApplicationRepository"/>
        /// </summary>
        /// <param name="contextFactory">Clase que contiene las propiedades que retorna un repositorios principal</param>
        public TenantApplicationRepository(IDbContextFactory<MultiTenantContext> contextFactory) : base(contextFactory)
        { }

        /// <summary>
        /// <inheritdoc cref="ITenantApplicationRepository.Get(int, ApplicationCode, int, string)"/>
        /// </summary>
        /// <param name="tenantId">Id del cliente</param>
        /// <param name="application">Aplicacion que se desea buscar</param>
        /// <param name="serverRoleId">Id del rol de servidor</param>
        /// <param name="webSite">Sitio Web que se busca</param>
        /// <returns>tarea que resulta en los datos de la aplicación que se esta buscando</returns>
        public async Task<TenantApplicationInfo> Get(int tenantId, ApplicationCode application, int serverRoleId, string webSite)
        {
            // This also stays null when HandleException returns without rethrowing, so null does
            // not always mean the application was not found.
            TenantApplicationInfo result = null;

            try
            {
                using (var context = CreateContext())
                {
                    // SingleOrDefaultAsync throws when more than one row matches all four filters,
                    // and that exception goes to HandleException. Zero matches gives null.
                    result = await context.TenantApplication.Where(tapp => tapp.TenantId == tenantId &&
                                                                    tapp.Application == application &&
                                                                    tapp.ServerRoleId == serverRoleId &&
                                                                    tapp.Name == webSite)
                                                                    .SingleOrDefaultAsync();
                }
            }
            catch (System.Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }
            return result;
        }

        /// <summary>
        /// <inheritdoc cref="ITenantApplicationRepository.GetApplicationServer(int)"/>
        /// </summary>
        /// <param name="tenantId">Id del cliente a buscar</param>
        /// <returns></returns>
        public async Task<TenantApplicationInfo> GetApplicationServer(int tenantId)
        {
            TenantApplicationInfo result = null;
            try
            {
                using (var context = CreateContext())
                {
                    // Only the tenant's AFI application is considered. With several AFI rows,
                    // which one comes back is not defined, because there is no ordering.
                    result = await context.TenantApplication.FirstOrDefaultAsync(x => x.Application == ApplicationCode.AFI && x.TenantId == tenantId);
                }
            }
            catch (System.Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }
            return result;
        }

        /// <summary>
        /// <inheritdoc cref="ITenantApplicationRepository.GetProducts(int)"/>
        /// </summary>
        /// <param name="tenantId">Id del cliente a buscar</param>
        /// <returns></returns>
        public async Task<List<TenantApplicationInfo>> GetProducts(int tenantId)
        {
            // The list stays null when the query fails and the handler does not rethrow. An empty
            // list means the tenant has no rows.
            List<TenantApplicationInfo> result = null;

            try
            {
                using (var context = CreateContext())
                {
                    // This is the complement of GetApplicationServer: every application of the
                    // tenant except AFI.
                    result = await context.TenantApplication.Where(x => x.Application != ApplicationCode.AFI && x.TenantId == tenantId).ToListAsync();
                }
            }
            catch (System.Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }
            return result;
        }

        /// <summary>
        /// <inheritdoc cref="ITenantApplicationRepository.List(int, ApplicationCode, int, string)"/>
        /// </summary>
        /// <param name="tenantId">Id del cliente a buscar</param>
        /// <param name="application">Código de la aplicación a buscar</param>
        /// <param name="serverRoleId">Id del rol de servidor</param>
        /// <param name="version">Version de la aplicación a buscar</param>
        /// <returns></returns>
        public async Task<List<TenantApplicationInfo>> List(int tenantId, ApplicationCode application, int serverRoleId, string version)
        {
            List<TenantApplicationInfo> result = null;

            try
            {
                using (var context = CreateContext())
                {
                    // All four filters are combined with AND, and Version must match exactly.
                    result = await context.TenantApplication.Where(x => x.Application == application && x.ServerRoleId == serverRoleId
                                                                       && x.TenantId == tenantId && x.Version == version)
                                                                .ToListAsync();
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
