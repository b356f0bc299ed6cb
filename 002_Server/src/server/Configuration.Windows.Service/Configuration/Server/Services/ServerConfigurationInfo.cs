using System.Runtime.Serialization;

namespace Renlaza.Configuration.Server.Services
{
    /// <summary>
    /// Servidor con el que se registró el agente en la base de datos de administración
    /// </summary>
    [DataContract(Name = "serverConfiguration", Namespace = "")]
    public class ServerConfigurationInfo
    {
        /// <summary>
        /// Identificador del servidor
        /// </summary>
        [DataMember(Name = "serverId")]
        public int ServerId { get; set; }

        /// <summary>
        /// Nombre del servidor
        /// </summary>
        [DataMember(Name = "serverName")]
        public string ServerName { get; set; }
    }
}
