namespace Renlaza.Multitenant.Server.Models
{
    using Renlaza.Common.Entities;
    using System.Runtime.Serialization;

    /// <summary>
    /// Configuración de Setup aplicación
    /// </summary>
    [DataContract]
    public class ServerSetupAppModel
    {
        /// <summary>
        /// Gets or sets identificador de aplicación
        /// </summary>
        [DataMember(Name = "application")]
        public ApplicationCode Application { get; set; }

        /// <summary>
        /// Gets or sets nombre aplicación
        /// </summary>
        [DataMember(Name = "name")]
        public string ApplicationName { get; set; }

        /// <summary>
        /// Gets or sets nombre del servicio a instalar
        /// </summary>
        [DataMember(Name = "path")]
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets identificador del product version
        /// </summary>
        [DataMember(Name = "productVersion")]
        public LicenseVersionCode ProductVersion { get; set; }

        /// <summary>
        /// Gets or sets server type del servicio
        /// </summary>
        [IgnoreDataMember]
        public ServerType Type { get; set; }

        /// <summary>
        /// Gets or sets la versión a instalar
        /// </summary>
        [DataMember(Name = "version")]
        public string Version { get; set; }
    }
}
