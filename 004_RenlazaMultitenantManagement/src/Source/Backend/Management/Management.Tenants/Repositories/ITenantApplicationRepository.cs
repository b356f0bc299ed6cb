namespace Renlaza.MultiTenant.Tenants.Repositories
{
    using Renlaza.Common.Entities;
    using Renlaza.Multitenant.Interfaces;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Interface de repositorio de aplicaciones de tenant
    /// </summary>
    public interface ITenantApplicationRepository : IAsyncRepository<TenantApplicationInfo>
    {
        /// <summary>
        /// Obtiene la información de la aplicación
        /// </summary>
        /// <param name="tenantId">Id del tenant en el cual se registran las aplicaciones</param>
        /// <param name="application">Aplicacion que se desea obtener</param>
        /// <param name="webSite">Sitio web al cual pertenece</param>
        /// <param name="serverRoleId">Id del rol de servidor donde se instala</param>
        Task<TenantApplicationInfo> Get(int tenantId, ApplicationCode application, int serverRoleId, string webSite);

        /// <summary>
        /// Obtiene la información del servidor
        /// </summary>
        /// <param name="tenantId">Id del tenant en el cual se registran las aplicaciones</param>
        Task<TenantApplicationInfo> GetApplicationServer(int tenantId);

        /// <summary>
        /// Obtiene la lista de productos de un determinado tenant
        /// </summary>
        /// <param name="tenantId">Id del tenant en el cual se registran las aplicaciones</param>
        Task<List<TenantApplicationInfo>> GetProducts(int tenantId);

        /// <summary>
        /// Obtiene la lista de aplicaciones de un determinado tenant
        /// </summary>
        /// <param name="tenantId">Id del tenant en el cual se registran las aplicaciones</param>
        /// <param name="application">Aplicacion que se desea obtener</param>
        /// <param name="serverRoleId">Id del rol de servidor donde se instala</param>
        /// <param name="version">Versión de la aplicación</param>
        Task<List<TenantApplicationInfo>> List(int tenantId, ApplicationCode application, int serverRoleId, string version);
    }
}
