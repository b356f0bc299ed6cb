using Renlaza.Multitenant.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Renlaza.Multitenant.Server.Repositories
{
    /// <summary>
    /// Define los métodos para repositorio AppPool
    /// </summary>
    public interface IAppPoolRepository : IAsyncRepository<AppPoolInfo>
    {
        /// <summary>
        /// Lista los pools por rol
        /// </summary>
        /// <param name="serverRoleId">Id del rol</param>
        /// <returns></returns>
        Task<List<AppPoolInfo>> ListByServerRole(int serverRoleId);
    }
}
