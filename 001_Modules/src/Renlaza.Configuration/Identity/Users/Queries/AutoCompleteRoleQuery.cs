namespace Renlaza.Configuration.Identity.Users.Queries
{
    using Renlaza.Common.Entities;
    using Renlaza.Common.Exceptions;
    using Renlaza.Common.Interfaces;
    using Renlaza.Common.Util.Expressions;
    using Renlaza.MultiTenant.Entities;
    using MediatR;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Contiene la información de la query para autocompletar roles.
    /// </summary>
    public static class AutoCompleteRolesQuery
    {
        /// <summary>
        /// Controla el proceso de autocompletar roles.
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
                // The list is created before the try, so a handled failure returns an empty list,
                // not null.
                var response = new Response();

                try
                {
                    // At most 10 suggestions are returned, ordered by name, and only AML roles are
                    // included. An empty term returns the first 10 AML roles.
                    var search = new SearchExpression<RoleInfo>
                    {
                        ColumnOrder = "Name",
                        PageSize = 10,
                        Expression = x => x.AppCode == ApplicationCode.AML && (string.IsNullOrEmpty(message.Search) || x.Name.Contains(message.Search))
                    };

                    var result = await Task.Run(() => this.RoleModule.Search(search));
                    // The key is the role id as text, for example id 12 becomes "12", and the
                    // value is the role name.
                    response.AddRange(result.Data.Select(x => new KeyValuePairDto { Key = x.Id.ToString(), Value = x.Name }));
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
            /// Obtiene o establece la cadena de busqueda de los roles.
            /// </summary>
            public string Search { get; set; }
        }

        /// <summary>
        /// Contiene la información de la respuesta.
        /// </summary>
        public class Response : List<KeyValuePairDto>
        {
        }
    }
}
