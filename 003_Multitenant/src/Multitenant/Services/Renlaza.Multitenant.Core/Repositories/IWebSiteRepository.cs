using Renlaza.Multitenant.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Renlaza.Multitenant.Server.Repositories
{
    /// <summary>
    /// Define los métodos para repositorio WebSite
    /// </summary>
    public interface IWebSiteRepository : IAsyncRepository<WebSiteInfo>
    {
        /// <summary>
        /// Obtiene el site default
        /// </summary>
        /// <param name="serverRoleId">Id del rol</param>
        /// <returns></returns>
        Task<string> GetDefault(int serverRoleId);

        /// <summary>
        /// Lista los webSites por rol
        /// </summary>
        /// <param name="serverRoleId">Id del rol</param>
        /// <returns></returns>
        Task<List<WebSiteInfo>> ListByServerRole(int serverRoleId);
    }
}
