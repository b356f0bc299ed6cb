/*
 * Reads and stores the server registration that the register and lookup commands share.
 */
using System.Threading.Tasks;

namespace Renlaza.Configuration.Server.Services
{
    public interface IServerConfigurationService
    {
        Task<ServerConfigurationInfo> GetRegister();

        Task SetRegister(ServerConfigurationInfo server);
    }
}
