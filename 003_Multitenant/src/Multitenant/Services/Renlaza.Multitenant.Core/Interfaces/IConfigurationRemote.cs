using Renlaza.Multitenant.Entities;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Renlaza.Multitenant.Interfaces
{
    /// <summary>
    /// Define la interfaz por medio de la cual se obtienen las configuraciones
    /// </summary>
    [ServiceContract(Namespace = Namespaces.WebServices)]
    public interface IConfigurationRemote
    {
        /// <summary>
        /// Crea un nuevo sitio web
        /// </summary>
        /// <param name="config">Configuración del servicio web</param>
        /// <returns></returns>
        [OperationContract]
        Task CreateWebSite(WebSiteConfig config);

        /// <summary>
        /// Crea un nuevo servicio windows
        /// </summary>
        /// <param name="config">Configuración del servicio windows</param>
        /// <returns></returns>
        [OperationContract]
        Task CreateWindowsService(WindowsServiceConfig config);

        /// <summary>
        /// Optiene los estados de los servicios indicados
        /// </summary>
        /// <returns>El estado de cada servicio</returns>
        [OperationContract]
        Task<Dictionary<string, int>> GetServicesStatus(List<string> serviceNames);

        /// <summary>
        /// Pausa el servicio Windows
        /// </summary>
        /// <param name="serviceName">Nombre del servicio</param>
        /// <returns></returns>
        [OperationContract]
        Task PauseWindowsService(string serviceName);

        /// <summary>
        /// Elimina el sitio web
        /// </summary>
        /// <param name="config">Configuración del sitio web</param>
        /// <returns></returns>
        [OperationContract]
        Task RemoveWebSite(WebSiteConfig config);

        /// <summary>
        /// Elimina el servicio Windows
        /// </summary>
        /// <param name="serviceName">Nombre del servicio</param>
        /// <returns></returns>
        [OperationContract]
        Task RemoveWindowsService(string serviceName);

        /// <summary>
        /// Inicia el servicio Windows
        /// </summary>
        /// <param name="serviceName">Nombre del servicio</param>
        /// <returns></returns>
        [OperationContract]
        Task StartWindowsService(string serviceName);

        /// <summary>
        /// Detiene el servicio Windows
        /// </summary>
        /// <param name="serviceName">Nombre del servicio</param>
        /// <returns></returns>
        [OperationContract]
        Task StopWindowsService(string serviceName);
    }
}
