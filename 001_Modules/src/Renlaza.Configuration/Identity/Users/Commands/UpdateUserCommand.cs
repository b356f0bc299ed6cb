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
    /// Contiene la información del comando para actualizar un usuario.
    /// </summary>
    public static class UpdateUserCommand
    {
        /// <summary>
        /// Controla el proceso de actualizar usuarios.
        /// </summary>
        public class Handler : IAsyncRequestHandler<Request>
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
            /// <returns>Tarea del proceso.</returns>
            public async Task Handle(Request message)
            {
                try
                {
                    // Validation runs before the user is loaded, so an invalid request touches
                    // nothing.
                    Validator.Validate(message);
                    var user = this.UserModule.Get(message.Id);

                    // Only local users are edited. A user with an LDAP guid is left unchanged, and
                    // so is an unknown id, both without error.
                    if (user != null && string.IsNullOrEmpty(user.GuidLDAP))
                    {
                        // Only these five fields are copied, and every other stored field keeps
                        // its value. FullName maps to Name and Phone maps to Phone1.
                        user.UserName = message.UserName;
                        user.Email = message.Email;
                        user.Name = message.FullName;
                        user.Phone1 = message.Phone;
                        user.IsActive = message.IsActive;

                        // The password travels separately from the user entity, in the same way as
                        // on creation.
                        await Task.Run(() => this.UserModule.Update(user, message.Password));
                    }
                }
                catch (Exception ex)
                {
                    CommandExceptionHandler.Handle(message, ex);
                }
            }
        }

        /// <summary>
        /// Contiene la información de la solicitud.
        /// </summary>
        [DataContract]
        public class Request : UserModel, IRequest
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
