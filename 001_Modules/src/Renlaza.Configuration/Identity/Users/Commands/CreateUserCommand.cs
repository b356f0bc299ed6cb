namespace Renlaza.Configuration.Identity.Users.Commands
{
    using Renlaza.Common.Entities;
    using Renlaza.Common.Exceptions;
    using Renlaza.Common.Interfaces;
    using Renlaza.Common.Util;
    using Renlaza.Configuration.Identity.Users.Models;
    using MediatR;
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;

    /// <summary>
    /// Contiene la información del comando para crear un usuario.
    /// </summary>
    public static class CreateUserCommand
    {
        /// <summary>
        /// Controla el proceso de crear usuarios.
        /// </summary>
        public class Handler : IAsyncRequestHandler<Request, int>
        {
            /// <summary>
            /// Interfaz que hace referencia al modulo de usuarios.
            /// </summary>
            private readonly IUser UserModule;

            /// <summary>
            /// Inicializa los recursos utilizados por la clase <see cref="Handler"/>.
            /// </summary>
            /// <param name="userModule">Modulo con la lógica relacionada a los usuarios.</param>
            public Handler(IUser userModule)
            {
                this.UserModule = userModule;
            }

            /// <summary>
            /// Procesa la solicitud.
            /// </summary>
            /// <param name="message">Mensaje que contiene los datos de la solicitud.</param>
            /// <returns>Id del usuario creado.</returns>
            public async Task<int> Handle(Request message)
            {
                var result = 0;

                try
                {
                    // Validation runs before any write, so an invalid request creates nothing.
                    Validator.Validate(message);
                    // New users are always created active, whatever IsActive the request carried.
                    message.IsActive = true;
                    // The password is passed separately from the converted model. The new user's
                    // Id is returned, and 0 is returned if a failure is handled without
                    // rethrowing.
                    result = (await Task.Run(() => this.UserModule.Create(message.Convert(), message.Password))).Id;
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
        [DataContract]
        public class Request : UserModel, IRequest<int>
        {
            /// <summary>
            /// Obtiene o establece el password del usuario.
            /// </summary>
            [DataMember(Name = "password")]
            public string Password { get; set; }

            /// <summary>
            /// Obtiene o establece los roles del usuario.
            /// </summary>
            [DataMember(Name = "roles")]
            public List<UserRoleModel> Roles { get; set; }
        }
    }
}
