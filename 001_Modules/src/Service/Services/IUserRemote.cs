namespace Renlaza.Configuration.Ws
{
    using Common.Exceptions;
    using Configuration.Identity.Users.Commands;
    using Configuration.Identity.Users.Models;
    using Configuration.Identity.Users.Queries;
    using System.ServiceModel;
    using System.ServiceModel.Web;
    using System.Threading.Tasks;

    /// <summary>
    /// Expone la interface de los usuarios
    /// </summary>
    [ServiceContract(Namespace = "http://Renlaza.Common.Web.Services")]
    public interface IUserRemote
    {
        /// <summary>
        /// Permite gestionar las peticiones de autocompletado
        /// </summary>
        /// <param name="search">Criterio de búsqueda</param>
        /// <returns>Lista con los roles</returns>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "?autoComplete={search}")]
        Task<AutoCompleteRolesQuery.Response> AutoComplete(string search);

        /// <summary>
        /// Permite crear un nuevo usuario
        /// </summary>
        /// <param name="request">Información del usuario a crear</param>
        /// <returns>Datos del usuario creado</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "")]
        Task<int> Create(CreateUserCommand.Request request);

        /// <summary>
        /// Obtiene los roles del usuario relacionado
        /// </summary>
        /// <param name="id">Id del usuario</param>
        /// <returns>Retorna los roles</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "{id}/roles", Method = "GET")]
        Task<UserRolesQuery.Response> GetRoles(string id);

        /// <summary>
        /// Lista los usuarios
        /// </summary>
        /// <param name="request">Información de la consulta</param>
        /// <returns>Lista de usuarios</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "Search", Method = "POST")]
        Task<UserListQuery.Response> List(UserListQuery.Request request);

        /// <summary>
        /// Actualiza el usuario
        /// </summary>
        /// <param name="id">Id del usuario</param>
        /// <param name="request">Información actualizada</param>
        /// <returns>Información de la solicitud</returns>
        [OperationContract]
        [WebInvoke(UriTemplate = "{id}", Method = "PUT")]
        Task<bool> Update(string id, UpdateUserCommand.Request request);
    }
}
