namespace Renlaza.Multitenant.Server.Models
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Configuración de web server
    /// </summary>
    [DataContract]
    public class ServerWebApplicationModel
    {
        /// <summary>
        /// Gets or sets lista de pools de aplicaciones
        /// </summary>
        [DataMember(Name = "pools")]
        public List<WebResourceModel> Pools { get; set; }

        /// <summary>
        /// The server identifier travels as serverId. The role identifier is separate, sent as
        /// roleId in ServerRoleId, so the two must not be swapped.
        /// </summary>
        [DataMember(Name = "serverId")]
        public int ServerId { get; set; }

        /// <summary>
        /// Nombre del servidor
        /// </summary>
        [DataMember(Name = "serverName")]
        public string ServerName { get; set; }

        /// <summary>
        /// Gets or sets identificador del server role
        /// </summary>
        [DataMember(Name = "roleId")]
        public int ServerRoleId { get; set; }

        /// <summary>
        /// Gets or sets lista de sitios web
        /// </summary>
        [DataMember(Name = "webSites")]
        public List<WebResourceModel> WebSites { get; set; }
    }
}
