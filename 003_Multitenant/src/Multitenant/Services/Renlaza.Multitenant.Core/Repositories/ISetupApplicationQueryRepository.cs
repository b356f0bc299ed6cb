using Renlaza.Common.Entities;
using Renlaza.Multitenant.Interfaces;
using Renlaza.Multitenant.Server.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Renlaza.Multitenant.Server.Repositories
{
    /// <summary>
    /// Implementa la interface de consulta de la aplicación
    /// </summary>
    public interface ISetupApplicationQueryRepository : IQueryRepository
    {
        /// <summary>
        /// Obtiene la lista de aplicaciones registradas
        /// </summary>
        /// <returns></returns>
        Task<List<ApplicationVersionModel>> GetApplications();

        /// <summary>
        /// Obtiene los datos de un servicio registrado
        /// </summary>
        /// <param name="serviceId"></param>
        /// <param name="serverRoleId"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        Task<WindowsServiceModel> GetService(int serviceId, int serverRoleId, string version);

        /// <summary>
        /// Obtiene los servicios de una aplicación
        /// </summary>
        /// <param name="application"></param>
        /// <param name="serverRoleId"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        Task<List<WindowsServiceModel>> GetServices(ApplicationCode application, int serverRoleId, string version = null);

        /// <summary>
        /// Obtiene los servidores web
        /// </summary>
        /// <param name="application"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        Task<List<ServerWebApplicationModel>> GetWebServers(ApplicationCode application, string version);

        /// <summary>
        /// Obtiene las páginas/sitios de una aplicación
        /// </summary>
        /// <param name="application"></param>
        /// <param name="serverRoleId"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        Task<List<WebSiteModel>> GetWebSites(ApplicationCode application, int serverRoleId, string version = null);

        /// <summary>
        /// Obtiene los servidor configurador
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        Task<List<ServerRoleModel>> GetWindowsServers(string version = null);

        /// <summary>
        /// Lista las versiones existentes para los servicios
        /// </summary>
        /// <returns></returns>
        Task<List<string>> ListServicesVersion();
    }
}
