namespace Renlaza.Multitenant.Server
{
    /// <summary>
    /// Representación de un sitio en cifnero de un servidor de web
    /// </summary>
    public class WebSiteInfo
    {
        /// <summary>
        /// Gets or sets nombre del application pool predeterminado
        /// </summary>
        public string DefaultPoolName { get; set; }

        /// <summary>
        /// Gets or sets id de sitio web
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets indica si es el sitio web por defecto
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// Gets or sets nombre de sitio web
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets identificador de server role
        /// </summary>
        public int ServerRoleId { get; set; }
    }
}
