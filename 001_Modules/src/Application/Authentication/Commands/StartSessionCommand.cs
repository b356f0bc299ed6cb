namespace Renlaza.Configuration.Identity.Authentication.Commands
{
    using Authentication.Queries;
    using MediatR;
    using System;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;
    using Web = Common.Web;

    /// <summary>
    /// Comando para el inicio de sesión
    /// </summary>
    public static class StartSessionCommand
    {
        /// <summary>
        /// Manejador del comando
        /// </summary>
        public class Handler : IAsyncRequestHandler<Request, string>
        {
            private readonly IMediator Mediator;

            /// <summary>
            /// Initializes a new instance of the <see cref="Handler"/> class.
            /// </summary>
            /// <param name="mediator">The mediator.</param>
            public Handler(IMediator mediator)
            {
                this.Mediator = mediator;
            }

            /// <summary>
            /// Gestiona la solicitud del inicio de sesión
            /// </summary>
            /// <param name="message">Datos de la solicitud</param>
            /// <returns>Información de la respuesta</returns>
            public async Task<string> Handle(Request message)
            {
                // Stays null when starting the session or getting the token fails and the
                // exception handler returns.
                string result = null;

                try
                {
                    // Inicio de sesión
                    // Se ejecuta el inicio
                    Web.Controller.Authentication.StartSession(
                        message.UserName,
                        message.Password,
                        message.ProviderId,
                        false);

                    // Must run after StartSession, because GetTokenQuery builds the token from
                    // RenlazaPrincipal.Current.
                    result = await Mediator.Send(new GetTokenQuery.Request());
                }
                catch (Exception ex)
                {
                    // A null message already threw on message.UserName, and this guard keeps the
                    // catch from throwing again.
                    if (message != null)
                    {
                        // The password is masked before the request goes to the exception handler,
                        // so the plain text is not carried with the error. This changes the
                        // caller's request object.
                        message.Password = "******";
                    }
                    Common.Exceptions.CommandExceptionHandler.Handle(message, ex);
                }

                return result;
            }
        }

        /// <summary>
        /// Datos para la solicitud
        /// </summary>
        [DataContract]
        public class Request : IRequest<string>
        {
            /// <summary>
            /// Gets or sets the password.
            /// </summary>
            /// <value>
            /// The password.
            /// </value>
            [DataMember(Name = "password")]
            public string Password { get; set; }

            /// <summary>
            /// Gets or sets the provider identifier.
            /// </summary>
            /// <value>
            /// The provider identifier.
            /// </value>
            [DataMember(Name = "provider")]
            public int ProviderId { get; set; }

            /// <summary>
            /// Gets or sets the name of the user.
            /// </summary>
            /// <value>
            /// The name of the user.
            /// </value>
            [DataMember(Name = "userName")]
            public string UserName { get; set; }
        }
    }
}
