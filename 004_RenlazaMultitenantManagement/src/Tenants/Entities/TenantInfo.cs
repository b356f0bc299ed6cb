using Renlaza.Common.Data;
using Renlaza.Common.Entities;
using Renlaza.Common.Util;

namespace Renlaza.MultiTenant.Tenants
{
    /// <summary>
    /// Cliente (tenant) y los datos de conexión a su base de datos
    /// </summary>
    public class TenantInfo
    {
        public int Id { get; set; }

        public string Alias { get; set; }

        public string Name { get; set; }

        public string ContactName { get; set; }

        public string ContactPhone { get; set; }

        public string Email { get; set; }

        public string Description { get; set; }

        public TenantStatusCode Status { get; set; }

        /// <summary>
        /// Servidor de base de datos ("host" o "host:puerto")
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// Base de datos del cliente
        /// </summary>
        public string Schema { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// Nombre del proveedor de base de datos
        /// </summary>
        public string ProviderName { get; set; }

        /// <summary>
        /// Contraseña cifrada, como se guarda
        /// </summary>
        public string SecurePassword { get; set; }

        /// <summary>
        /// Versión de base de datos a la que se debe llevar el cliente
        /// </summary>
        public string DbTargetVersion { get; set; }

        /// <summary>
        /// Último error del despliegue de la base de datos
        /// </summary>
        public string DbError { get; set; }

        /// <summary>
        /// Configuración adicional de la conexión (propiedades de <see cref="ObjectInfo"/>)
        /// </summary>
        public string ExtendedConfiguration { get; set; }

        /// <summary>
        /// Contraseña en claro (se guarda cifrada en <see cref="SecurePassword"/>)
        /// </summary>
        public string Password
        {
            // A null or empty stored value reads as null and is never decrypted. Decrypting needs
            // the same EncryptionKey setting used to encrypt.
            get { return string.IsNullOrEmpty(SecurePassword) ? null : Encryption.Decrypt(SecurePassword); }
            // Null or empty clears the stored value to null. Each assignment uses a new random IV,
            // so the same password gives a different SecurePassword every time.
            set { SecurePassword = string.IsNullOrEmpty(value) ? null : Encryption.Encrypt(value); }
        }

        /// <summary>
        /// Cadena de conexión a la base de datos del cliente
        /// </summary>
        public string ConnectionString
        {
            // Rebuilt on every read, which decrypts the password each time.
            get { return GetConnectionInfo().ConnectionString; }
        }

        /// <summary>
        /// Datos de conexión a la base de datos del cliente
        /// </summary>
        public ConnectionStringInfo GetConnectionInfo()
        {
            // Only Encrypt and TrustServerCertificate are taken from ExtendedConfiguration.
            var configuration = new ObjectInfo { Properties = ExtendedConfiguration };
            return new ConnectionStringInfo
            {
                Encrypt = configuration.GetProperty<bool>("Encrypt"),
                Password = Password,
                Provider = ProviderName,
                Schema = Schema,
                Server = Server,
                TrustServerCertificate = configuration.GetProperty<bool>("TrustServerCertificate"),
                UserName = UserName
            };
        }
    }
}
