namespace Renlaza.MultiTenant.Tenants.Repositories
{
    using Renlaza.Common.Entities;
    using Renlaza.Multitenant.Interfaces;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Interface de repositorio de aplicaciones de tenant
    /// </summary>
    public interface ITenantWindowsServiceRepository : IAsyncRepository<TenantWindowsServiceInfo>
    {
        /// <summary>
        /// Obtiene la información del servicio
        /// </summary>
        /// <param name="tenantId">Id del tenant en el cual se registran las aplicaciones</param>
        /// <param name="serviceId">Id del servicio</param>
        /// <param name="serverRoleId">Id del rol de servidor donde se instala</param>
        Task<TenantWindowsServiceInfo> Get(int tenantId, int serviceId, int serverRoleId);

        /// <summary>
        /// Obtiene la información del servicio
        /// </summary>
        /// <param name="tenantId">Id del tenant en el cual se registran las aplicaciones</param>
        /// <param name="serviceName">Nombre del servicio</param>
        Task<TenantWindowsServiceInfo> Get(int tenantId, string serviceName);

        /// <summary>
        /// Obtiene la lista de servicios windows de un determinado tenant
        /// </summary>
        /// <param name="tenantId">Id del tenant en el cual se registran los servicios</param>
        /// <param name="application">Aplicación a consultar</param>
        Task<List<TenantWindowsServiceInfo>> List(int tenantId, ApplicationCode application);
    }
}
