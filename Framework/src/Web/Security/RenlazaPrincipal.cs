using System;
using System.Collections.Generic;
using System.Threading;
using Renlaza.Common.Entities;

namespace Renlaza.Common.Security
{
    /// <summary>
    /// Usuario que inició la sesión o que hace la petición en curso, con sus roles y permisos.
    /// </summary>
    public class RenlazaPrincipal
    {
        private static readonly AsyncLocal<RenlazaPrincipal> CurrentPrincipal = new AsyncLocal<RenlazaPrincipal>();

        public RenlazaPrincipal(RenlazaIdentity identity, List<RoleInfo> roles, List<PermissionInfo> permissions, DateTime expiration)
        {
            RenlazaIdentity = identity;
            Roles = roles ?? new List<RoleInfo>();
            Permissions = permissions ?? new List<PermissionInfo>();
            Expiration = expiration;
        }

        /// <summary>
        /// Usuario del flujo de ejecución en curso (la petición); nulo sin sesión.
        /// </summary>
        public static RenlazaPrincipal Current
        {
            get { return CurrentPrincipal.Value; }
            internal set { CurrentPrincipal.Value = value; }
        }

        public RenlazaIdentity RenlazaIdentity { get; }

        public List<RoleInfo> Roles { get; }

        public List<PermissionInfo> Permissions { get; }

        /// <summary>
        /// Fin de la sesión (UTC).
        /// </summary>
        public DateTime Expiration { get; }

        /// <summary>
        /// Token con que llegó la petición; nulo en la que inicia la sesión.
        /// </summary>
        internal string Token { get; set; }
    }

    /// <summary>
    /// Identidad del usuario de la sesión.
    /// </summary>
    public class RenlazaIdentity
    {
        public RenlazaIdentity(string name, string fullName)
        {
            Name = name;
            FullName = fullName;
        }

        /// <summary>
        /// Identidad del usuario del flujo de ejecución en curso; nula sin sesión.
        /// </summary>
        public static RenlazaIdentity Current => RenlazaPrincipal.Current?.RenlazaIdentity;

        /// <summary>
        /// Nombre de usuario.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Nombre completo.
        /// </summary>
        public string FullName { get; }
    }
}
