namespace Renlaza.Multitenant.Server.Models
{
    using Renlaza.Common.Entities;

    /// <summary>
    /// Modelo con configuraci´no de sitio web
    /// </summary>
    public class WebSiteModel
    {
        /// <summary>
        /// Gets or sets alias del sitio web
        /// </summary>
        public string Alias { get; set; }

        /// <summary>
        /// Gets or sets id de aplicación
        /// </summary>
        public ApplicationCode Application { get; set; }

        /// <summary>
        /// Gets or sets display name del servicio
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets identificador unico del sitio web
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets nombre del sitio web
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets el orden para instalación
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Gets el nombre del sitio web en el servidor de ws
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets el nombre del appPool
        /// </summary>
        public string PoolName { get; set; }

        /// <summary>
        /// Gets or sets identificador del server role
        /// </summary>
        public int ServerRoleId { get; set; }

        /// <summary>
        /// Gets or sets el nombre del servicio a instalar
        /// </summary>
        public string SiteName { get; set; }

        /// <summary>
        /// Gets or sets la url de destino del agente
        /// </summary>
        public string UrlAgent { get; set; }

        /// <summary>
        /// Gets or sets la versión a instalar
        /// </summary>
        public string Version { get; set; }
    }
}
