namespace Renlaza.Multitenant.Server.Models
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Configuración de roles de servidor
    /// </summary>
    [DataContract]
    public class ServerConfiguredRolesModel
    {
        /// <summary>
        /// Gets or sets identificador que el identifica el role de servidor de base de datos
        /// </summary>
        [DataMember(Name = "databaseRole")]
        public bool DatabaseRole { get; set; }

        /// <summary>
        /// Gets or sets identifica el role Windows Service del server de AS
        /// </summary>
        [DataMember(Name = "serviceRole")]
        public bool ServiceRole { get; set; }

        /// <summary>
        /// Gets or sets listado de servicios
        /// </summary>
        [DataMember(Name = "services")]
        public List<ServerSetupAppModel> Services { get; set; }

        /// <summary>
        /// Gets or sets listado de consolas wep
        /// </summary>
        [DataMember(Name = "webConsoles")]
        public List<ServerSetupAppModel> WebConsoles { get; set; }

        /// <summary>
        /// Gets or sets identificador que el identifica el role web server de web server
        /// </summary>
        [DataMember(Name = "webRole")]
        public bool WebRole { get; set; }
    }
}
