namespace Renlaza.Multitenant.Server.Models
{
    using Renlaza.Common.Entities;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Configuración de servidor
    /// </summary>
    [DataContract]
    public class ServerModel : ServerDetail
    {
        /// <summary>
        /// Gets or sets identificador unico del servidor
        /// </summary>
        [DataMember(Name = "id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets identificador del ervidor padre
        /// </summary>
        [DataMember(Name = "parentId")]
        public int? ParentId { get; set; }

        /// <summary>
        /// Gets or sets roles existentes
        /// </summary>
        [DataMember(Name = "roles")]
        public List<ServerRolesModel> Roles { get; set; }
    }
}
