namespace Renlaza.Multitenant.Server.Models
{
    using Renlaza.Common.Entities;
    using System.Runtime.Serialization;

    /// <summary>
    /// Configuración de base de datos
    /// </summary>
    [DataContract]
    public class ServerRolesModel
    {
        /// <summary>
        /// Gets or sets identificador unico del role del server
        /// </summary>
        [DataMember(Name = "Id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets tipo de proveedor ORACLE, MSSQL, MYSQL
        /// </summary>
        [DataMember(Name = "provider")]
        public string Provider { get; set; }

        /// <summary>
        /// Gets or sets identificador del server
        /// </summary>
        [DataMember(Name = "serverId")]
        public int ServerId { get; set; }

        /// <summary>
        /// Gets or sets el tipo de role DATABASE / WEB_SERVER
        /// </summary>
        [DataMember(Name = "type")]
        public string Type { get; set; }
    }
}
