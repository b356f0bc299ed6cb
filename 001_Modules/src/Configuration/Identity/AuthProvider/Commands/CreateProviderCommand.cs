namespace Renlaza.Configuration.Identity.AuthProvider.Commands
{
    using Renlaza.Common.Entities;
    using Renlaza.Common.Exceptions;
    using Renlaza.Common.Interfaces;
    using Renlaza.Configuration.Identity.AuthProvider.Models;
    using MediatR;
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Contiene la información del comando para crear un proveedor de autenticación LDAP.
    /// </summary>
    public static class CreateProviderCommand
    {
        /// <summary>
        /// Controla el proceso de crear proveedores.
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
            /// Mediador que se usa para enviar datos.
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
            /// <param name="mediator">Mediador que se usa para enviar datos.</param>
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
                Response response = null;

                try
                {
                    // The type is forced to ActiveDirectory whatever the caller sent, so every
                    // provider created here is LDAP-typed. The fallback in
                    // GetDefaultProviderCommand only looks for this type.
                    message.Type = AuthenticationType.ActiveDirectory.ToString();
                    var provider = message.ConvertProvider();

                    // The provider is saved first because its generated Id is needed for the
                    // schedule name, the configuration link and the default setting.
                    provider = await Task.Run(() => this.AuthProviderModule.Create(provider));

                    ScheduleInfo schedule = null;
                    // A schedule is optional. Without one, the configuration is stored with a null
                    // ScheduleId.
                    if (message.Scheduler != null)
                    {
                        schedule = message.Scheduler.Convert();
                        schedule.TaskId = 1;
                        // For example, provider Id 7 gives the schedule name "LDAP SYNC 7".
                        schedule.Name = $"LDAP SYNC {provider.Id}";

                        schedule = await Task.Run(() => this.ScheduleModule.Create(schedule));
                    }

                    // Passing null builds the configuration from the request alone.
                    // TestProviderCommand passes the stored row instead.
                    var config = message.Convert(null);
                    config.ScheduleId = schedule?.Id;
                    config.LdapId = provider.Id;

                    await Task.Run(() => this.LdapConfigurationModule.Create(config));

                    // This must run after creation because the setting stores the new provider's
                    // Id.
                    if (message.IsDefaultProvider)
                    {
                        await this.Mediator.Send(new SetDefaultProviderCommand.Request { ProviderId = provider.Id });
                    }

                    // The response is built only after every step succeeded. A handled failure
                    // leaves it null.
                    response = new Response();
                    response.Convert(provider, config, schedule, message.IsDefaultProvider);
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
        public class Request : LdapProviderModel, IRequest<Response>
        {
        }

        /// <summary>
        /// Contiene la información de la respuesta.
        /// </summary>
        public class Response : LdapProviderModel
        {
        }
    }
}
