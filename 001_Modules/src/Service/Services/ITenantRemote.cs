namespace Renlaza.Configuration.Ws
{
    using Common.Exceptions;
    using Common.Web.Services;
    using MultiTenant.Tenants.Commands;
    using MultiTenant.Tenants.Queries;
    using System.ServiceModel;
    using System.ServiceModel.Web;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    /// <summary>
    /// Define la interface para los tenants
    /// </summary>
    [ServiceContract(Namespace = "http://Renlaza.Common.Web.Services")]
    public interface ITenantRemote
    {
        /// <summary>
        /// Permite gestionar las peticiones de autocompletado
        /// </summary>
        /// <param name="search">Criterio de búsqueda</param>
        /// <returns>Lista de tenants</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "?autoComplete={search}")]
        Task<TenantAutoCompleteQuery.Response> AutoComplete(string search);

        /// <summary>
        /// Crea un tenant
        /// </summary>
        /// <param name="request">Request Command</param>
        /// <returns>Response id tenant</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "")]
        Task<int> Create(CreateTenantCommand.Request request);

        /// <summary>
        /// Eliminar un tenant
        /// </summary>
        /// <param name="id">Token del tenant</param>
        /// <returns>Respuesta del comando</returns>
        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "{id}")]
        Task<bool> Delete(string id);

        /// <summary>
        /// Obtiene la información del tenant
        /// </summary>
        /// <param name="id">Token del tenant</param>
        /// <returns>Response Command</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{id}")]
        Task<TenantQuery.Response> Get(string id);

        #region Manage Tenant

        /// <summary>
        /// Gets the Applications installed in the tenant
        /// </summary>
        /// <param name="id">Query tenant information</param>
        /// <returns>Response Application information</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{id}/applications")]
        Task<TenantInstalledApplicationsQuery.Response> GetInstalledApplications(string id);

        #endregion


        /// <summary>
        /// Obtiene un listado de tenants
        /// </summary>
        /// <param name="request">Request Command</param>
        /// <returns>Response Command</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "list")]
        Task<TenantListQuery.Response> Search(TenantListQuery.Request request);

        /// <summary>
        /// Instala o desinstala las aplicaciones de un tenant
        /// </summary>
        /// <param name="id">Token del tenant</param>
        /// <param name="request">Request Command</param>
        /// <returns>Respuesta del comando</returns>
        [OperationContract]
        [WebInvoke(Method = "PATCH", UriTemplate = "{id}/applications")]
        Task<bool> SetApplications(string id, SetTenantConfiguration.Request request);

        /// <summary>
        /// Actualiza un tenant
        /// </summary>
        /// <param name="id">Token del tenant</param>
        /// <param name="request">Request Command</param>
        /// <returns>Response Command</returns>
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "{id}")]
        Task<int> Update(string id, UpdateTenantCommand.Request request);


        /// <summary>
        /// Cambia el estado del servicio para el tenant
        /// </summary>
        /// <param name="id">Token del tenant</param>
        /// <param name="request">Request Command</param>
        /// <returns>Response Command</returns>
        [OperationContract]
        [WebInvoke(Method = "PATCH", UriTemplate = "{id}/services")]
        Task<bool> ChangeStatusService(string id, ChangeServiceStatusCommand.Request request);

        /// <summary>
        /// Obtiene la configuración del tenant
        /// </summary>
        /// <param name="id">Token del tenant</param>
        /// <returns>Response Command</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{id}/configuration")]
        Task<TenantConfigurationQuery.Response> GetConfiguration(string id);

        /// <summary>
        /// Obtiene el estado del servicio
        /// </summary>
        /// <param name="id">Token del tenant</param>
        /// <returns>Response Command</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{id}/services")]
        Task<TenantGetServiceStatusQuery.Response> GetServicesStatus(string id);

        /// <summary>
        /// Despliega los servidores del tenant
        /// </summary>
        /// <param name="id">Token del tenant</param>
        /// <param name="request">Request Command</param>
        /// <returns>Respuesta del comando</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "{id}/deploy")]
        Task<bool> SetDeploy(string id, CreateTenantDeployCommand.Request request);

        /// <summary>
        /// Prueba la conexiòn a las bases de datos o al redis del tenant
        /// </summary>
        /// <param name="id">Token del tenant</param>
        /// <param name="request">Request Command</param>
        /// <returns>Respuesta del comando</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "{id}/test")]
        Task<bool> TesConnection(string id, TestConnectionCommand.Request request);
    }
}
