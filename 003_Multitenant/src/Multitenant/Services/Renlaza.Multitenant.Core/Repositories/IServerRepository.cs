using Renlaza.Multitenant.Interfaces;
using System.Threading.Tasks;

namespace Renlaza.Multitenant.Server.Repositories
{
    /// <summary>
    /// Implementa la interface de de acceso a datos de aplicaciones
    /// </summary>
    public interface IServerRepository : IAsyncRepository<ServerInfo>
    {
        /// <summary>
        /// Obtiene los datos del servidor - Opción con el nombre del servidor reportado por el agente
        /// </summary>
        /// <param name="name">Nombre del servidor</param>
        /// <returns>Datos del servidor</returns>
        Task<ServerInfo> Get(string name);

        /// <summary>
        /// Obtiene los datos del servidor - Opción con el identificador del servidor
        /// </summary>
        /// <param name="id">Id del servidor</param>
        /// <returns>Datos del servidor</returns>
        Task<ServerInfo> Get(int id);
    }
}
