using System.DirectoryServices.Protocols;

namespace Renlaza.Common.Entities
{
    /// <summary>
    /// Tipos de proveedor de autenticación.
    /// </summary>
    public enum AuthenticationType
    {
        Local = 0,
        Standard = 1,
        ActiveDirectory = 2,
        LDAP = 3,
        CUSTOM = 4
    }

    /// <summary>
    /// Proveedor de autenticación (tabla AUTH_PROVIDER).
    /// </summary>
    public class AuthProviderInfo
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public AuthenticationType AuthType { get; set; }

        /// <summary>
        /// Servidor del directorio: ldap://servidor:puerto/base (la base es opcional).
        /// </summary>
        public string Server { get; set; }

        public bool Enabled { get; set; }

        public int? MaxInvalidPasswordAttempt { get; set; }

        /// <summary>
        /// Parámetros del directorio (proveedores ActiveDirectory).
        /// </summary>
        public LdapSettingInfo Settings { get; set; }

        /// <summary>
        /// Tipo de autenticación de <see cref="Settings"/> tal como se guarda; nulo sin parámetros.
        /// </summary>
        internal int? SettingsAuthType
        {
            get { return (int?)Settings?.AuthType; }
            set { Settings = value.HasValue ? new LdapSettingInfo { AuthType = (AuthType)value.Value } : null; }
        }
    }

    /// <summary>
    /// Parámetros de conexión a un directorio.
    /// </summary>
    public class LdapSettingInfo
    {
        public AuthType AuthType { get; set; }

        /// <summary>
        /// Servidor (el mismo de <see cref="AuthProviderInfo.Server"/>).
        /// </summary>
        public string ServerName { get; set; }
    }
}
