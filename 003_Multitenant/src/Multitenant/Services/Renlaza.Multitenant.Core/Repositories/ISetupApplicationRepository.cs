using Renlaza.Multitenant.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Renlaza.Multitenant.Server.Repositories
{
    /// <summary>
    /// Define la interface de acceso a información de productos de un servidor
    /// </summary>
    public interface ISetupApplicationRepository : IAsyncRepository<SetupApplicationInfo>
    {
        /// <summary>
        /// Consulta el listado de productos instalados por servidor  por rol
        /// </summary>
        /// <param name="serverRoleId"></param>
        /// <returns></returns>
        Task<List<SetupApplicationInfo>> ListByServerRole(int serverRoleId);
    }
}
