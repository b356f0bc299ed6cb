namespace Renlaza.Configuration.Identity.Authentication.Commands
{
    using MediatR;
    using System;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;
    using Web = Common.Web;

    /// <summary>
    /// Comando para cerrar una sesión
    /// </summary>
    public static class CloseSessionCommand
    {
        /// <summary>
        /// Manejador del comando
        /// </summary>
        public class Handler : IAsyncRequestHandler<Request, bool>
        {
            /// <summary>
            /// Gestiona la solicitud de cierre de sesión
            /// </summary>
            /// <param name="message">Datos de la solicitud</param>
            /// <returns>Información de la respuesta</returns>
            public async Task<bool> Handle(Request message)
            {
                // If CommandExceptionHandler.Handle returns instead of throwing, a failed close is
                // swallowed here.
                try
                {
                    // Se ejecuta el cierre
                    Web.Controller.Authentication.CloseSession(message.Redirect);
                }
                catch (Exception ex)
                {
                    Common.Exceptions.CommandExceptionHandler.Handle(message, ex);
                }

                // True is returned whether or not the close succeeded, so callers cannot use the
                // result to detect a failure.
                return true;
            }
        }

        /// <summary>
        /// Datos de la Request
        /// </summary>
        [DataContract]
        public class Request : IRequest<bool>
        {
            /// <summary>
            /// Gets or sets a value indicating whether [redirect].
            /// </summary>
            /// <value>
            ///   <c>true</c> if [redirect]; otherwise, <c>false</c>.
            /// </value>
            [DataMember(Name = "redirect")]
            public bool Redirect { get; set; }
        }
    }
}
