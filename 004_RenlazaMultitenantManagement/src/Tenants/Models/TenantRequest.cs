/*
 * Holds the incoming tenant data and copies it onto existing entity objects.
 * ConnectionStringRequest carries the database connection fields, and TenantRequest adds the
 * tenant's identity and contact fields. Each Convert writes into the object it receives and
 * returns that same object, so the caller decides whether it is new or loaded. DataAnnotations
 * attributes mark the length and required rules, which take effect only where validation is run.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Renlaza.Common.Data;
using Renlaza.Common.Entities;

namespace Renlaza.MultiTenant.Tenants
{
    /// <summary>
    /// Datos de conexión a la base de datos de un cliente
    /// </summary>
    [DataContract]
    public class ConnectionStringRequest
    {
        /// <summary>
        /// Server, Schema and UserName are required and capped at 255 characters. Provider is
        /// required with no length cap.
        /// </summary>
        [Required]
        [MaxLength(255)]
        [DataMember(Name = "server")]
        public string Server { get; set; }

        [Required]
        [MaxLength(255)]
        [DataMember(Name = "schema")]
        public string Schema { get; set; }

        [Required]
        [MaxLength(255)]
        [DataMember(Name = "userName")]
        public string UserName { get; set; }

        /// <summary>
        /// The password is not required, so an update can omit it. TenantRequest.Convert then keeps
        /// the stored one.
        /// </summary>
        [DataMember(Name = "password")]
        public string Password { get; set; }

        [Required]
        [DataMember(Name = "provider")]
        public string Provider { get; set; }

        [DataMember(Name = "encrypt")]
        public bool Encrypt { get; set; }

        [DataMember(Name = "trustServerCertificate")]
        public bool TrustServerCertificate { get; set; }

        /// <summary>
        /// Copia los datos de conexión
        /// </summary>
        /// <param name="target">Datos de conexión destino</param>
        public ConnectionStringInfo Convert(ConnectionStringInfo target)
        {
            target.Encrypt = Encrypt;
            target.Password = Password;
            target.Provider = Provider;
            target.Schema = Schema;
            target.Server = Server;
            target.TrustServerCertificate = TrustServerCertificate;
            target.UserName = UserName;
            return target;
        }
    }

    /// <summary>
    /// Datos de alta o modificación de un cliente
    /// </summary>
    [DataContract]
    public class TenantRequest : ConnectionStringRequest
    {
        [Required]
        [MaxLength(255)]
        [DataMember(Name = "alias")]
        public string Alias { get; set; }

        [Required]
        [MaxLength(255)]
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [MaxLength(255)]
        [DataMember(Name = "contactName")]
        public string ContactName { get; set; }

        [MaxLength(255)]
        [DataMember(Name = "contactPhone")]
        public string ContactPhone { get; set; }

        [MaxLength(255)]
        [DataMember(Name = "email")]
        public string Email { get; set; }

        [MaxLength(255)]
        [DataMember(Name = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Copia los datos al cliente; la contraseña solo si se envía
        /// </summary>
        /// <param name="tenant">Cliente destino</param>
        public TenantInfo Convert(TenantInfo tenant)
        {
            tenant.Alias = Alias;
            tenant.Name = Name;
            tenant.ContactName = ContactName;
            tenant.ContactPhone = ContactPhone;
            tenant.Email = Email;
            tenant.Description = Description;
            tenant.Server = Server;
            tenant.Schema = Schema;
            tenant.UserName = UserName;
            tenant.ProviderName = Provider;

            // A null or empty password leaves the tenant's current password unchanged, so editing
            // other fields does not clear it.
            if (!string.IsNullOrEmpty(Password))
            {
                tenant.Password = Password;
            }

            // The ObjectInfo starts from the tenant's current ExtendedConfiguration rather than an
            // empty one. The two flags are set on it and its properties are written back to the
            // tenant.
            var configuration = new ObjectInfo { Properties = tenant.ExtendedConfiguration };
            configuration.SetProperty("Encrypt", Encrypt);
            configuration.SetProperty("TrustServerCertificate", TrustServerCertificate);
            tenant.ExtendedConfiguration = configuration.Properties;

            return tenant;
        }
    }
}
