namespace Renlaza.Configuration.Identity.Authentication.Queries
{
    using Common.Extensions;
    using Common.Interfaces;
    using MediatR;
    using System;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;

    /// <summary>
    /// Obtiene los proveedores de autenticación implementados.
    /// </summary>
    public static class GetProvidersQuery
    {
        /// <summary>
        /// Manejador de la consulta.
        /// </summary>
        public class Handler : IAsyncRequestHandler<Request, Response>
        {
            /// <summary>
            /// Gets or sets the provider module.
            /// </summary>
            /// <value>
            /// The provider module.
            /// </value>
            private readonly IAuthProvider ProviderModule;

            /// <summary>
            /// Gets or sets the setting module.
            /// </summary>
            /// <value>
            /// The setting module.
            /// </value>
            private readonly ISetting SettingModule;

            /// <summary>
            /// Initializes a new instance of the <see cref="Handler"/> class.
            /// </summary>
            /// <param name="providerModule">The provider module.</param>
            /// <param name="settingModule">The setting module.</param>
            public Handler(IAuthProvider providerModule, ISetting settingModule)
            {
                this.ProviderModule = providerModule;
                this.SettingModule = settingModule;
            }

            /// <summary>
            /// Gestiona la obtención de los proveedores.
            /// </summary>
            /// <param name="message">Objeto con la información de la solicitud.</param>
            /// <returns>Retorna el objeto resultado de la solicitud.</returns>
            public async Task<Response> Handle(Request message)
            {
                // Created before the try, so the caller gets an empty list rather than null when
                // loading fails and the handler returns.
                Response response = new Response();
                try
                {
                    // Providers and the default setting are read in parallel.
                    Task<System.Collections.Generic.List<Common.Entities.AuthProviderInfo>> providersTask = Task.Run(() =>
                    {
                        return this.ProviderModule.Get(false);
                    });
                    Task<int?> defaultProviderTask = Task.Run(() =>
                    {
                        // Null when the setting is absent, and then no provider is flagged as
                        // default.
                        return this.SettingModule.GetValue<int?>("DefaultAuthProvider");
                    });
                    // This blocks the thread instead of awaiting. A fault in either task surfaces
                    // as an AggregateException that the catch handles.
                    Task.WaitAll(providersTask, defaultProviderTask);

                    var providers = providersTask.Result;
                    var defaultProvider = defaultProviderTask.Result;

                    response.AddRange(providers.Select(x => new ResponseInfo { Id = x.Id, Name = x.Name }).ToList());
                    if (defaultProvider != null)
                    {
                        // If the default id is not among the providers, none is flagged. With
                        // duplicate ids, only the first match is flagged.
                        var providerById = response.FirstOrDefault(x => x.Id == defaultProvider.Value);
                        if (providerById != null)
                        {
                            providerById.IsDefault = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Common.Exceptions.CommandExceptionHandler.Handle(message, ex);
                }

                return response;
            }
        }

        /// <summary>
        /// Request message.
        /// </summary>
        public class Request : IRequest<Response>
        {
        }

        /// <summary>
        /// Response data.
        /// </summary>
        public class Response : System.Collections.Generic.List<ResponseInfo>
        {
        }

        /// <summary>
        /// ResponseInfo
        /// </summary>
        [DataContract]
        public class ResponseInfo
        {
            /// <summary>
            /// Id del proveedor.
            /// </summary>
            [DataMember(Name = "id")]
            public int Id { get; set; }

            /// <summary>
            /// Indica si el proveedor es el por defecto.
            /// </summary>
            [DataMember(Name = "isDefault")]
            public bool IsDefault { get; set; }

            /// <summary>
            /// Nombre del proveedor.
            /// </summary>
            [DataMember(Name = "name")]
            public string Name { get; set; }
        }
    }
}
