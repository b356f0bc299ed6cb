using Renlaza.Common.Entities;
using Renlaza.Multitenant.Interfaces;
using Renlaza.Multitenant.Server.Models;
using System.Threading.Tasks;

namespace Renlaza.Multitenant.Server.Repositories
{
    /// <summary>
    /// Define la interfaz del repositorio de consulta para servidores
    /// </summary>
    public interface IServerQueryRepository : IQueryRepository
    {
        /// <summary>
        /// Consulta los roles agregados a un servidor
        /// </summary>
        /// <param name="serverId"></param>
        /// <returns></returns>
        Task<ServerConfiguredRolesModel> GetRoles(int serverId);

        /// <summary>
        /// Busca en un listado de servidores registrados
        /// </summary>
        /// <param name="search"></param>
        /// <returns></returns>
        Task<ListDataInfo<ServerModel>> Search(BasicSearchInfo search);
    }
}
