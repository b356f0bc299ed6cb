namespace Renlaza.Configuration.Ws
{
    using Common.Web.Services;
    using Configuration.Identity.Authentication.Commands;
    using Configuration.Identity.Authentication.Queries;
    using System.ServiceModel;
    using System.ServiceModel.Web;
    using System.Threading.Tasks;

    /// <summary>
    /// Expone la interface para la autenticación por proveedores
    /// </summary>
    [ServiceContract(Namespace = "http://Renlaza.Common.Web.Services")]
    public interface IAuthenticationRemote
    {
        /// <summary>
        /// Cierra la sesión
        /// </summary>
        /// <param name="request">Datos de cierre de sesión</param>
        /// <returns>Resultado del proceso</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "", Method = "PUT")]
        Task<bool> CloseSession(CloseSessionCommand.Request request);

        /// <summary>
        /// Obtiene los proveedores de autenticación
        /// </summary>
        /// <returns>Información de los proveedores</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "providers", Method = "GET")]
        Task<GetProvidersQuery.Response> GetProviders();

        /// <summary>
        /// Obtiene token firmado con los datos del usuario
        /// </summary>
        /// <returns>Información del token</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "", Method = "GET")]
        Task<string> GetToken();

        /// <summary>
        /// Inicia sesión
        /// </summary>
        /// <param name="request">Datos para iniciar la sesión</param>
        /// <returns>Token</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "", Method = "POST")]
        Task<string> StartSession(StartSessionCommand.Request request);
    }
}
