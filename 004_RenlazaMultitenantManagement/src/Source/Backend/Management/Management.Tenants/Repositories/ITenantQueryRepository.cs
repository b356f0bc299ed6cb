namespace Renlaza.MultiTenant.Tenants.Repositories
{
    using Renlaza.Common.Entities;
    using Renlaza.Multitenant.Interfaces;
    using Renlaza.Multitenant.Server.Models;
    using Renlaza.MultiTenant.Tenants.Models;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Define las consultas para los tenants
    /// </summary>
    public interface ITenantQueryRepository : IQueryRepository
    {
        /// <summary>
        /// Consulta tenants por nombre para generación de auto-complete
        /// </summary>
        /// <param name="value">Nombre a consultar</param>
        /// <returns>Consulta</returns>
        Task<List<TenantAutoCompleteModel>> AutoComplete(string value);

        /// <summary>
        /// Obtiene la información de un cliente particular
        /// </summary>
        /// <param name="id">Identificador del tenant</param>
        Task<TenantModel> Get(int id);

        /// <summary>
        /// Obtiene servicios de windows de un tenant
        /// </summary>
        /// <param name="id">identificador del tenant</param>
        Task<List<TenantWindowsServiceInfo>> GetServices(int id);

        /// <summary>
        /// Obtiene el servidor donde se instalarán los servicios de Tenant
        /// </summary>
        /// <param name="id">Identificador del tenant</param>
        Task<ServerRoleModel> GetServicesServer(int id);

        /// <summary>
        /// Obtiene las aplicaciones de tenant identificada por un id
        /// </summary>
        /// <param name="id">identificador de tenant</param>
        Task<List<TenantApplicationInfo>> GetWebSites(int id);

        /// <summary>
        /// Obtiene las aplicaciones de tenant identificada por un id
        /// </summary>
        /// <param name="id">identificador de tenant</param>
        Task<List<TenantWebSiteModel>> GetWebSitesDetail(int id);

        /// <summary>
        /// Obtiene un listado de tenants paginados
        /// </summary>
        /// <param name="search">Parámetros de paginación</param>
        Task<ListDataInfo<TenantListModel>> Search(BasicSearchInfo search);
    }
}
