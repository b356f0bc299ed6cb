namespace Renlaza.Multitenant.Server
{
    using Renlaza.Common.Entities;
    using System.Runtime.Serialization;

    /// <summary>
    /// Representación del servidor para multitenant.
    /// </summary>
    [DataContract]
    public class ServerRoleInfo
    {
        /// <summary>
        /// Gets or sets identificador unico del servidor
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets identificador de servidor
        /// </summary>
        public int ServerId { get; set; }

        /// <summary>
        /// Gets or sets tipo de servidor BD-WS-WebServer
        /// </summary>
        public ServerType Type { get; set; }
    }
}
