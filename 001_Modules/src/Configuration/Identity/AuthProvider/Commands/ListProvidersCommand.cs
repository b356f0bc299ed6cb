namespace Renlaza.Configuration.Identity.AuthProvider.Commands
{
    using Renlaza.Common.Entities;
    using Renlaza.Common.Exceptions;
    using Renlaza.Common.Interfaces;
    using Renlaza.Common.Util.Expressions;
    using MediatR;
    using System;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;

    /// <summary>
    /// Contiene la información del comando para listar los proveedores de autenticación.
    /// </summary>
    public static class ListProvidersCommand
    {
        /// <summary>
        /// Controla el proceso de listar proveedores.
        /// </summary>
        public class Handler : IAsyncRequestHandler<Request, Response>
        {
            /// <summary>
            /// Interfaz que hace referencia al modulo de proveedores.
            /// </summary>
            private readonly IAuthProvider AuthProvider;

            /// <summary>
            /// Inicializa los recursos utilizados por la clase <see cref="Handler"/>.
            /// </summary>
            /// <param name="authProvider">Modulo con la lógica relacionada a los proveedores de autenticación.</param>
            public Handler(IAuthProvider authProvider)
            {
                this.AuthProvider = authProvider;
            }

            /// <summary>
            /// Procesa la solicitud.
            /// </summary>
            /// <param name="message">Mensaje que contiene los datos de la solicitud.</param>
            /// <returns>Respuesta de la solicitud.</returns>
            public async Task<Response> Handle(Request message)
            {
                // An empty or null term matches every provider. Otherwise a provider matches when
                // its name or its server contains the term.
                var word = message.Search;
                var search = new SearchExpression<AuthProviderInfo>
                {
                    Expression = x => string.IsNullOrEmpty(word) || x.Name.Contains(word) || x.Server.Contains(word),
                    ColumnOrder = "Name"
                };
                // Copy runs after the initializer, so any value it assigns from the request
                // replaces the defaults above, including the Name ordering.
                search.Copy(message);

                var result = await Task.Run(() => this.AuthProvider.Search(search));

                // Count is taken from the search result as it is, not recounted from the converted
                // page. There is no try/catch, so search errors reach the sender.
                return new Response
                {
                    Count = result.Count,
                    Data = result.Data.Select(x => ResponseInfo.Convert(x)).ToList()
                };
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
        public class Response : ListDataInfo<ResponseInfo>
        {
        }

        /// <summary>
        /// Contiene la información de la respuesta.
        /// </summary>
        [DataContract]
        public class ResponseInfo
        {
            /// <summary>
            /// Obtiene o establece el id del proveedor.
            /// </summary>
            [DataMember(Name = "id")]
            public int Id { get; set; }

            /// <summary>
            /// Obtiene o establece el name del proveedor.
            /// </summary>
            [DataMember(Name = "name")]
            public string Name { get; set; }

            /// <summary>
            /// Obtiene o establece el server del proveedor.
            /// </summary>
            [DataMember(Name = "server")]
            public string Server { get; set; }

            /// <summary>
            /// Obtiene o establece el type del proveedor.
            /// </summary>
            [DataMember(Name = "type")]
            public string Type { get; set; }

            /// <summary>
            /// Convierte el DTO en un modelo.
            /// </summary>
            /// <param name="item">Elemento a convertir.</param>
            /// <returns>Modelo convertido.</returns>
            public static ResponseInfo Convert(AuthProviderInfo item)
            {
                // Type is the enum name as text, for example "ActiveDirectory". The item must not
                // be null.
                return new ResponseInfo
                {
                    Id = item.Id,
                    Name = item.Name,
                    Server = item.Server,
                    Type = item.AuthType.ToString()
                };
            }
        }
    }
}
