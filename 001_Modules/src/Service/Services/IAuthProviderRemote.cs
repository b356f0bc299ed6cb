namespace Renlaza.Configuration.Ws
{
    using Configuration.Identity.AuthProvider.Commands;
    using Configuration.Identity.AuthProvider.Models;
    using Common.Exceptions;
    using Common.SSO.OpenIdClient;
    using Common.Web.Services;
    using Unity;
    using System.ServiceModel;
    using System.ServiceModel.Web;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    /// <summary>
    /// Define la interface para los proveedores
    /// </summary>
    [ServiceContract(Namespace = "http://Renlaza.Common.Web.Services")]
    public interface IAuthProviderRemote
    {
        /// <summary>
        /// Obtiene la configuración.
        /// </summary>
        /// <returns>Retorna la configuración del proveedor</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "", Method = "GET")]
        Task<GetProviderCommand.Response> GetLdapSettings();

        /// <summary>
        /// Guarda la configuración
        /// </summary>
        /// <param name="request">Modelo de la configuración</param>
        /// <returns>Retorna los datos de la configuración</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "", Method = "POST")]
        Task<LdapProviderModel> SetLdapSettings(LdapProviderModel request);

        /// <summary>
        /// Prueba la conexión con el servidor LDAP
        /// </summary>
        /// <param name="request">Modelo con la información de la conexión</param>
        /// <returns>Retorna el resultado de la prueba</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "test", Method = "POST")]
        Task<bool> TestConnection(LdapProviderModel request);

        /// <summary>
        /// Actualiza la próxima ejecución del proceso de sincronización
        /// </summary>
        /// <returns>Próxima ejecución</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "UpdateNextExecution", Method = "PUT")]
        Task<bool> UpdateNextExecution();
    }
}
