namespace Renlaza.Multitenant.Server.Models
{
    using Renlaza.Common.Util;
    using System.Runtime.Serialization;

    /// <summary>
    /// Model para server Database
    /// </summary>
    [DataContract]
    public class DatabaseInstanceModel
    {
        /// <summary>
        /// Gets or sets identificador del server instace
        /// </summary>
        [DataMember(Name = "Id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets password cifrado
        /// </summary>
        public string InternalPassword { get; set; }

        /// <summary>
        /// Gets or sets nombre de instancia
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets el password de la instancia para conexión
        /// </summary>
        [DataMember(Name = "password")]
        public string Password
        {
            // The plain password is never stored here; it is decrypted from InternalPassword on
            // each read.
            get
            {
                // A null or empty stored value returns null instead of reaching Decrypt.
                if (string.IsNullOrEmpty(this.InternalPassword))
                {
                    return null;
                }

                return Encryption.Decrypt(this.InternalPassword);
            }

            set
            {
                // Every assignment goes through Encrypt. InternalPassword has no DataMember, so
                // only Password appears in the contract.
                this.InternalPassword = Encryption.Encrypt(value);
            }
        }

        /// <summary>
        /// Gets or sets el proveedor de base de datos MSSQL, ORACLE, MYSQL
        /// </summary>
        [DataMember(Name = "provider")]
        public string Provider { get; set; }

        /// <summary>
        /// Gets or sets identificador del server
        /// </summary>
        [DataMember(Name = "serverId")]
        public int ServerId { get; set; }

        /// <summary>
        /// Gets or sets el usuario de la instancia para conexión
        /// </summary>
        [DataMember(Name = "userName")]
        public string UserName { get; set; }
    }
}
