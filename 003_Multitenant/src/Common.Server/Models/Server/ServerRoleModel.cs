namespace Renlaza.Multitenant.Server.Models
{
    using Renlaza.Common.Entities;
    using System.Runtime.Serialization;

    /// <summary>
    /// Configuración general de rol de servidor
    /// </summary>
    [DataContract]
    public class ServerRoleModel : ServerDetail
    {
        /// <summary>
        /// Gets or sets identificador unico del server rol
        /// </summary>
        [DataMember(Name = "serverId")]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets el identificador unico del role en la tabla server role
        /// </summary>
        [DataMember(Name = "roleId")]
        public int RoleId { get; set; }

        /// <summary>
        /// Gets or sets el tipo de server role Database, web server, aplicacion
        /// </summary>
        [DataMember(Name = "type")]
        public ServerType Type { get; set; }

        /// <summary>
        /// Gets or sets version de aplicación
        /// </summary>
        [DataMember(Name = "version")]
        public string Version { get; set; }
    }
}
