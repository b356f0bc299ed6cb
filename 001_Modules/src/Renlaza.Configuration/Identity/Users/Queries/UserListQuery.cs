namespace Renlaza.Configuration.Identity.Users.Queries
{
    using Renlaza.Common.Entities;
    using Renlaza.Common.Exceptions;
    using Renlaza.Common.Interfaces;
    using Renlaza.Common.Util;
    using Renlaza.Common.Util.Expressions;
    using Renlaza.Configuration.Identity.Users.Models;
    using MediatR;
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Contiene la información de la query para listar los usuarios.
    /// </summary>
    public static class UserListQuery
    {
        /// <summary>
        /// Controla el proceso de listar usuarios.
        /// </summary>
        public class Handler : IAsyncRequestHandler<Request, Response>
        {
            /// <summary>
            /// Interfaz que hace referencia al modulo de usuarios.
            /// </summary>
            private readonly IUser UserModule;

            /// <summary>
            /// Inicializa los recursos utilizados por la clase <see cref="Handler"/>.
            /// </summary>
            /// <param name="userModule">Modulo con la lógica relacionada a los usuarios.</param>
            public Handler(IUser userModule)
            {
                this.UserModule = userModule;
            }

            /// <summary>
            /// Procesa la solicitud.
            /// </summary>
            /// <param name="message">Mensaje que contiene los datos de la solicitud.</param>
            /// <returns>Respuesta de la solicitud.</returns>
            public async Task<Response> Handle(Request message)
            {
                // The response stays null when validation or the search fails and the handler does
                // not rethrow.
                Response response = null;

                try
                {
                    // Validation runs before the search, so the paging values below come from a
                    // request that has passed its checks.
                    Validator.Validate(message);
                    // Paging and sorting come straight from the request. Built-in users are always
                    // excluded, even with no term. A term matches the name, the user name or the
                    // email.
                    var result = await Task.Run(() => this.UserModule.Search(new SearchExpression<UserInfo>
                    {
                        ColumnOrder = message.ColumnOrder,
                        PageSize = message.PageSize,
                        SortDirection = message.SortDirection,
                        StartIndex = message.StartIndex,
                        Expression = x => !x.IsBuiltin && (string.IsNullOrEmpty(message.Search) || x.Name.Contains(message.Search) || x.UserName.Contains(message.Search) || x.Email.Contains(message.Search))
                    }));

                    response = new Response
                    {
                        Count = result.Count,
                        Data = result.Data.ConvertAll(UserModel.Convert)
                    };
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
        public class Request : BasicSearchInfo, IRequest<Response>
        {
        }

        /// <summary>
        /// Contiene la información de la respuesta.
        /// </summary>
        public class Response : ListDataInfo<UserModel>
        {
        }
    }
}
