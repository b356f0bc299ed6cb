namespace Renlaza.Common.Entities
{
    /// <summary>
    /// Usuario de la plataforma (tabla USER): local, o importado de un proveedor LDAP.
    /// </summary>
    public class UserInfo
    {
        public int Id { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// Nombre completo.
        /// </summary>
        public string Name { get; set; }

        public string Email { get; set; }

        public string Phone1 { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// Usuario propio del sistema (no se lista).
        /// </summary>
        public bool IsBuiltin { get; set; }

        /// <summary>
        /// Identificador del usuario en el directorio LDAP; vacío para los usuarios locales.
        /// </summary>
        public string GuidLDAP { get; set; }

        /// <summary>
        /// Proveedor de autenticación del que se importó el usuario; nulo para los usuarios locales.
        /// </summary>
        public int? ProviderId { get; set; }

        /// <summary>
        /// Resumen de la contraseña (solo usuarios locales).
        /// </summary>
        internal string Password { get; set; }
    }

    /// <summary>
    /// Rol de una aplicación (tabla ROLE).
    /// </summary>
    public class RoleInfo
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsActive { get; set; }

        public ApplicationCode AppCode { get; set; }
    }

    /// <summary>
    /// Acceso de un usuario a un rol (tabla ROLE_ACCESS).
    /// </summary>
    public class RoleAccessInfo
    {
        public int UserId { get; set; }

        public int RoleId { get; set; }
    }

    /// <summary>
    /// Permiso que otorga un rol (tabla PERMISSION).
    /// </summary>
    public class PermissionInfo
    {
        public int Id { get; set; }

        public int RoleId { get; set; }

        public string Name { get; set; }
    }
}
