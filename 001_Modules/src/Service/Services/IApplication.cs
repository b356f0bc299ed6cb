namespace Renlaza.Configuration.Ws
{
    using Common.Exceptions;
    using Common.SSO.OpenIdClient;
    using Configuration.Entities;
    using Common.Web.Services;
    using Unity;
    using Multitenant.Server.Queries;
    using System.ServiceModel;
    using System.ServiceModel.Web;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    /// <summary>
    /// Define la interface para las aplicaciones web
    /// </summary>
    [ServiceContract(Namespace = "http://Renlaza.Common.Web.Services")]
    public interface IApplication
    {
        /// <summary>
        /// Obtiene la configuración para el setup
        /// </summary>
        /// <returns>Retorna el resultado con la configuración</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "")]
        Task<TenantConfigurationDto> GetSetupConfiguration();


        /// <summary>
        /// Obtiene un listado de aplicaciones web
        /// </summary>
        /// <param name="id">Id</param>
        /// <param name="version">Versión</param>
        /// <returns>Servidores de las aplicaciones web</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{id}/{version}")]
        Task<GetWebApplicationsServerQuery.Response> GetWebServers(string id, string version);

        /// <summary>
        /// Obtiene un listado de servidores de servicios windows
        /// </summary>
        /// <param name="version">Versión</param>
        /// <returns>Servidores de los servicios windows</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{version}")]
        Task<GetServiceServersQuery.Response> GetWindowsService(string version);

    }
}
