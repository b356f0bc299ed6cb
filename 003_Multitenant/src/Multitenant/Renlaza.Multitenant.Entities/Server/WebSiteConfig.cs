using System.Runtime.Serialization;

namespace Renlaza.Multitenant.Entities
{
    /// <summary>
    ///  Objeto con las definiciones del sitio
    /// </summary>
    [DataContract]
    public class WebSiteConfig
    {
        /// <summary>
        /// Nombre del sitio
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Ruta del sitio
        /// </summary>
        [DataMember(Name = "path")]
        public string Path { get; set; }

        /// <summary>
        /// Nombre del pool 
        /// </summary>
        [DataMember(Name = "poolName")]
        public string PoolName { get; set; }

        /// <summary>
        /// Nombre del sitio web
        /// </summary>
        [DataMember(Name = "siteName")]
        public string SiteName { get; set; }

        /// <summary>
        /// Nombre del alias del tenant
        /// </summary>
        [DataMember(Name = "tenantAlias")]
        public string TenantAlias { get; set; }
    }
}
