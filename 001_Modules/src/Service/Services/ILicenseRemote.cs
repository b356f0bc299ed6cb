namespace Renlaza.Configuration.Ws
{
    using Configuration.Entities;
    using MultiTenant.Licenses.Commands;
    using MultiTenant.Licenses.Queries;
    using MultiTenant.Licenses.Models;
    using Common.Exceptions;
    using Common.SSO.OpenIdClient;
    using Common.Web.Services;
    using Unity;
    using System.ServiceModel;
    using System.ServiceModel.Web;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    /// <summary>
    /// Define la interface para las licencias
    /// </summary>
    [ServiceContract(Namespace = "http://Renlaza.Common.Web.Services")]
    public interface ILicenseRemote
    {
        /// <summary>
        /// Registra la licencia
        /// </summary>
        /// <param name="stream">Información del stream</param>
        /// <returns>Resultado del registro</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "")]
        Task<bool> Register(Stream stream);

        /// <summary>
        /// Distribuye el uso de la licencia maestra
        /// </summary>
        /// <param name="request">Información de la distribución</param>
        /// <returns>Resultado de la distribución</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "SaveDistribution")]
        Task<bool> Distribution(DistributeLicenseCommand.Request request);

        /// <summary>
        /// Distribuye el uso en una licencia secundaria
        /// </summary>
        /// <param name="request">Información de la distribución</param>
        /// <returns>Resultado de la distribución</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "{id}/Distributions")]
        Task<bool> Distributions(string id, DistributeLicensesCommand.Request request);

        /// <summary>
        /// Elimina la licencia
        /// </summary>
        /// <param name="licenseId">id de la licencia</param>
        /// <returns>Resultado de la eliminación</returns>
        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "{licenseId}")]
        Task<bool> DeleteLicense(string licenseId);

        /// <summary>
        /// Obtiene el id de la maquina
        /// </summary>
        /// <returns>Retorna el resultado</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "machinekey")]
        Task<Stream> MachineKey();


        /// <summary>
        /// Obtiene un listado de licencias master
        /// </summary>
        /// <param name="request">Request Command</param>
        /// <returns>Response Command</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Search")]
        Task<MasterLicenseListQuery.Response> Search(MasterLicenseListQuery.Request request);
        
        /// <summary>
        /// Get Licencia por id
        /// </summary>
        /// <param name="id">id de la llave</param>
        /// <returns>Retorna el resultado</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "GetSubByParent/{id}")]
        Task<ChildLicenseListQuery.Response> GetSubByParent(string id);
        
        /// <summary>
        /// Obtiene un listado de licencias por tenant
        /// </summary>
        /// <param name="tenantId">Id del tenant</param>
        /// <param name="request">Request</param>
        /// <returns>Response Command</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "GetSubByTenant/{tenantId}")]
        Task<TenantLicenseListQuery.Response> GetSubByTenant(string tenantId, TenantLicenseListQuery.Request request);


        /// <summary>
        /// Get Licencia por id del TenantConsolidate
        /// </summary>
        /// <param name="id">id de la llave</param>
        /// <returns>Retorna el resultado</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "GetConsolidate/{id}")]
        Task<LicenseDistributionModel> GetConsolidate(string id);
    }
}
