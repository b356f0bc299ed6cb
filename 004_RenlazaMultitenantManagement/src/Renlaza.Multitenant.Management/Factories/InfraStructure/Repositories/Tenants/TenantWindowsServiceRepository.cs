using Renlaza.Common.Entities;
using Renlaza.Common.Exceptions;
using Renlaza.Common.Util;
using Renlaza.MultiTenant.Tenants;
using Renlaza.MultiTenant.Tenants.Repositories;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Threading.Tasks;

namespace Renlaza.MultiTenant.Infraestructure.Data.Repositories
{
    /// <summary>
    /// Modela el repositorio de la entidad de servicios windows por tenant
    /// </summary>
    internal class TenantWindowsServiceRepository : AsyncRepositoryBase<TenantWindowsServiceInfo, MultiTenantContext>, ITenantWindowsServiceRepository
    {
        /// <summary>
        /// Inicializa la instancia de <see cref="TenantWindowsServiceRepository"/>
        /// </summary>
        /// <param name="contextFactory">Clase que contiene las propiedades que retorna un repositorios principal</param>
        public TenantWindowsServiceRepository(IDbContextFactory<MultiTenantContext> contextFactory) : base(contextFactory)
        {
        }

        /// <summary>
        /// <inheritdoc cref="ITenantWindowsServiceRepository.Get(int, int, int)"/>
        /// </summary>
        /// <param name="tenantId">Identificador del cliente</param>
        /// <param name="serviceId">Identificador del servicio</param>
        /// <param name="serverRoleId">Identificador del rol de servidor</param>
        /// <returns></returns>
        public async Task<TenantWindowsServiceInfo> Get(int tenantId, int serviceId, int serverRoleId)
        {
            // This also stays null when HandleException returns after a failure, so null does not
            // only mean the service was not found.
            TenantWindowsServiceInfo result = null;
            try
            {
                using (var context = CreateContext())
                {
                    // SingleOrDefaultAsync throws when more than one row shares the tenant, server
                    // role and service, and that exception goes to HandleException. Zero rows
                    // gives null.
                    result = await context.TenantWindowsService.Where(t => t.TenantId == tenantId &&
                                t.ServerRoleId == serverRoleId && t.ServiceId == serviceId).SingleOrDefaultAsync();
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }
            return result;
        }

        /// <summary>
        /// <inheritdoc cref="ITenantWindowsServiceRepository.Get(int, string)"/>
        /// </summary>
        /// <param name="tenantId">Identificador del cliente</param>
        /// <param name="serviceName">Nombre del servicio a buscar</param>
        /// <returns></returns>
        public async Task<TenantWindowsServiceInfo> Get(int tenantId, string serviceName)
        {
            TenantWindowsServiceInfo result = null;
            try
            {
                using (var context = CreateContext())
                {
                    // The lookup spans every server role of the tenant, so the same service name
                    // on two roles makes SingleOrDefaultAsync throw.
                    result = await context.TenantWindowsService.Where(t => t.TenantId == tenantId &&
                                t.Name == serviceName).SingleOrDefaultAsync();
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }
            return result;
        }

        /// <summary>
        /// <inheritdoc cref="ITenantWindowsServiceRepository.List(int, ApplicationCode)"/>
        /// </summary>
        /// <param name="tenantId">Identificador del cliente</param>
        /// <param name="application">Producto a buscar</param>
        /// <returns></returns>
        public async Task<List<TenantWindowsServiceInfo>> List(int tenantId, ApplicationCode application)
        {
            List<TenantWindowsServiceInfo> result = null;
            try
            {
                using (var context = CreateContext())
                {
                    // This covers all services of the given application for the tenant, across
                    // every server role. It gives an empty list when there are none.
                    result = await context.TenantWindowsService.Where(t => t.Application == application && t.TenantId == tenantId).ToListAsync();
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }
            return result;
        }
    }
}
