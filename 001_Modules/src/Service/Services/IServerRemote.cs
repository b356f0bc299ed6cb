namespace Renlaza.Configuration.Ws
{
    using Common.Exceptions;
    using Common.Web.Services;
    using Configuration.Entities;
    using Multitenant.Server.Commands;
    using Multitenant.Server.Queries;
    using System.ServiceModel;
    using System.ServiceModel.Web;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    /// <summary>
    /// Define la interface para los servidores
    /// </summary>
    [ServiceContract(Namespace = "http://Renlaza.Common.Web.Services")]
    public interface IServerRemote
    {
        /// <summary>
        /// Eliminar un registro
        /// </summary>
        /// <param name="id">Id del registro a eliminar</param>
        /// <returns>Respuesta del comando</returns>
        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "{id}")]
        Task<bool> Delete(string id);




        /// <summary>
        /// Obtiene un listado de roles
        /// </summary>
        /// <param name="id">Id</param>
        /// <returns>Retorna los roles del servidor</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{id}/roles")]
        Task<GetServerRolesQuery.Response> GetRoles(string id);

        /// <summary>
        /// Lista los componentes del servidor
        /// </summary>
        /// <param name="request">Request Command</param>
        /// <returns>Response Command</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "search")]
        Task<ServerListQuery.Response> Search(ServerListQuery.Request request);

        /// <summary>
        /// Establece los roles del servidor
        /// </summary>
        /// <param name="id">Id</param>
        /// <param name="request">Request Command</param>
        /// <returns>Response Command</returns>
        [OperationContract]
        [WebInvoke(Method = "PATCH", UriTemplate = "{id}/roles")]
        Task<bool> SetRoles(string id, SetRolesCommand.Request request);
    }
}
