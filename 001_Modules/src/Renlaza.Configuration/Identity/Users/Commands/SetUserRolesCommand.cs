namespace Renlaza.Configuration.Identity.Users.Commands
{
    using Renlaza.Common.Entities;
    using Renlaza.Common.Exceptions;
    using Renlaza.Common.Interfaces;
    using Renlaza.Common.Util.Expressions;
    using Renlaza.Configuration.Identity.Users.Models;
    using MediatR;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Contiene la información del comando para agregar o eliminar roles de un usuario.
    /// </summary>
    public static class SetUserRolesCommand
    {
        /// <summary>
        /// Controla el proceso de asignar o eliminar roles.
        /// </summary>
        public class Handler : IAsyncRequestHandler<Request>
        {
            /// <summary>
            /// Interfaz que hace referencia al modulo de permisos.
            /// </summary>
            private readonly IPermission PermissionModule;

            /// <summary>
            /// Interfaz que hace referencia al modulo de roles.
            /// </summary>
            private readonly IRole RoleModule;

            /// <summary>
            /// Inicializa los recursos utilizados por la clase <see cref="Handler"/>.
            /// </summary>
            /// <param name="permissionModule">Modulo con la lógica relacionada a los permisos.</param>
            /// <param name="roleModule">Modulo con la lógica relacionada a los roles.</param>
            public Handler(IPermission permissionModule, IRole roleModule)
            {
                this.PermissionModule = permissionModule;
                this.RoleModule = roleModule;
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
                    // Roles are applied concurrently with no set order. If the same role is listed
                    // twice with different IsChecked values, the outcome depends on timing.
                    // Parallel.ForEach collects failures into an AggregateException, and that is
                    // what reaches the handler. A null Roles list throws before any role is
                    // applied.
                    await Task.Run(() => Parallel.ForEach(message.Roles, role => this.SetUserRole(message.UserId, role)));
                }
                catch (Exception ex)
                {
                    CommandExceptionHandler.Handle(message, ex);
                }
            }

            /// <summary>
            /// Obtiene un rol por el nombre.
            /// </summary>
            /// <param name="name">Nombre del rol.</param>
            /// <returns>El rol encontrado.</returns>
            private RoleInfo GetRoleByName(string name)
            {
                // The lookup is by exact name and is not limited to AML roles, unlike the role
                // queries. If names repeat, the first one in name order is used.
                var result = this.RoleModule.Search(new SearchExpression<RoleInfo>
                {
                    ColumnOrder = "name",
                    Expression = x => x.Name == name
                });

                return result.Data.FirstOrDefault();
            }

            /// <summary>
            /// Establece o elimina el rol del usuario.
            /// </summary>
            /// <param name="userId">Id del usuario.</param>
            /// <param name="role">Rol a establecer o eliminar.</param>
            private void SetUserRole(int userId, UserRoleModel role)
            {
                var dbRole = this.GetRoleByName(role.Name);
                // Unknown role names are skipped without error.
                if (dbRole != null)
                {
                    var accessInfo = new RoleAccessInfo
                    {
                        UserId = userId,
                        RoleId = dbRole.Id
                    };

                    // Checked roles are granted and unchecked ones are revoked. Every listed role
                    // is applied either way, so the list should only hold roles the caller means
                    // to change.
                    if (role.IsChecked)
                    {
                        this.PermissionModule.AddAccess(accessInfo);
                    }
                    else
                    {
                        this.PermissionModule.RemoveAccess(accessInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Contiene la información de la solicitud.
        /// </summary>
        public class Request : IRequest
        {
            /// <summary>
            /// Obtiene o establece los roles a asignar o eliminar.
            /// </summary>
            public List<UserRoleModel> Roles { get; set; }

            /// <summary>
            /// Obtiene o establece el id del usuario.
            /// </summary>
            public int UserId { get; set; }
        }
    }
}
