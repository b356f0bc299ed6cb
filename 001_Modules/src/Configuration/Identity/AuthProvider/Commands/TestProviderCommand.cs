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
    /// Contiene la información del comando para probar la conexión a un servidor LDAP.
    /// </summary>
    public static class TestProviderCommand
    {
        /// <summary>
        /// Controla el proceso de probar la conexión.
        /// </summary>
        public class Handler : IAsyncRequestHandler<Request, bool>
        {
            /// <summary>
            /// Interfaz que hace referencia al modulo de configuraciones LDAP.
            /// </summary>
            private readonly ILdapConfiguration LdapConfiguration;

            /// <summary>
            /// Interfaz que hace referencia al modulo del importador de usuarios.
            /// </summary>
            private readonly IUserImporter UserImporter;

            /// <summary>
            /// Inicializa los recursos utilizados por la clase <see cref="Handler"/>.
            /// </summary>
            /// <param name="ldapConfiguration">Modulo con la lógica relacionada a las ldapConfigurations.</param>
            /// <param name="userImporter">Modulo con la lógica relacionada a la importación de usuarios.</param>
            public Handler(ILdapConfiguration ldapConfiguration, IUserImporter userImporter)
            {
                this.LdapConfiguration = ldapConfiguration;
                this.UserImporter = userImporter;
            }

            /// <summary>
            /// Procesa la solicitud.
            /// </summary>
            /// <param name="message">Mensaje que contiene los datos de la solicitud.</param>
            /// <returns>Respuesta de la solicitud.</returns>
            public async Task<bool> Handle(Request message)
            {
                var result = false;

                try
                {
                    // The type is forced the same way as on creation, so the test uses the
                    // provider as it would be saved.
                    message.Type = AuthenticationType.ActiveDirectory.ToString();
                    var provider = message.ConvertProvider();
                    // The stored configuration, if any, is the base for Convert. For a provider
                    // with no stored row, null is passed, as on creation.
                    var dbConfig = await Task.Run(() => this.LdapConfiguration.GetConfig(provider.Id).FirstOrDefault());
                    var config = message.Convert(dbConfig);

                    // The result stays false when an exception is handled instead of rethrown, so
                    // false can mean either a failed test or an error.
                    result = await Task.Run(() => this.UserImporter.TestConfig(provider, config));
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
        public class Request : LdapProviderModel, IRequest<bool>
        {
        }
    }
}
