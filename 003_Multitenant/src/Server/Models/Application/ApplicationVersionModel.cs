namespace Renlaza.Multitenant.Server.Models
{
    using Renlaza.Common.Entities;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Model para retornar información de aplicación
    /// </summary>
    [DataContract]
    public class ApplicationVersionModel
    {
        /// <summary>
        /// Gets or sets código aplicación
        /// </summary>
        [DataMember(Name = "id")]
        public ApplicationCode Id { get; set; }

        /// <summary>
        /// Gets or sets nombre de aplicación
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets versiones disponibles de la aplicación
        /// </summary>
        [DataMember(Name = "versions")]
        public List<string> Versions { get; set; }
    }
}
