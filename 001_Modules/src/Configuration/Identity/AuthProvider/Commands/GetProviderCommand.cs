namespace Renlaza.Configuration.Identity.AuthProvider.Commands
{
    using Renlaza.Common.Entities;
    using Renlaza.Common.Exceptions;
    using Renlaza.Common.Interfaces;
    using Renlaza.Configuration.Identity.AuthProvider.Models;
    using MediatR;
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Contiene la información del comando para obtener un proveedor de autenticación.
    /// </summary>
    public static class GetProviderCommand
    {
        /// <summary>
        /// Controla el proceso de obtener proveedores.
        /// </summary>
        public class Handler : IAsyncRequestHandler<Request, Response>
        {
            /// <summary>
            /// Interfaz que hace referencia al modulo de ProviderAuths.
            /// </summary>
            private readonly IAuthProvider AuthProviderModule;

            /// <summary>
            /// Interfaz que hace referencia al modulo de dominios.
            /// </summary>
            private readonly ILdapConfiguration LdapConfigurationModule;

            /// <summary>
            /// Mediador que envia mensajes a los processos.
            /// </summary>
            private readonly IMediator Mediator;

            /// <summary>
            /// Interfaz que hace referencia al modulo de programacion.
            /// </summary>
            private readonly ISchedule ScheduleModule;

            /// <summary>
            /// Inicializa los recursos utilizados por la clase <see cref="Handler"/>.
            /// </summary>
            /// <param name="authProviderModule">Modulo con la lógica relacionada a las authenticaciones.</param>
            /// <param name="ldapConfigurationModule">Modulo con la lógica relacionada a los dominios.</param>
            /// <param name="mediator">Mediador que envia mensajes a los processos.</param>
            /// <param name="scheduleModule">Modulo con la lógica relacionada a las programaciones.</param>
            public Handler(IAuthProvider authProviderModule, ILdapConfiguration ldapConfigurationModule, IMediator mediator, ISchedule scheduleModule)
            {
                this.AuthProviderModule = authProviderModule;
                this.LdapConfigurationModule = ldapConfigurationModule;
                this.Mediator = mediator;
                this.ScheduleModule = scheduleModule;
            }

            /// <summary>
            /// Procesa la solicitud.
            /// </summary>
            /// <param name="message">Mensaje que contiene los datos de la solicitud.</param>
            /// <returns>Respuesta de la solicitud.</returns>
            public async Task<Response> Handle(Request message)
            {
                Response result = null;

                try
                {
                    // An unknown id leaves the result null instead of raising an error.
                    var provider = await Task.Run(() => this.AuthProviderModule.Get(message.ProviderId));

                    if (provider != null)
                    {
                        // Only the first configuration row for the provider is used. A provider
                        // with no row gets a null configuration and a null schedule, and both are
                        // passed to Convert as null.
                        var config = await Task.Run(() => this.LdapConfigurationModule.GetConfig(provider.Id).FirstOrDefault());
                        ScheduleInfo schedule = null;

                        if (config != null)
                        {
                            // The schedule is loaded only when the configuration points to one.
                            if (config.ScheduleId.HasValue)
                            {
                                schedule = await Task.Run(() => this.ScheduleModule.Get(config.ScheduleId.Value));
                            }
                        }

                        // The default is resolved through the mediator, so the same fallback
                        // applies. A provider can show as default with no stored setting if it is
                        // the first ActiveDirectory provider by Id.
                        var defaultProviderId = await this.Mediator.Send(new GetDefaultProviderCommand.Request());
                        result = new Response();
                        // A null default means no provider is marked as default.
                        result.Convert(provider, config, schedule, defaultProviderId.HasValue && defaultProviderId.Value == provider.Id);
                    }
                }
                catch (Exception ex)
                {
                    CommandExceptionHandler.Handle(message, ex);
                }

                return result;
            }
        }

        /// <summary>
        /// Contiene la información de la solicitud.
        /// </summary>
        public class Request : IRequest<Response>
        {
            /// <summary>
            /// Obtiene o establece el id del proveedor.
            /// </summary>
            public int ProviderId { get; set; }
        }

        /// <summary>
        /// Contiene la información de la respuesta.
        /// </summary>
        public class Response : LdapProviderModel
        {
        }
    }
}
