namespace Renlaza.Configuration.Identity.Users.Queries
{
    using Renlaza.Common.Entities;
    using Renlaza.Common.Exceptions;
    using Renlaza.Common.Interfaces;
    using Renlaza.Common.Util.Expressions;
    using Renlaza.Configuration.Identity.Users.Models;
    using MediatR;
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Contiene la información de la query para listar los roles de un usuario.
    /// </summary>
    public static class UserRolesQuery
    {
        /// <summary>
        /// Controla el proceso de listar los roles de un usuario.
        /// </summary>
        public class Handler : IAsyncRequestHandler<Request, Response>
        {
            /// <summary>
            /// Interfaz que hace referencia al modulo de roles.
            /// </summary>
            private readonly IRole RoleModule;

            /// <summary>
            /// Inicializa los recursos utilizados por la clase <see cref="Handler"/>.
            /// </summary>
            /// <param name="roleModule">Modulo con la lógica relacionada a los roles.</param>
            public Handler(IRole roleModule)
            {
                this.RoleModule = roleModule;
            }

            /// <summary>
            /// Procesa la solicitud.
            /// </summary>
            /// <param name="message">Mensaje que contiene los datos de la solicitud.</param>
            /// <returns>Respuesta de la solicitud.</returns>
            public async Task<Response> Handle(Request message)
            {
                var response = new Response();

                try
                {
                    // The user's roles are fetched in name order and then narrowed to AML in
                    // memory.
                    var roles = await Task.Run(() => this.RoleModule.GetByUser(message.UserId, null, new PaginationInfo() { ColumnOrder = "Name" }));
                    response.Data = roles.Data.Where(x => x.AppCode == ApplicationCode.AML).Select(UserRoleModel.Convert).ToList();
                    // Count is recounted after the AML filter. For example, a user with 5 roles, 2
                    // of them from another application, gets Count 3.
                    response.Count = response.Data.Count;
                }
                catch (Exception ex)
                {
                    CommandExceptionHandler.Handle(message, ex);
                }

                return response;
            }
        }

        /// <summary>
        /// Contiene la información de la solicitud.
        /// </summary>
        public class Request : IRequest<Response>
        {
            /// <summary>
            /// Obtiene o establece el id del usuario.
            /// </summary>
            public int UserId { get; set; }
        }

        /// <summary>
        /// Contiene la información de la respuesta.
        /// </summary>
        public class Response : ListDataInfo<UserRoleModel>
        {
        }
    }
}
