using Renlaza.Common.Entities;
using Renlaza.Multitenant.Interfaces;
using System.Threading.Tasks;

namespace Renlaza.Multitenant.Server.Repositories
{
    /// <summary>
    /// Define la interface para el repositorio de roles del servidor
    /// </summary>
    public interface IServerRoleRepository : IAsyncRepository<ServerRoleInfo>
    {
        /// <summary>
        /// Obtieene el registro de un rol
        /// </summary>
        /// <param name="serverId">Identificador del servidor</param>
        /// <param name="type">Tipo de rol</param>
        /// <returns></returns>
        Task<ServerRoleInfo> GetRole(int serverId, ServerType type);
    }
}
