namespace Renlaza.Configuration.Identity.AuthProvider.Commands
{
    using Renlaza.Common.Entities;
    using Renlaza.Common.Exceptions;
    using Renlaza.Common.Interfaces;
    using MediatR;
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Contiene la información del comando para establecer el proveedor de autenticación por defecto.
    /// </summary>
    public static class SetDefaultProviderCommand
    {
        /// <summary>
        /// Controla el proceso de establecer el proveedor por defecto.
        /// </summary>
        public class Handler : IAsyncRequestHandler<Request>
        {
            /// <summary>
            /// Interfaz que hace referencia al modulo de settings.
            /// </summary>
            private readonly ISetting SettingModule;

            /// <summary>
            /// Inicializa los recursos utilizados por la clase <see cref="Handler"/>.
            /// </summary>
            /// <param name="setting">Modulo con la lógica relacionada a los settings.</param>
            public Handler(ISetting setting)
            {
                this.SettingModule = setting;
            }

            /// <summary>
            /// Procesa la solicitud.
            /// </summary>
            /// <param name="message">Mensaje que contiene los datos de la solicitud.</param>
            /// <returns>Tarea del proceso.</returns>
            public async Task Handle(Request message)
            {
                // This writes the key that GetDefaultProviderCommand reads, under the same AML
                // code. Once stored, it takes precedence over the first-ActiveDirectory fallback.
                // Callers must pass the id of an existing provider. Errors are not caught here, so
                // they reach the sender, such as CreateProviderCommand's catch.
                await Task.Run(() => this.SettingModule.SetValue("DefaultAuthProvider", ApplicationCode.AML, message.ProviderId));
            }
        }

        /// <summary>
        /// Contiene la información de la solicitud.
        /// </summary>
        public class Request : IRequest
        {
            /// <summary>
            /// Obtiene o establece el id del proveedor.
            /// </summary>
            public int ProviderId { get; set; }
        }
    }
}
