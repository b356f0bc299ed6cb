namespace Renlaza.Multitenant.Server.Models
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Objeto simple de sitio web o pool de aplicaciones
    /// </summary>
    [DataContract]
    public class WebResourceModel
    {
        /// <summary>
        /// Gets or sets identificador unico del objeto
        /// </summary>
        [DataMember(Name = "id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets indica si el recurso es cifnero de un server role
        /// </summary>
        [DataMember(Name = "isDafault")]
        public bool IsDafault { get; set; }

        /// <summary>
        /// Gets or sets nombre del objeto
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}
