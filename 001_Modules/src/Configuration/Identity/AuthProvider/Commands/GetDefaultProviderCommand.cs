namespace Renlaza.Configuration.Identity.AuthProvider.Commands
{
    using Renlaza.Common.Entities;
    using Renlaza.Common.Exceptions;
    using Renlaza.Common.Interfaces;
    using Renlaza.Common.Util.Expressions;
    using MediatR;
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Contiene la información del comando para obtener el proveedor de autenticación por defecto.
    /// </summary>
    public static class GetDefaultProviderCommand
    {
        /// <summary>
        /// Controla el proceso de obtener el proveedor por defecto.
        /// </summary>
        public class Handler : IAsyncRequestHandler<Request, int?>
        {
            /// <summary>
            /// Interfaz que hace referencia al modulo de ProviderAuths.
            /// </summary>
            private readonly IAuthProvider AuthProviderModule;

            /// <summary>
            /// Interfaz que hace referencia al modulo de settings.
            /// </summary>
            private readonly ISetting SettingModule;

            /// <summary>
            /// Inicializa los recursos utilizados por la clase <see cref="Handler"/>.
            /// </summary>
            /// <param name="settingModule">Modulo con la lógica relacionada a los settings.</param>
            /// <param name="authProviderModule">Modulo con la lógica relacionada a los proveedores de autenticación.</param>
            public Handler(ISetting settingModule, IAuthProvider authProviderModule)
            {
                this.SettingModule = settingModule;
                this.AuthProviderModule = authProviderModule;
            }

            /// <summary>
            /// Procesa la solicitud.
            /// </summary>
            /// <param name="message">Mensaje que contiene los datos de la solicitud.</param>
            /// <returns>Respuesta de la solicitud.</returns>
            public async Task<int?> Handle(Request message)
            {
                // A stored setting always wins. It is read under the same key and AML code that
                // SetDefaultProviderCommand writes.
                var providerId = await Task.Run(() => this.SettingModule.GetValue<int?>("DefaultAuthProvider", ApplicationCode.AML));
                // With no stored default, the first ActiveDirectory provider in Id order is used.
                // This fallback is not saved, so every call repeats the search until a default is
                // set.
                if (!providerId.HasValue)
                {
                    var provider = await Task.Run(() =>
                    {
                        var result = this.AuthProviderModule.Search(new SearchExpression<AuthProviderInfo>
                        {
                            ColumnOrder = "Id",
                            Expression = x => x.AuthType == AuthenticationType.ActiveDirectory
                        });

                        return result.Data.FirstOrDefault();
                    });

                    // If no ActiveDirectory provider exists either, null is returned, which means
                    // there is no default.
                    if (provider != null)
                    {
                        providerId = provider.Id;
                    }
                }

                // There is no try/catch here, so errors reach the sender, such as the catch in
                // GetProviderCommand.
                return providerId;
            }
        }

        /// <summary>
        /// Contiene la información de la solicitud.
        /// </summary>
        public class Request : IRequest<int?>
        {
        }
    }
}
